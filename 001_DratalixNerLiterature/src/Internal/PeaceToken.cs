/*
 * Splits an analyzed token chain into structural pieces (books, volumes, parts, chapters, nights,
 * intros, conclusions, remarks) by recognising header lines, then registers referents for the
 * pieces and the text between them. TryParseAll walks every line start and calls TryParse with the
 * last accepted header as context, then filters the results with document-wide counts.
 * CreateReferents turns that header list into a leading head block, title referents linked to
 * their owners, and body-text spans. Each span is returned as a ChapterTextToken. Every token
 * covered by a piece gets that piece in its Tag, which GetPeace and IsInOnePeace read back. The
 * keyword collection m_Terms is static and filled once by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratalix.Ner.Literature.Internal
{
    /// <summary>
    /// One recognised piece of the text: either a header (IsText false) or the body text under it
    /// (IsText true), spanning BeginToken through EndToken.
    /// </summary>
    class PeaceToken : Dratalix.Ner.MetaToken
    {
        public PeaceToken(Dratalix.Ner.Token b, Dratalix.Ner.Token e) : base(b, e, null)
        {
        }

        /// <summary>
        /// True for body-text pieces; false for headers and for a leading head block.
        /// </summary>
        public bool IsText;

        public Dratalix.Ner.Literature.TextPeaceType Typ;

        /// <summary>
        /// Rank used to nest headers: Book 1, Volume 2, Part 3, Chapter and Night 4, so a smaller
        /// number is a higher rank. Intro, Conclusion and Remarks are 0, which CreateReferents
        /// treats as a reset of the nesting. Any other type, including Undefined, gives -1.
        /// </summary>
        public int Level
        {
            get
            {
                if (Typ == TextPeaceType.Intro || Typ == TextPeaceType.Conclusion || Typ == TextPeaceType.Remarks)
                    return 0;
                if (Typ == TextPeaceType.Book)
                    return 1;
                if (Typ == TextPeaceType.Volume)
                    return 2;
                if (Typ == TextPeaceType.Part)
                    return 3;
                if (Typ == TextPeaceType.Chapter || Typ == TextPeaceType.Night)
                    return 4;
                return -1;
            }
        }
        /// <summary>
        /// Kept as text: the value of an Arabic or Roman numeral, or the Term of a feminine
        /// nominative adjective or pronoun that follows the keyword.
        /// </summary>
        public string Number;

        public string Name;

        /// <summary>
        /// Set only when the header was found through a keyword in m_Terms.
        /// </summary>
        public bool HasKeyword;

        /// <summary>
        /// Referent registered for this piece in CreateReferents.
        /// </summary>
        Dratalix.Ner.Literature.TextPeaceReferent Ref;

        Dratalix.Ner.Titlepage.TitlePageReferent TitleRef;

        /// <summary>
        /// Produces the level, then the type unless Undefined, then the number and quoted name when
        /// present. For example, a chapter numbered 3 with no name gives "4: Chapter N=3". A text
        /// piece gives "Text".
        /// </summary>
        public override string ToString()
        {
            if (IsText)
                return "Text";
            System.Text.StringBuilder tmp = new System.Text.StringBuilder();
            tmp.AppendFormat("{0}:", Level);
            if (Typ != TextPeaceType.Undefined)
                tmp.AppendFormat(" {0}", Typ);
            if (Number != null)
                tmp.AppendFormat(" N={0}", Number);
            if (Name != null)
                tmp.AppendFormat(" \"{0}\"", Name);
            return tmp.ToString();
        }

        /// <summary>
        /// Finds the piece that owns a token. It first checks the token's Tag, then a token stored
        /// in that Tag (one level only). For a meta token, it recursively checks each token it
        /// covers and returns the first match. Returns null when nothing is tagged.
        /// </summary>
        public static PeaceToken GetPeace(Dratalix.Ner.Token t)
        {
            if (t == null)
                return null;
            if (t.Tag is PeaceToken)
                return t.Tag as PeaceToken;
            if ((t.Tag is Dratalix.Ner.Token) && (t.Tag as Dratalix.Ner.Token).Tag is PeaceToken)
                return (t.Tag as Dratalix.Ner.Token).Tag as PeaceToken;
            if (t is MetaToken)
            {
                for (Token tt = (t as MetaToken).BeginToken; tt != null && tt.EndChar <= t.EndChar; tt = tt.Next)
                {
                    PeaceToken pt = GetPeace(tt);
                    if (pt != null)
                        return pt;
                }
            }
            return null;
        }

        /// <summary>
        /// Two untagged tokens give false, because a null piece never counts as shared.
        /// </summary>
        public static bool IsInOnePeace(Dratalix.Ner.Token t1, Dratalix.Ner.Token t2)
        {
            PeaceToken p1 = GetPeace(t1);
            PeaceToken p2 = GetPeace(t2);
            return p1 != null && p1 == p2;
        }

        /// <summary>
        /// Overwrites Tag on every covered token, so a later call on an overlapping span replaces
        /// the earlier owner. CreateReferents relies on calling this in text order.
        /// </summary>
        void _markTermsTag()
        {
            for (Dratalix.Ner.Token tt = this.BeginToken; tt != null && tt.EndChar <= this.EndChar; tt = tt.Next)
                tt.Tag = this;
        }

        /// <summary>
        /// Keyword lookup for headers. Each Termin's Tag holds the TextPeaceType that a match
        /// produces.
        /// </summary>
        static Dratalix.Ner.Core.TerminCollection m_Terms = new Dratalix.Ner.Core.TerminCollection();

        /// <summary>
        /// Returns t itself when it ends a line. Returns null when no later token has a newline
        /// after it.
        /// </summary>
        static Dratalix.Ner.Token _gotoEndOfLine(Token t)
        {
            for (Token tt = t; tt != null; tt = tt.Next)
            {
                if (tt.IsNewlineAfter)
                    return tt;
            }
            return null;
        }

        /// <summary>
        /// Builds the referents and body spans from the header list. Leading short lines become a
        /// head block, and any text before the first header becomes head or unnamed text. Each
        /// header then gets a Title referent, nested by Level, followed by a Text referent for the
        /// span up to the next header or the end of the text. Only text spans are returned.
        /// </summary>
        public static List<ChapterTextToken> CreateReferents(Dratalix.Ner.Core.AnalyzerData dat, Token t0)
        {
            List<ChapterTextToken> res = new List<ChapterTextToken>();
            List<PeaceToken> list = TryParseAll(t0);
            // The counter actually counts Night headers. When they are both more than 10 and more
            // than half the list, every other header is dropped. For example, 20 nights out of 30
            // entries gives 20 > 10 and 20 > 15, so the other 10 entries are removed.
            int books = 0;
            foreach (var l in list)
            {
                if (l.Typ == TextPeaceType.Night)
                    books++;
            }
            if (books > 10 && books > (list.Count / 2))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].Typ != TextPeaceType.Night)
                        list.RemoveAt(i);
                }
            }
            Token head = null;
            // Collects the run of leading lines that stop before the first header. Each accepted
            // line must reach its end within 100 characters of its first token's end, and the
            // first longer line ends the run. With no headers at all, only the length limit
            // applies.
            for (Token tt = t0; tt != null; tt = tt.Next)
            {
                if (list.Count > 0 && tt.BeginChar >= list[0].BeginChar)
                    break;
                Token t1 = _gotoEndOfLine(tt);
                if (t1 == null || (t1.EndChar - tt.EndChar) > 100)
                    break;
                head = t1;
                tt = t1;
            }
            bool createHeadOk = false;
            // A head block is made only when some text follows it. t0 is then moved past it, so
            // later spans start after the head.
            if (head != null && head.Next != null)
            {
                PeaceToken hp = new PeaceToken(t0, head) { IsText = false, Typ = TextPeaceType.Undefined };
                hp._markTermsTag();
                TextPeaceReferent hr = new TextPeaceReferent() { Kind = TextPeaceKind.Head };
                hr.AddOccurence(new TextAnnotation(t0, head, hr));
                dat.RegisterReferent(hr);
                hp.Ref = hr;
                createHeadOk = true;
                _analyzeHead(t0, head, hr);
                t0 = head.Next;
            }
            // With no headers, everything from t0 to the last token becomes one text piece. It
            // gets its own referent only when a head block was created.
            if (list.Count == 0)
            {
                PeaceToken pp = new PeaceToken(t0, t0) { IsText = true };
                for (Token tt = t0; tt != null; tt = tt.Next)
                {
                    tt.Tag = pp;
                    pp.EndToken = tt;
                }
                ChapterTextToken ct = new ChapterTextToken(pp.BeginToken, pp.EndToken) { Caption = "Весь текст" };
                res.Add(ct);
                if (createHeadOk)
                {
                    TextPeaceReferent pr = new TextPeaceReferent() { Kind = TextPeaceKind.Text };
                    pr.AddOccurence(new TextAnnotation(pp.BeginToken, pp.EndToken, pr));
                    dat.RegisterReferent(pr);
                    pp.Ref = pr;
                }
                return res;
            }
            // Handles text between t0 and the first header, which needs at least two tokens. When
            // no head block exists and that text is under 1000 characters or ends within the first
            // tenth of the document, it becomes the head instead. In that case no text span is
            // returned for it.
            if (list[0].BeginToken.Previous != null && t0.BeginChar < list[0].BeginToken.Previous.BeginChar)
            {
                TextPeaceReferent pr = new TextPeaceReferent() { Kind = TextPeaceKind.Text };
                if (!createHeadOk && (((list[0].BeginToken.Previous.EndChar - t0.BeginChar) < 1000) || list[0].BeginToken.Previous.EndChar < (dat.Kit.Sofa.Text.Length / 10)))
                    pr.Kind = TextPeaceKind.Head;
                pr.AddOccurence(new TextAnnotation(t0, list[0].BeginToken.Previous, pr));
                dat.RegisterReferent(pr);
                PeaceToken pp = new PeaceToken(t0, list[0].BeginToken.Previous);
                if (pr.Kind != TextPeaceKind.Head)
                {
                    pp.IsText = true;
                    res.Add(new ChapterTextToken(pp.BeginToken, pp.EndToken) { Caption = "Безымянный" });
                }
                else
                    pp.IsText = false;
                pp._markTermsTag();
            }
            // An unnumbered first header ranked below the second, when the second is numbered "1",
            // is retyped as Intro. For example, an untitled Chapter (level 4) before Part 1 (level
            // 3) becomes Intro. This needs more than two headers.
            if (list.Count > 2 && list[0].Number == null && list[0].Level > list[1].Level)
            {
                if (list[1].Number == "1")
                    list[0].Typ = TextPeaceType.Intro;
            }
            // Within the first four entries, a keywordless header is dropped when the keyword
            // header after it ranks higher. Index 0 is never dropped. For example, [Intro,
            // roman-numeral Chapter, keyword Part] loses the Chapter.
            for (int i = 1; i < list.Count && i < 4; i++)
            {
                if (list[i].HasKeyword && list[i].Level < list[i - 1].Level)
                {
                    if (!list[i - 1].HasKeyword)
                    {
                        if (i > 1)
                        {
                            list.RemoveAt(i - 1);
                            i--;
                        }
                    }
                }
            }
            // Stack of open headers, kept in increasing Level order. The Title referent's Owner is
            // taken from it.
            List<PeaceToken> search = new List<PeaceToken>();
            for (int i = 0; i < list.Count; i++)
            {
                TextPeaceReferent r1 = new TextPeaceReferent() { Kind = TextPeaceKind.Title, Typ = list[i].Typ };
                if (list[i].Number != null)
                    r1.Number = list[i].Number;
                if (list[i].Name != null)
                    r1.Name = list[i].Name;
                r1.AddOccurence(new TextAnnotation(list[i].BeginToken, list[i].EndToken, r1));
                dat.RegisterReferent(r1);
                list[i].Ref = r1;
                list[i]._markTermsTag();
                // Level 0 pieces clear the stack, get no owner and are not pushed.
                if (list[i].Level == 0)
                    search.Clear();
                else
                {
                    bool ok = false;
                    for (int j = 0; j < search.Count; j++)
                    {
                        // A header of the same level replaces that stack entry. It is owned by the
                        // entry above it, and deeper entries are dropped. With stack [Part,
                        // Chapter], a new Part replaces the old one, has no owner, and the Chapter
                        // is removed.
                        if (search[j].Level == list[i].Level)
                        {
                            search[j] = list[i];
                            ok = true;
                            if (j > 0)
                                r1.Owner = search[j - 1].Ref;
                            if ((j + 1) < search.Count)
                                search.RemoveRange(j + 1, search.Count - j - 1);
                            break;
                        }
                        else if (search[j].Level > list[i].Level)
                        {
                            search.RemoveRange(j, search.Count - j);
                            break;
                        }
                    }
                    if (!ok)
                    {
                        if (search.Count > 0)
                            r1.Owner = search[search.Count - 1].Ref;
                        search.Add(list[i]);
                    }
                }
                // The body runs from after this header to the token before the next header, or
                // else to the last token in the text. No body is made when that end is the
                // header's own end token.
                head = null;
                if ((i + 1) < list.Count)
                    head = list[i + 1].BeginToken.Previous;
                else
                {
                    for (Token tt = list[i].EndToken.Next; tt != null; tt = tt.Next)
                    {
                        head = tt;
                    }
                }
                if (head != null && list[i].EndToken != head)
                {
                    TextPeaceReferent pr = new TextPeaceReferent() { Kind = TextPeaceKind.Text, Owner = r1 };
                    pr.AddOccurence(new TextAnnotation(list[i].EndToken.Next, head, pr));
                    dat.RegisterReferent(pr);
                    PeaceToken pp = new PeaceToken(list[i].EndToken.Next, head) { IsText = true };
                    pp._markTermsTag();
                    res.Add(new ChapterTextToken(pp.BeginToken, pp.EndToken) { Caption = r1.ToString() });
                }
            }
            return res;
        }

        /// <summary>
        /// Tries TryParse only at tokens that start a line. After a match it resumes after the
        /// header's end, so headers never overlap.
        /// </summary>
        public static List<PeaceToken> TryParseAll(Dratalix.Ner.Token first)
        {
            List<PeaceToken> res = new List<PeaceToken>();
            for (Token t = first; t != null; t = t.Next)
            {
                if (!t.IsNewlineBefore)
                    continue;
                PeaceToken p = TryParse(t, (res.Count > 0 ? res[res.Count - 1] : null));
                if (p != null)
                {
                    res.Add(p);
                    t = p.EndToken;
                    continue;
                }
            }
            // Drops a keywordless chapter that is immediately followed by an Intro.
            for (int i = 0; i < (res.Count - 1); i++)
            {
                if (res[i].Typ == TextPeaceType.Chapter && !res[i].HasKeyword && res[i + 1].Typ == TextPeaceType.Intro)
                {
                    res.RemoveAt(i);
                    i--;
                }
            }
            // Unnumbered, keywordless chapters (all-uppercase title lines) are kept only when no
            // chapter has a number and there are 4 to 99 of them. Otherwise all such chapters are
            // removed.
            int cups = 0;
            int pcups = 0;
            foreach (var p in res)
            {
                if (p.Typ == TextPeaceType.Chapter && !p.HasKeyword && p.Number == null)
                    cups++;
                else if (p.Typ == TextPeaceType.Chapter && p.Number != null)
                    pcups++;
            }
            bool lone = false;
            if (pcups <= 0 && cups > 3 && cups < 100)
                lone = true;
            if (!lone)
            {
                for (int i = res.Count - 1; i >= 0; i--)
                {
                    if (res[i].Typ == TextPeaceType.Chapter && !res[i].HasKeyword && res[i].Number == null)
                        res.RemoveAt(i);
                }
            }
            // A lone Intro or Conclusion is not enough structure, so the list is emptied.
            if (res.Count == 1)
            {
                if (res[0].Typ == TextPeaceType.Intro || res[0].Typ == TextPeaceType.Conclusion)
                    res.Clear();
            }
            return res;
        }

        /// <summary>
        /// Recognises one header starting at t, or returns null. prev is the previous accepted
        /// header and is used to reject headers that do not fit after it.
        /// </summary>
        static PeaceToken TryParse(Dratalix.Ner.Token t, PeaceToken prev)
        {
            if (t == null || !t.IsNewlineBefore)
                return null;
            PeaceToken res = null;
            // A line holding only a Roman numeral, optionally followed by '.', is a numbered
            // Chapter. After a keyword Chapter this returns null outright, without trying any
            // keyword.
            Dratalix.Ner.NumberToken num = Dratalix.Ner.Core.NumberHelper.TryParseRoman(t);
            if (num != null)
            {
                Dratalix.Ner.Token num1 = num.EndToken;
                if (num1.Next != null && num1.Next.IsChar('.'))
                    num1 = num1.Next;
                if (num1.IsNewlineAfter)
                {
                    if (prev != null && prev.Typ == TextPeaceType.Chapter && prev.HasKeyword)
                        return null;
                    res = new PeaceToken(t, num1) { Typ = Dratalix.Ner.Literature.TextPeaceType.Chapter, Number = num.Value.ToString() };
                    return res;
                }
            }
            // The keyword may come first, after a leading '*', or after a Roman numeral.
            Dratalix.Ner.Core.TerminToken r = m_Terms.TryParse(t);
            if (r == null)
            {
                if (t.IsChar('*'))
                    r = m_Terms.TryParse(t.Next);
                else if (num != null)
                    r = m_Terms.TryParse((num as MetaToken).EndToken.Next);
            }
            if (r != null && !t.Chars.IsAllLower)
            {
                // After a single line break that does not directly follow the previous header, the
                // keyword must be all uppercase. So "ГЛАВА 3" is accepted there, but "Глава 3" is
                // not.
                if (t.NewlinesBeforeCount == 1)
                {
                    if (prev == null || prev.EndToken.Next != t)
                    {
                        if (!r.BeginToken.Chars.IsAllUpper)
                            return null;
                    }
                }
                res = new PeaceToken(t, r.EndToken) { Typ = (Dratalix.Ner.Literature.TextPeaceType)r.Termin.Tag, HasKeyword = true };
                if (num != null)
                    res.Number = num.Value.ToString();
            }
            if (res == null)
            {
                // A title line with no keyword needs a blank line before it, no ':' just before
                // it, an uppercase-style line according to _tryCheckAllTokensUpper, and a blank
                // line after. It is refused when it directly follows another unnumbered
                // keywordless chapter.
                if (t.NewlinesBeforeCount > 1)
                {
                    if (t.Previous == null || !t.Previous.IsChar(':'))
                    {
                        Dratalix.Ner.Token e = _tryCheckAllTokensUpper(t);
                        if (e != null && e.NewlinesAfterCount > 1)
                        {
                            if (prev != null && prev.EndToken.Next == t && prev.Typ == TextPeaceType.Chapter && prev.Number == null && !prev.HasKeyword)
                                return null;
                            res = new PeaceToken(t, e) { Typ = Dratalix.Ner.Literature.TextPeaceType.Chapter };
                            res.Name = Dratalix.Ner.Core.MiscHelper.GetTextValue(t, e, Dratalix.Ner.Core.GetTextAttr.KeepQuotes);
                            return res;
                        }
                    }
                }
                // Scans at most 15 tokens of the line for "НОЧЬ N" or "N НОЧЬ". An optional "-M"
                // range and a closing ')' are allowed, and the match must end the line. A number
                // with value "1001" is not accepted as the leading number.
                int cout = 0;
                for (Dratalix.Ner.Token tt = t; tt != null && cout < 15; tt = tt.Next, cout++)
                {
                    if (tt != t && tt.IsNewlineBefore)
                        break;
                    if (tt.IsValue("НОЧЬ", null) && (tt.Next is Dratalix.Ner.NumberToken))
                    {
                        tt = tt.Next;
                        if (tt.Next != null && tt.Next.IsHiphen && (tt.Next.Next is Dratalix.Ner.NumberToken))
                            tt = tt.Next.Next;
                        if (tt.Next != null && tt.Next.IsChar(')'))
                            tt = tt.Next;
                        if (tt.IsNewlineAfter)
                        {
                            res = new PeaceToken(t, tt) { Typ = Dratalix.Ner.Literature.TextPeaceType.Night };
                            res.Name = Dratalix.Ner.Core.MiscHelper.GetTextValue(t, tt, Dratalix.Ner.Core.GetTextAttr.KeepQuotes);
                            return res;
                        }
                    }
                    if ((tt is Dratalix.Ner.NumberToken) && (tt as Dratalix.Ner.NumberToken).Value != "1001")
                    {
                        if (tt.Next != null && tt.Next.IsHiphen && (tt.Next.Next is Dratalix.Ner.NumberToken))
                            tt = tt.Next.Next;
                        if (tt.Next != null && tt.Next.IsValue("НОЧЬ", null))
                        {
                            tt = tt.Next;
                            if (tt.Next != null && tt.Next.IsChar(')'))
                                tt = tt.Next;
                            if (tt.IsNewlineAfter)
                            {
                                res = new PeaceToken(t, tt) { Typ = Dratalix.Ner.Literature.TextPeaceType.Night };
                                res.Name = Dratalix.Ner.Core.MiscHelper.GetTextValue(t, tt, Dratalix.Ner.Core.GetTextAttr.KeepQuotes);
                                return res;
                            }
                        }
                    }
                }
                return null;
            }
            // Keyword headers are refined from here on, and t tracks the current end.
            t = res.EndToken;
            Dratalix.Ner.Token nameToken = null;
            if (res.Typ == TextPeaceType.Intro)
            {
                // An Intro is rejected after a keyword header of another type. Otherwise a noun
                // phrase on the same line extends it.
                if (prev != null)
                {
                    if (prev.Typ != TextPeaceType.Intro && prev.HasKeyword)
                        return null;
                }
                if (!t.IsNewlineAfter)
                {
                    Dratalix.Ner.Core.NounPhraseToken npt1 = Dratalix.Ner.Core.NounPhraseHelper.TryParse(t.Next, Dratalix.Ner.Core.NounPhraseParseAttr.No, 0, null);
                    if (npt1 != null)
                        t = res.EndToken = npt1.EndToken;
                }
            }
            else if (res.Typ == TextPeaceType.Conclusion || res.Typ == TextPeaceType.Remarks)
            {
                // Conclusion and Remarks need some earlier header.
                if (prev == null)
                    return null;
            }
            else
            {
                // The number is taken from a digit token, a Roman numeral, or a feminine
                // nominative adjective or pronoun. In the last case the word's Term is stored as
                // the number.
                if (t.Next is Dratalix.Ner.NumberToken)
                {
                    res.Number = (t.Next as Dratalix.Ner.NumberToken).Value.ToString();
                    t = res.EndToken = t.Next;
                }
                else
                {
                    num = Dratalix.Ner.Core.NumberHelper.TryParseRoman(t.Next);
                    if (num != null)
                    {
                        res.Number = num.Value.ToString();
                        t = res.EndToken = (num as MetaToken).EndToken;
                    }
                    else if (!t.IsNewlineAfter && t.Next is Dratalix.Ner.TextToken)
                    {
                        if (t.Next.Morph.Class.IsAdjective || t.Next.Morph.Class.IsPronoun)
                        {
                            if (t.Next.Morph.Case.IsNominative && t.Next.Morph.Gender == Dratalix.Morph.MorphGender.Feminie)
                            {
                                res.Number = (t.Next as Dratalix.Ner.TextToken).Term;
                                t = res.EndToken = t.Next;
                            }
                        }
                    }
                }
                bool hasPoint = false;
                if (t.Next != null && t.Next.IsCharOf(".)"))
                {
                    t = res.EndToken = t.Next;
                    hasPoint = true;
                }
                // Without a number, only a Book whose header does not end the line survives.
                if (res.Number == null)
                {
                    if (res.Typ != TextPeaceType.Book || res.IsNewlineAfter)
                        return null;
                }
                // Same-line continuation: a lowercase word rejects the header unless '.' or ')'
                // came before it. A comma is left for the comma rule below.
                if (!t.IsNewlineAfter && t.Next != null)
                {
                    if (t.Next.Chars.IsAllLower && !hasPoint)
                        return null;
                    if (!t.Next.IsComma)
                        nameToken = t.Next;
                }
                else if (t.NewlinesAfterCount == 1 && t.Next != null)
                {
                    if (t.Next.Chars.IsAllUpper && t.Next.LengthChar > 2)
                        nameToken = t.Next;
                    else if (prev != null && prev.Typ == res.Typ && prev.Name != null)
                        nameToken = t.Next;
                    else if (Dratalix.Ner.Core.BracketHelper.IsBracket(t.Next, true) || (t.Next.Chars.IsLetter && !t.Next.Chars.IsAllLower))
                    {
                        for (Token tt = t.Next; tt != null; tt = tt.Next)
                        {
                            if (tt.IsNewlineAfter)
                            {
                                if (tt.IsCharOf(".:") || (tt.EndChar - t.Next.BeginChar) >= 200)
                                    break;
                                nameToken = t.Next;
                                break;
                            }
                        }
                    }
                }
            }
            if (nameToken == null && t.Next != null && t.Next.IsComma)
                nameToken = t.Next.Next;
            // The name extends to a blank line. A single line break is crossed only when more than
            // 7 words were counted, more than half of them uppercase, and the next line starts
            // with an uppercase word longer than one character. For example, 8 uppercase words
            // give cup 8 and upr0 8, so 16 > 8 and the name continues.
            if (nameToken != null)
            {
                Token tt = nameToken;
                int upr0 = 0;
                int cup = 0;
                for (Token k1 = nameToken; k1 != null; k1 = k1.Next)
                {
                    if (k1.IsNewlineBefore && k1 != nameToken)
                    {
                        if (k1.NewlinesBeforeCount > 1)
                            break;
                        if (upr0 * 2 <= cup || cup <= 7 || !k1.Chars.IsAllUpper || k1.LengthChar <= 1)
                            break;
                    }
                    tt = k1;
                    if (k1 is Dratalix.Ner.TextToken && k1.Chars.IsLetter && k1.LengthChar > 1)
                    {
                        cup++;
                        if (k1.Chars.IsAllUpper)
                            upr0++;
                    }
                }
                if (tt != null)
                {
                    t = res.EndToken = tt;
                    res.Name = Dratalix.Ner.Core.MiscHelper.GetTextValue(nameToken, tt, Dratalix.Ner.Core.GetTextAttr.KeepQuotes);
                }
            }
            // Intro, Conclusion and Remarks without a separate name use the header text itself.
            if (res.Typ == TextPeaceType.Intro || res.Typ == TextPeaceType.Conclusion || res.Typ == TextPeaceType.Remarks)
            {
                if (res.Name == null)
                    res.Name = Dratalix.Ner.Core.MiscHelper.GetTextValueOfMetaToken(res, Dratalix.Ner.Core.GetTextAttr.KeepQuotes);
            }
            // A trailing '*' is stripped from the name.
            if (res.Name != null && res.Name[res.Name.Length - 1] == '*')
                res.Name = res.Name.Substring(0, res.Name.Length - 1).Trim();
            return res;
        }

        /// <summary>
        /// Returns the end of the line starting at t when the line reads as a title, or null
        /// otherwise. Capitalised and uppercase words count toward up, and lowercase words toward
        /// low. A lowercase word before any up word, or a leading hyphen, rejects the line. With no
        /// lowercase, more than 3 up characters are needed. With mixed case, the line must end on a
        /// letter token and total under 50 letter characters; for example, "Дорога домой" gives 6 +
        /// 5 = 11.
        /// </summary>
        static Dratalix.Ner.Token _tryCheckAllTokensUpper(Dratalix.Ner.Token t)
        {
            if (t == null)
                return null;
            if (t.IsHiphen)
                return null;
            int up = 0;
            int low = 0;
            for (Dratalix.Ner.Token tt = t; tt != null; tt = tt.Next)
            {
                if ((tt is TextToken) && tt.Chars.IsLetter)
                {
                    if (tt.Chars.IsAllLower)
                    {
                        if (up == 0)
                            return null;
                        low += tt.LengthChar;
                    }
                    else
                        up += tt.LengthChar;
                }
                if (tt.IsNewlineAfter)
                {
                    if (low == 0)
                    {
                        if (up <= 3)
                            return null;
                        return tt;
                    }
                    else if (tt.Chars.IsLetter)
                    {
                        if ((up + low) >= 50)
                            return null;
                        return tt;
                    }
                    else
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads authors and then a name from the head block b..e. Each pass tries a 2- or 3-item
        /// person list that ends inside the block. The list must be followed by a line end or '.',
        /// ',' or '&amp;', and becomes an AUTHOR slot. A ',' or '&amp;' that does not end a line
        /// loops to the next author. The rest of the stopping line becomes head.Name if it ends
        /// inside the block.
        /// </summary>
        static void _analyzeHead(Dratalix.Ner.Token b, Dratalix.Ner.Token e, Dratalix.Ner.Literature.TextPeaceReferent head)
        {
            Dratalix.Ner.Token t = b;
            for (; ; )
            {
                if (t.EndChar > e.EndChar)
                    return;
                var pits = Dratalix.Ner.Person.Internal.PersonItemToken.TryAttachList(t, Dratalix.Ner.Person.Internal.PersonItemToken.ParseAttr.AltVar, 10);
                if (pits != null)
                {
                    // Person items after the first one that ends a line are cut off, so an author
                    // never spans lines.
                    for (int i = 0; i < (pits.Count - 1); i++)
                    {
                        if (pits[i].IsNewlineAfter)
                        {
                            pits.RemoveRange(i + 1, pits.Count - i - 1);
                            break;
                        }
                    }
                }
                Token t1 = (pits == null ? null : pits[pits.Count - 1].EndToken);
                if (pits != null && (pits.Count == 2 || pits.Count == 3))
                {
                    if (pits[pits.Count - 1].EndChar <= e.EndChar)
                    {
                        t1 = pits[pits.Count - 1].EndToken;
                        if (t1 != null && !t1.IsNewlineAfter)
                        {
                            // A two-item name may take one more text token with the same character
                            // casing.
                            if (pits.Count < 3)
                            {
                                if (t1.Next is Dratalix.Ner.TextToken)
                                {
                                    if (t1.Next.Chars.Equals(t1.Chars))
                                        t1 = t1.Next;
                                }
                            }
                        }
                        if ((t1.IsNewlineAfter || (t1.Next != null && t1.Next.IsCharOf(".,&"))))
                        {
                            string aut = Dratalix.Ner.Core.MiscHelper.GetTextValue(t, t1, Dratalix.Ner.Core.GetTextAttr.No);
                            head.AddSlot("AUTHOR", aut, false, 0);
                            if ((t = t1.Next) != null)
                            {
                                if (t.IsChar('.'))
                                    t = t.Next;
                            }
                        }
                    }
                }
                if (t == null)
                    return;
                if (!t.IsCharOf(",&") || t.IsNewlineAfter)
                    break;
                t = t.Next;
            }
            Token et = _gotoEndOfLine(t);
            if (et == null || et.EndChar > e.EndChar)
                return;
            string name = Dratalix.Ner.Core.MiscHelper.GetTextValue(t, et, Dratalix.Ner.Core.GetTextAttr.No);
            head.Name = name;
            return;
        }

        /// <summary>
        /// Fills m_Terms once. The variants of a Termin share its Tag, so "ПРОЛОГ" parses as Intro
        /// and "ЭПИЛОГ" as Conclusion.
        /// </summary>
        static PeaceToken()
        {
            Dratalix.Ner.Core.Termin tt;
            tt = new Dratalix.Ner.Core.Termin("КНИГА") { Tag = TextPeaceType.Book };
            m_Terms.Add(tt);
            tt = new Dratalix.Ner.Core.Termin("ТОМ") { Tag = TextPeaceType.Volume };
            m_Terms.Add(tt);
            tt = new Dratalix.Ner.Core.Termin("ЧАСТЬ") { Tag = TextPeaceType.Part };
            m_Terms.Add(tt);
            tt = new Dratalix.Ner.Core.Termin("ГЛАВА") { Tag = TextPeaceType.Chapter };
            m_Terms.Add(tt);
            tt = new Dratalix.Ner.Core.Termin("ВВЕДЕНИЕ") { Tag = TextPeaceType.Intro };
            tt.AddVariant("ПРЕДИСЛОВИЕ", false);
            tt.AddVariant("ПРОЛОГ", false);
            tt.AddVariant("ОТ АВТОРА", false);
            tt.AddVariant("АННОТАЦИЯ", false);
            tt.AddVariant("ANNOTATION", false);
            m_Terms.Add(tt);
            tt = new Dratalix.Ner.Core.Termin("ЗАКЛЮЧЕНИЕ") { Tag = TextPeaceType.Conclusion };
            tt.AddVariant("ЭПИЛОГ", false);
            tt.AddVariant("ПОСЛЕСЛОВИЕ", false);
            m_Terms.Add(tt);
            tt = new Dratalix.Ner.Core.Termin("ПРИМЕЧАНИЯ") { Tag = TextPeaceType.Remarks };
            tt.AddVariant("ЗАМЕЧАНИЯ", false);
            m_Terms.Add(tt);
        }
    }
}
