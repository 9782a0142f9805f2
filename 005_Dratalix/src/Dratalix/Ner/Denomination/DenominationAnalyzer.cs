// Stand-in for the SDK's denomination analyzer: it finds only codes that mix letters and digits (АБ-12, 3D,
// IBM360), by a regular expression.
using System.Text.RegularExpressions;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Denomination
{
    /// <summary>
    /// Обозначение (код из букв и цифр)
    /// </summary>
    public class DenominationReferent : Referent
    {
        public const string OBJ_TYPENAME = "DENOMINATION";
        public const string ATTR_VALUE = "VALUE";

        public DenominationReferent() : base(OBJ_TYPENAME)
        {
        }

        /// <summary>
        /// Значение (верхний регистр)
        /// </summary>
        public string Value
        {
            get { return this.GetStringValue(ATTR_VALUE); }
            set { this.AddSlot(ATTR_VALUE, value, true); }
        }
    }

    /// <summary>
    /// Анализатор обозначений (заглушка)
    /// </summary>
    public class DenominationAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "DENOMINATION";

        public override string Name { get { return ANALYZER_NAME; } }

        public override string Caption { get { return "Обозначения"; } }

        public override bool IsSpecific { get { return true; } }

        static readonly Regex m_Regex = new Regex(@"(?<![\w@.-])(?=[\w-]*\d)(?=[\w-]*[^\W\d_])\w+(?:-\w+)*(?![\w@])");

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new DenominationAnalyzer());
        }

        public override Referent CreateReferent(string type)
        {
            return type == DenominationReferent.OBJ_TYPENAME ? new DenominationReferent() : null;
        }

        public override void Process(AnalysisKit kit)
        {
            this.EmbedMatches(kit, m_Regex, m => new DenominationReferent() { Value = m.Value.ToUpper() });
        }
    }
}
