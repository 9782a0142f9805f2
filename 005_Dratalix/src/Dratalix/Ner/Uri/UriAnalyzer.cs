// Stand-in for the SDK's URI analyzer: finds e-mail addresses and web addresses (scheme://..., www....) by a
// regular expression, with nothing of the full analyzer's other URI kinds.
using System.Text.RegularExpressions;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Uri
{
    /// <summary>
    /// URI (e-mail, web-адрес)
    /// </summary>
    public class UriReferent : Referent
    {
        public const string OBJ_TYPENAME = "URI";
        public const string ATTR_VALUE = "VALUE";
        public const string ATTR_SCHEME = "SCHEME";

        public UriReferent() : base(OBJ_TYPENAME)
        {
        }

        /// <summary>
        /// Схема (mailto, http, https, ftp ...)
        /// </summary>
        public string Scheme
        {
            get { return this.GetStringValue(ATTR_SCHEME); }
            set { this.AddSlot(ATTR_SCHEME, value, true); }
        }

        /// <summary>
        /// Значение без схемы (для почты - адрес)
        /// </summary>
        public string Value
        {
            get { return this.GetStringValue(ATTR_VALUE); }
            set { this.AddSlot(ATTR_VALUE, value, true); }
        }

        public override string ToStringEx(bool shortVariant, Dratalix.Morph.MorphLang lang = null, int lev = 0)
        {
            return this.Scheme == "mailto" ? this.Value : string.Format("{0}://{1}", this.Scheme, this.Value);
        }
    }

    /// <summary>
    /// Анализатор URI (заглушка: e-mail и web-адреса)
    /// </summary>
    public class UriAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "URI";

        public override string Name { get { return ANALYZER_NAME; } }

        public override string Caption { get { return "URI"; } }

        static readonly Regex m_Regex = new Regex(@"(?<mail>[\w.+-]+@[\w-]+(\.[\w-]+)+)|(?<scheme>https?|ftp)://(?<val>[^\s<>""']+[^\s<>""'.,;:!?)])|(?<val>www\.[\w-]+(\.[\w-]+)+(/[^\s<>""']*[^\s<>""'.,;:!?)])?)",
            RegexOptions.IgnoreCase);

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new UriAnalyzer());
        }

        public override Referent CreateReferent(string type)
        {
            return type == UriReferent.OBJ_TYPENAME ? new UriReferent() : null;
        }

        public override void Process(AnalysisKit kit)
        {
            this.EmbedMatches(kit, m_Regex, m =>
            {
                UriReferent r = new UriReferent();
                if (m.Groups["mail"].Success)
                {
                    r.Scheme = "mailto";
                    r.Value = m.Value.ToLower();
                }
                else
                {
                    r.Scheme = m.Groups["scheme"].Success ? m.Groups["scheme"].Value.ToLower() : "http";
                    r.Value = m.Groups["val"].Value;
                }
                return r;
            });
        }
    }
}
