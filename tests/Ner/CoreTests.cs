/*
 * Checks the low-level analysis layer on three fronts. First, the token chain built from a text,
 * with positions, newline counts and morphology. Second, matching of terms against that chain.
 * Third, replacing a run of tokens by a referent token and back. Chain walks the Next links so
 * assertions can index tokens by position.
 */
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner;
using Dratalix.Ner.Core;
using Xunit;

namespace Dratalix.Tests.Ner
{
    public class CoreTests
    {
        static AnalysisKit Kit(string text)
        {
            return new AnalysisKit(new SourceOfAnalysis(text));
        }

        static List<Token> Chain(AnalysisKit kit)
        {
            List<Token> res = new List<Token>();
            for (Token t = kit.FirstToken; t != null; t = t.Next)
                res.Add(t);
            return res;
        }

        [Fact]
        public void TokenChainKeepsPositionsLinesAndWordClasses()
        {
            // Tokens: 0 Глава, 1 12, 2 dot, 3 opening quote, 4 Привет, 5 closing quote, 6 comma, 7
            // dash, 8 сказал, 9 он, 10 dot.
            AnalysisKit kit = Kit("Глава 12.\r\n\r\n«Привет», — сказал он.");
            List<Token> li = Chain(kit);
            Assert.Equal("ГЛАВА", (li[0] as TextToken).Term);
            Assert.True(li[0].IsNewlineBefore && li[0].Chars.IsCapitalUpper);
            Assert.Equal("12", (li[1] as NumberToken).Value);
            // The number starts after five letters and a space, at character 6.
            Assert.Equal(6, li[1].BeginChar);
            Assert.True(li[2].IsChar('.') && li[2].IsNewlineAfter);
            // Two \r\n pairs count as two newlines.
            Assert.Equal(2, li[3].NewlinesBeforeCount);
            Assert.True(li[6].IsComma && li[7].IsHiphen);
            Assert.Equal(1, li[7].WhitespacesBeforeCount);
            Assert.True(li[9].IsValue("ОН") && li[9].Morph.Class.IsPersonalPronoun);
            Assert.Equal(MorphGender.Masculine, li[9].Morph.Gender);
            Assert.True(li[4].GetMorphClassInDictionary().IsUndefined);
            Assert.True(li[8].GetMorphClassInDictionary().IsVerb);
            Assert.Equal(MorphGender.Masculine, li[8].Morph.Gender);
            // From the opening quote, with a limit of 10, the bracket closes at the closing quote.
            BracketSequenceToken br = BracketHelper.TryParse(li[3], BracketParseAttr.No, 10);
            Assert.Same(li[5], br.EndToken);
            Assert.True(MiscHelper.CanBeStartOfSentence(li[3]));
            Assert.False(MiscHelper.CanBeStartOfSentence(li[8]));
        }

        [Fact]
        public void TerminsMatchLongestVariantAndAbridgesWithoutPoints()
        {
            TerminCollection terms = new TerminCollection();
            terms.Add(new Termin("ГЛАВА") { Tag = 1 });
            Termin t2 = new Termin("ГЛАВА ПЕРВАЯ") { Tag = 2 };
            terms.Add(t2);
            Termin abr = new Termin("ТО ЕСТЬ");
            abr.AddVariant("Т.Е.", true);
            terms.Add(abr);
            List<Token> li = Chain(Kit("Глава первая, т.е часть"));
            // Both ГЛАВА and ГЛАВА ПЕРВАЯ match; the longer one wins and ends at the second word.
            TerminToken tok = terms.TryParse(li[0], TerminParseAttr.No);
            Assert.Same(t2, tok.Termin);
            Assert.Same(li[1], tok.EndToken);
            tok = terms.TryParse(li[3]);
            Assert.Same(abr, tok.Termin);
            // The abridged variant accepts т.е without its final point, ending at the е token.
            Assert.Same(li[5], tok.EndToken);
            Assert.Null(terms.TryParse(li[6]));
        }

        [Fact]
        public void EmbedDebedAndRegisterReferent()
        {
            AnalysisKit kit = Kit("один два три");
            List<Token> li = Chain(kit);
            Referent r = new Referent("X");
            r.AddSlot("NAME", "ДВА", false, 0);
            ReferentToken rt = new ReferentToken(r, li[0], li[1]);
            kit.EmbedToken(rt);
            Assert.Same(rt, kit.FirstToken);
            Assert.Same(li[2], rt.Next);
            Assert.Same(rt, li[2].Previous);
            // Debedding returns the first replaced token and restores the chain exactly.
            Assert.Same(li[0], kit.DebedToken(rt));
            Assert.Equal(li, Chain(kit));

            AnalyzerData ad = new AnalyzerData() { Kit = kit };
            Assert.Same(r, ad.RegisterReferent(r));
            Referent r2 = new Referent("X");
            r2.AddSlot("NAME", "два", false, 0);
            r2.AddOccurence(new TextAnnotation(li[2], li[2], r2));
            // A second referent of the same type whose NAME differs only in letter case is merged
            // into the first. The first is returned, takes over the new occurrence, and stays the
            // only registered referent.
            Assert.Same(r, ad.RegisterReferent(r2));
            Assert.Equal("три", r.Occurrence[0].GetText());
            Assert.Single(ad.Referents);
        }
    }
}
