// Stand-in for the SDK's phone analyzer: finds phone numbers (7 to 11 digits, or groups with a code in brackets,
// hyphens or spaces), with a country code and an extension, by a regular expression.
using System.Text;
using System.Text.RegularExpressions;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Phone
{
    /// <summary>
    /// Телефонный номер
    /// </summary>
    public class PhoneReferent : Referent
    {
        public const string OBJ_TYPENAME = "PHONE";
        public const string ATTR_NUNBER = "NUMBER";
        public const string ATTR_COUNTRYCODE = "COUNTRYCODE";
        public const string ATTR_ADDNUMBER = "ADDNUMBER";

        public PhoneReferent() : base(OBJ_TYPENAME)
        {
        }

        /// <summary>
        /// Номер (только цифры, с кодом города)
        /// </summary>
        public string Number
        {
            get { return this.GetStringValue(ATTR_NUNBER); }
            set { this.AddSlot(ATTR_NUNBER, value, true); }
        }

        /// <summary>
        /// Код страны
        /// </summary>
        public string CountryCode
        {
            get { return this.GetStringValue(ATTR_COUNTRYCODE); }
            set { this.AddSlot(ATTR_COUNTRYCODE, value, true); }
        }

        /// <summary>
        /// Добавочный номер
        /// </summary>
        public string AddNumber
        {
            get { return this.GetStringValue(ATTR_ADDNUMBER); }
            set { this.AddSlot(ATTR_ADDNUMBER, value, true); }
        }

        public override string ToStringEx(bool shortVariant, Dratalix.Morph.MorphLang lang = null, int lev = 0)
        {
            StringBuilder res = new StringBuilder();
            if (this.CountryCode != null && this.CountryCode != "7")
                res.AppendFormat("+{0} ", this.CountryCode);
            res.Append(this.Number);
            if (this.AddNumber != null)
                res.AppendFormat("*{0}", this.AddNumber);
            return res.ToString();
        }
    }

    /// <summary>
    /// Анализатор телефонных номеров (заглушка)
    /// </summary>
    public class PhoneAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "PHONE";

        public override string Name { get { return ANALYZER_NAME; } }

        public override string Caption { get { return "Телефоны"; } }

        // 8 перед ровно девятью цифрами - начало десятизначного номера (812...), а не выход на межгород
        static readonly Regex m_Regex = new Regex(@"(?<!\d)(?:\+\s?(?<cc>\d{1,3})[\s-]*|(?<tr>8)(?!\d{9}(?!\d))[\s-]*(?=\(|\d{3}[\s-]*\d))?(?:\(\s*(?<code>\d{3,5})\s*\)[\s-]*|(?<code>\d{3,5})[\s-]+)?(?<num>\d{7,11}|\d{1,3}[\s-]?\d{2}[\s-]?\d{2})(?!\d)(?:\s*(?:доб|ext)\.?\s*(?<add>\d{1,5}))?",
            RegexOptions.IgnoreCase);

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new PhoneAnalyzer());
        }

        public override Referent CreateReferent(string type)
        {
            return type == PhoneReferent.OBJ_TYPENAME ? new PhoneReferent() : null;
        }

        public override void Process(AnalysisKit kit)
        {
            this.EmbedMatches(kit, m_Regex, m =>
            {
                string num = Regex.Replace(m.Groups["code"].Value + m.Groups["num"].Value, @"\D", "");
                // без разделителей и кода короткие числа - не телефоны
                if (num.Length < 7 && !Regex.IsMatch(m.Groups["num"].Value, @"\d[\s-]\d"))
                    return null;
                if (num.Length == 11 && (num[0] == '7' || num[0] == '8'))
                    num = num.Substring(1);
                PhoneReferent r = new PhoneReferent() { Number = num };
                if (m.Groups["cc"].Success)
                    r.CountryCode = m.Groups["cc"].Value;
                else if (m.Groups["tr"].Success || num.Length == 10)
                    r.CountryCode = "7";
                if (m.Groups["add"].Success)
                    r.AddNumber = m.Groups["add"].Value;
                return r;
            });
        }
    }
}
