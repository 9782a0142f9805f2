// Stand-in for the SDK's keyword analyzer: every content word (a letter word of 3 or more characters that is
// not a preposition, conjunction, pronoun or particle) becomes a keyword with its normal form, with no key
// phrases of several words.
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Keyword
{
    /// <summary>
    /// Ключевое слово
    /// </summary>
    public class KeywordReferent : Referent
    {
        public const string OBJ_TYPENAME = "KEYWORD";
        public const string ATTR_VALUE = "VALUE";
        public const string ATTR_NORMAL = "NORMAL";
        public const string ATTR_REF = "REF";

        public KeywordReferent() : base(OBJ_TYPENAME)
        {
        }
    }

    /// <summary>
    /// Анализатор ключевых слов (заглушка)
    /// </summary>
    public class KeywordAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "KEYWORD";

        public override string Name { get { return ANALYZER_NAME; } }

        public override string Caption { get { return "Ключевые слова"; } }

        public override bool IsSpecific { get { return true; } }

        public static void Initialize()
        {
            ProcessorService.RegisterAnalyzer(new KeywordAnalyzer());
        }

        public override Referent CreateReferent(string type)
        {
            return type == KeywordReferent.OBJ_TYPENAME ? new KeywordReferent() : null;
        }

        public override void Process(AnalysisKit kit)
        {
            AnalyzerData ad = kit.GetAnalyzerData(this);
            for (Token t = kit.FirstToken; t != null; t = t.Next)
            {
                TextToken tt = t as TextToken;
                if (tt == null || tt.Term.Length < 3 || !tt.Chars.IsLetter)
                    continue;
                Dratalix.Morph.MorphClass mc = tt.Morph.Class;
                if (mc.IsPreposition || mc.IsConjunction || mc.IsPronoun || mc.IsPersonalPronoun || mc.IsMisc)
                    continue;
                KeywordReferent r = new KeywordReferent();
                r.AddSlot(KeywordReferent.ATTR_NORMAL, tt.GetLemma(), false);
                r = ad.RegisterReferent(r) as KeywordReferent;
                ReferentToken rt = new ReferentToken(r, t, t, kit);
                r.AddOccurenceOfRefTok(rt);
                kit.EmbedToken(rt);
                t = rt;
            }
        }
    }
}
