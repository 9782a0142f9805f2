/*
 * Recognizes lines of dialogue in fiction text and works out who speaks in each and who is
 * addressed. MarkDialogsByTag walks the token chain with a small state machine and tags tokens
 * that belong to a replica or a bracketed quotation; IsInDialog reads those tags back, descending
 * into meta tokens. TryAttach builds one DialogItemToken from a dash-led line or from an author's
 * preamble. It uses _analyzeAsker to read the speaker, gender and addressee from author's words,
 * and IsSecondPerson to spot characters addressed inside the replica; TryAttachList chains
 * consecutive replicas. MergeByDialog treats a run of replicas as two alternating interlocutors
 * and passes CharacterEx pairs that the alternation links to a MergeContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Dratalix.Morph;
using Dratalix.Ner;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Literature.Internal
{
    // Реплика
    public class DialogItemToken : MetaToken
    {
        /// <summary>
        /// Created with a one-token span; callers widen it by assigning EndToken, and BeginToken
        /// when a preamble is merged in.
        /// </summary>
        public DialogItemToken(Token b, Token e) : base(b, e, null)
        {
        }

        // Говорящий
        internal CharacterVariant Speaker;
        // Первый и второй говорящие (в паре, обращении)
        internal CharacterEx FirstEx;
        /// <summary>
        /// SecondEx is set by TryAttach to the first CharacterEx that IsSecondPerson accepts inside
        /// the replica; MergeByDialog reads it as the addressee.
        /// </summary>
        internal CharacterEx SecondEx;

        // После первой части диалога - обращения к ком-либо
        internal List<CharacterVariant> Callers = new List<CharacterVariant>();

        // Дополнительная информация
        public ReferentToken SpeakerToken;
        /// <summary>
        /// Only ever set to a single Masculine, Feminie or Neuter value; a mixed or empty gender
        /// intersection leaves it Undefined.
        /// </summary>
        public MorphGender SpeakerGender;
        /// <summary>
        /// True when the subject of the author's words was ОН, ОНА or ОНО rather than a character
        /// referent; cleared when a speaker is copied from a preamble.
        /// </summary>
        public bool SpeakerIsPronoun;
        /// <summary>
        /// Parallel to Callers only for addressees found by IsSecondPerson inside the replica;
        /// callers found by _analyzeAsker get no token here.
        /// </summary>
        public List<ReferentToken> CallerTokens = new List<ReferentToken>();

        /// <summary>
        /// Verbs of speaking; _analyzeAsker keeps an oblique-case addressee only when the main verb
        /// matches one of these.
        /// </summary>
        public static TerminCollection m_Verbs;
        static DialogItemToken()
        {
            m_Verbs = new TerminCollection();
            string[] alls = new string[] {
                "ГОВОРИТЬ", "СООБЩИТЬ", "СООБЩАТЬ", "СКАЗАТЬ", "ОТВЕТИТЬ", "ОТВЕЧАТЬ", "ПИСАТЬ", "ПОВЕДАТЬ", 
                "СПРОСИТЬ", "СПРАШИВАТЬ", "РАССКАЗАТЬ", "РАССКАЗЫВАТЬ", "ОТМЕЧАТЬ", "ОТМЕТИТЬ", "ПОДЧЕРКНУТЬ", "ПОДЧЕРКИВАТЬ", 
                "ОБЪЯСНЯТЬ", "ОБЪЯСНИТЬ", "ПОЯСНЯТЬ", "ПОЯСНИТЬ", "УТОЧНИТЬ", "УТОЧНЯТЬ", "ОТВЕТСТВОВАТЬ",
            "ПРОШЕПТАТЬ", 
            "МОЛВИТЬ",
            "ПРОМОЛВИТЬ",
            "ПРОГОВОРИТЬ",
            "ПРОМЯМЛИТЬ",
            "ПРОБУБНИТЬ",
            "ЗАКРИЧАТЬ",
            "ПРОКРИЧАТЬ",
            "РЯВКНУТЬ",
            "ВОЗРАЗИТЬ",
            "ВОЗРАЖАТЬ",
            "ПРЕРВАТЬ",
            "ОКЛИКНУТЬ"
            };
            foreach (string a in alls)
            {
                m_Verbs.Add(new Termin(a));
            }
        }

        /// <summary>
        /// Renders a variant speaker as "X -&gt;", a CharacterEx speaker as "X =&gt; ", or a
        /// pronoun or gender word when only the gender is known, then the second person, the
        /// callers and the source text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder res = new StringBuilder();
            if (Speaker != null)
                res.AppendFormat("{0} ->", Speaker.ToString());
            else if (FirstEx != null)
                res.AppendFormat("{0} => ", FirstEx.ToStringEx(true, null, 0));
            else if (SpeakerGender != MorphGender.Undefined)
            {
                // A pronoun speaker is shown as the matching pronoun; any gender other than
                // masculine or feminine prints ОНО.
                if (SpeakerIsPronoun)
                    res.AppendFormat("{0} ", SpeakerGender == MorphGender.Masculine ? "ОН" : (SpeakerGender == MorphGender.Feminie ? "ОНА" : "ОНО"));
                else
                    res.AppendFormat("{0} ", SpeakerGender);
            }
            if (SecondEx != null)
                res.AppendFormat("=> {0}", SecondEx.ToStringEx(true, null, 0));
            foreach (CharacterVariant tt in Callers)
            {
                res.AppendFormat("-> {0}", tt.ToString());
            }
            res.AppendFormat(" : {0}", GetSourceText());
            return res.ToString();
        }

        /// <summary>
        /// True when the token, or for a meta token any token inside its span, carries a
        /// DialogItemToken tag set by MarkDialogsByTag.
        /// </summary>
        public static bool IsInDialog(Token t)
        {
            if (t == null)
                return false;
            if (t.Tag is DialogItemToken)
                return true;
            if (t as MetaToken != null)
            {
                // The loop stops at the first token ending beyond t, so only tokens inside t's own
                // span are checked.
                for (Token tt = (t as MetaToken).BeginToken; tt != null && tt.EndChar <= t.EndChar; tt = tt.Next)
                {
                    if (IsInDialog(tt))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// State 0 is outside a replica, 1 is inside a dash-led replica and 2 is inside author's
        /// words that follow a dash; every new line and every non-text peace resets the state to 0.
        /// Tokens in state 2 keep their previous Tag, so author's words are never marked as dialog.
        /// </summary>
        public static void MarkDialogsByTag(Token first)
        {
            int state = 0;
            DialogItemToken cur = null;
            for (Token t = first; t != null; t = t.Next)
            {
                // A new line closes any replica, so cur is null again before a dash at line start
                // can open a new one.
                if (t.IsNewlineBefore)
                {
                    state = 0;
                    cur = null;
                }
                // Tokens outside text peaces, as PeaceToken reports them, break a replica.
                PeaceToken pt = PeaceToken.GetPeace(t);
                if (pt == null || !pt.IsText)
                {
                    state = 0;
                    cur = null;
                    continue;
                }
                // A dash at the start of a line opens a replica, and the dash itself is tagged
                // with it.
                if (state == 0 && t.IsNewlineBefore && t.IsHiphen)
                {
                    if (cur == null)
                        cur = new DialogItemToken(t, t) { Tag = pt };
                    t.Tag = cur;
                    state = 1;
                    continue;
                }
                // Outside a replica, a quotation or bracket pair that may span several lines is
                // tagged as a whole; 1000 is passed to the parser as its limit.
                if (state == 0 && BracketHelper.CanBeStartOfSequence(t, true, false))
                {
                    BracketSequenceToken br = BracketHelper.TryParse(t, BracketParseAttr.NearCloseBracket | BracketParseAttr.CanBeManyLines, 1000);
                    if (br != null)
                    {
                        DialogItemToken dlg = null;
                        // The bracketed text counts as dialog when it starts a line, follows a
                        // colon, or follows a token already marked as dialog; otherwise its tokens
                        // are tagged with the bracket sequence, which itself holds the peace.
                        if (t.IsNewlineBefore || (t.Previous != null && (t.Previous.IsChar(':') || IsInDialog(t.Previous))))
                            dlg = new DialogItemToken(t, t) { Tag = pt };
                        while (t != null && t.EndChar <= br.EndChar)
                        {
                            if (dlg != null)
                                t.Tag = dlg;
                            else
                            {
                                br.Tag = pt;
                                t.Tag = br;
                            }
                            t = t.Next;
                        }
                        // The inner loop already moved t past the bracket, so the outer t.Next
                        // would skip one token unless t steps back one token here.
                        if (t == null)
                            break;
                        t = t.Previous;
                        continue;
                    }
                }
                // Inside a replica, '.', '?', '!', ',' or ']' followed on the same line by a dash
                // starts author's words; t jumps onto that dash, so the outer loop resumes after
                // it in state 2. Example: in "— Иди, — сказал он, — сюда." the words "сказал он ,"
                // stay untagged and "сюда" is tagged again.
                if (state == 1 && t.IsCharOf(".?!,]") && t.Next != null && !t.IsNewlineAfter && t.Next.IsHiphen)
                {
                    t = t.Next;
                    state = 2;
                    continue;
                }
                // The next dash ends the author's words; that dash itself is left untagged.
                if (state == 2 && t.IsHiphen)
                {
                    state = 1;
                    continue;
                }
                // Every other text token inside a replica gets the current replica as its Tag.
                if (state == 1)
                {
                    if (cur == null)
                        cur = new DialogItemToken(t, t) { Tag = pt };
                    t.Tag = cur;
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns null when no replica starts at t; otherwise collects replicas back to back,
        /// trying each one at the token right after the previous EndToken and stopping at the first
        /// failure.
        /// </summary>
        public static List<DialogItemToken> TryAttachList(Token t)
        {
            DialogItemToken dlg = TryAttach(t);
            if (dlg == null)
                return null;
            List<DialogItemToken> res = new List<DialogItemToken>();
            res.Add(dlg);
            for (t = dlg.EndToken.Next; t != null; t = t.Next)
            {
                dlg = TryAttach(t);
                if (dlg == null)
                    break;
                res.Add(dlg);
                // Jumping to EndToken makes the loop's t.Next land right after this replica.
                t = dlg.EndToken;
            }
            return res;
        }

        // Основной метод получения диалога при обработке художественного текста 
        public static DialogItemToken TryAttach(Token t)
        {
            // Three starts are accepted: a dash at line start; a preamble ending in a colon
            // followed by an opening quote, with the quoted part as the replica; or a preamble
            // line ending in '.' or ':' whose next line starts with a dash, kept in dlg0 and
            // merged at the end. Returns null if none of these applies, or if the preamble and the
            // replica disagree about who speaks.
            if (t == null)
                return null;
            DialogItemToken dlg = null;
            DialogItemToken dlg0 = null;
            bool hasColon = false; // дополнительно ли выделен колоном 

            // Обычно диалоги начинаются с новой строками. Потом либо сразу идёт Текст:, либо после авторских приступаем
            if (t.IsHiphen)
            {
                // A dash in the middle of a line does not start a replica.
                if (!t.IsNewlineBefore)
                    return null;
                dlg = new DialogItemToken(t, t);
            }
            else
            {
                // Otherwise the preamble is scanned on one line only, up to the first '.' or ':'
                // or a new line.
                if (!MiscHelper.CanBeStartOfSentence(t))
                    return null;
                for (Token tt = t; tt != null; tt = tt.Next)
                {
                    if (tt.IsChar(':'))
                    {
                        if (BracketHelper.CanBeStartOfSequence(tt.Next, true, false))
                        {
                            dlg = new DialogItemToken(t, t);
                            Token te = _analyzeAsker(dlg, t, true);
                            // Accepted only if _analyzeAsker stopped exactly at this colon and
                            // found a gender, a variant or a CharacterEx. Example: a preamble
                            // ending in "сказала она:" before a quote gives a feminine verb and a
                            // feminine nominative pronoun, so SpeakerGender becomes Feminine and
                            // the quoted part becomes the replica.
                            if (te == tt && (dlg.SpeakerGender != MorphGender.Undefined || dlg.Speaker != null || dlg.FirstEx != null))
                            {
                                t = tt.Next;
                                hasColon = true;
                            }
                            else
                                dlg = null;
                        }
                    }
                    // Whatever happened at a colon, the first '.' or ':' ends the preamble scan.
                    if (tt.IsCharOf(".:"))
                    { // если авторская речь в середине диалога, то следующий должен быть или перенос или двоеточие
                        if (tt.IsNewlineAfter && tt.Next != null && tt.Next.IsHiphen)
                        {
                            dlg0 = new DialogItemToken(t, t);
                            Token te = _analyzeAsker(dlg0, t, true);
                            // Unlike the colon form, a gender taken from a non-pronoun subject is
                            // not enough here; when the check passes, the dash on the next line
                            // becomes the replica start.
                            if (te == tt && (dlg0.Speaker != null || dlg0.FirstEx != null || dlg0.SpeakerIsPronoun))
                            {
                                t = tt.Next;
                                dlg = new DialogItemToken(t, t);
                                break;
                            }
                            dlg0 = null;
                        }
                        break;
                    }
                    // The preamble may not run onto a second line.
                    if (tt.IsNewlineBefore && tt != t)
                        break;
                }
            }
            if (dlg == null)
                return null;
            // The start token, a dash or a quote, is already in the span; the scan continues from
            // the next token to the end of the line.
            t = t.Next;
            for (; t != null; t = t.Next)
            {
                if (t.IsNewlineBefore)
                    break;
                dlg.EndToken = t;
                // With a colon preamble, the replica ends at the closing quote.
                if (hasColon && BracketHelper.CanBeEndOfSequence(t, true, null, false))
                    break;
                // Punctuation followed by a dash on the same line means author's words in the
                // middle. They are analysed for the speaker starting after the dash, _analyzeAsker
                // moves EndToken over them, and the scan resumes after the token where that
                // analysis stopped, normally the next dash.
                if (t.IsCharOf(",!?.]") && t.Next != null && t.Next.IsHiphen && !t.IsNewlineAfter)
                {
                    t = _analyzeAsker(dlg, t.Next.Next, false);
                    if (t == null || t.IsNewlineBefore)
                        break;
                    continue;
                }
                CharacterVariant cv = t.GetReferent() as CharacterVariant;
                CharacterEx cex = t.GetReferent() as CharacterEx;
                if (cv != null || cex != null)
                {
                    MorphGender gen;
                    // Characters addressed inside the replica are collected: each variant once
                    // into Callers and CallerTokens, and the first CharacterEx as SecondEx.
                    if (IsSecondPerson(t, out gen))
                    {
                        if (cv != null && !dlg.Callers.Contains(cv))
                        {
                            dlg.Callers.Add(cv);
                            dlg.CallerTokens.Add(t as ReferentToken);
                        }
                        if (cex != null && dlg.SecondEx == null)
                            dlg.SecondEx = cex;
                    }
                }
            }
            // Preamble and replica must not contradict each other. Different genders, different
            // speakers, the preamble speaker being addressed in the replica or the reverse, or one
            // CharacterEx serving as speaker on one side and addressee on the other all reject the
            // item.
            if (dlg0 != null)
            {
                if (dlg0.SpeakerGender != MorphGender.Undefined && dlg.SpeakerGender != MorphGender.Undefined && dlg0.SpeakerGender != dlg.SpeakerGender)
                    return null;
                if (dlg0.Speaker != null && dlg.Speaker != null && dlg0.Speaker != dlg.Speaker)
                    return null;
                if (dlg0.Speaker != null && dlg.Callers.Contains(dlg0.Speaker))
                    return null;
                if (dlg.Speaker != null && dlg0.Callers.Contains(dlg.Speaker))
                    return null;
                if (dlg0.FirstEx != null && dlg0.FirstEx == dlg.SecondEx)
                    return null;
                if (dlg0.SecondEx != null && dlg0.SecondEx == dlg.FirstEx)
                    return null;
                // Missing speaker data is taken from the preamble, and the span is widened to
                // begin at the preamble.
                if (dlg.Speaker == null && dlg0.Speaker != null)
                {
                    dlg.Speaker = dlg0.Speaker;
                    dlg.SpeakerIsPronoun = false;
                }
                if (dlg.FirstEx == null && dlg0.FirstEx != null)
                {
                    dlg.FirstEx = dlg0.FirstEx;
                    dlg.SpeakerIsPronoun = false;
                }
                if (dlg.SpeakerGender == MorphGender.Undefined)
                    dlg.SpeakerGender = dlg0.SpeakerGender;
                dlg.BeginToken = dlg0.BeginToken;
            }
            // A final '.', '?' or '!' right after the span is absorbed into it.
            if (dlg.EndToken.Next != null && dlg.EndToken.Next.IsCharOf(".?!"))
                dlg.EndToken = dlg.EndToken.Next;
            return dlg;
        }

        /// <summary>
        /// Reads author's words from t until the end of the line, a dash, ':' or '.', or an
        /// inanimate oblique-case noun after the verb, moving res.EndToken along. It looks for the
        /// first lowercase verb (wantToSpeak), a nominative subject (rightVariant: a character or
        /// ОН/ОНА/ОНО) and an oblique-case character without a preposition (preLeft). It fills res
        /// only when a singular verb was found, and returns the stopping token, or null at the end
        /// of the chain.
        /// </summary>
        private static Token _analyzeAsker(DialogItemToken res, Token t, bool isInPreamble)
        {
            if (t == null)
                return null;
            Token first = t;
            Token wantToSpeak = null;
            Token rightVariant = null;
            Token preLeft = null;
            for (; t != null; t = t.Next)
            {
                if (t.IsNewlineBefore && t != first)
                    break;
                res.EndToken = t;
                if (t.GetReferent() is CharacterVariant || t.GetReferent() is CharacterEx)
                {
                    if (rightVariant == null)
                    {
                        // Only the first character in nominative or unknown case becomes the
                        // subject; later characters may still become preLeft.
                        if (t.Morph.Case.IsUndefined || t.Morph.Case.IsNominative)
                        {
                            rightVariant = t;
                            continue;
                        }
                    }
                    if (preLeft == null)
                    {
                        // An oblique-case character not governed by a preposition is taken as the
                        // addressee if it comes before any verb, or directly after the verb or the
                        // subject.
                        if ((t.Morph.Case.IsDative || t.Morph.Case.IsGenitive || t.Morph.Case.IsAccusative) && (t.Previous == null || !t.Previous.Morph.Class.IsPreposition))
                        {
                            if (wantToSpeak == null)
                                preLeft = t;
                            else if (t.Previous == wantToSpeak || t.Previous == rightVariant)
                                preLeft = t;
                        }
                    }
                    continue;
                }
                // A dash, colon or period closes the author's words, and that token is returned.
                if (t.IsHiphen || t.IsCharOf(":."))
                    break;
                MorphClass mc = t.GetMorphClassInDictionary();
                // Only the first lowercase verb that is not also an adjective is kept.
                if (mc.IsVerb && !mc.IsAdjective)
                {
                    if (wantToSpeak == null && t.Chars.IsAllLower)
                    {
                        wantToSpeak = t;
                        continue;
                    }
                }
                if (mc.IsAdverb)
                    continue;
                // A prepositional phrase whose case agrees with the preposition is skipped whole,
                // so a character inside it is read as neither subject nor addressee; any other
                // preposition is skipped alone.
                if (mc.IsPreposition)
                {
                    NounPhraseToken npp = NounPhraseHelper.TryParse(t.Next, NounPhraseParseAttr.No, 0, null);
                    if (npp != null)
                    {
                        MorphCase cas = LanguageHelper.GetCaseAfterPreposition(t.GetNormalCaseText());
                        if (!(cas & npp.Morph.Case).IsUndefined)
                        {
                            t = npp.EndToken;
                            continue;
                        }
                    }
                    continue;
                }
                if (mc.IsPersonalPronoun)
                {
                    if (t.IsValue("ОН") || t.IsValue("ОНА") || t.IsValue("ОНО"))
                    {
                        // A nominative pronoun replaces any earlier subject; a pronoun of unknown
                        // case is taken only when there is no subject yet.
                        if ((rightVariant == null && t.Morph.Case.IsUndefined) || t.Morph.Case.IsNominative)
                        {
                            rightVariant = t;
                            continue;
                        }
                        if (preLeft != null && (t.Morph.Case.IsDative || t.Morph.Case.IsGenitive))
                            preLeft = t;
                        continue;
                    }
                }
                // After the verb, an inanimate noun in an oblique case ends the analysis.
                if (mc.IsNoun && wantToSpeak != null && !t.Morph.Case.IsUndefined && !t.Morph.Case.IsNominative && !t.Morph.ContainsAttr("одуш.", null))
                    break;
            }
            // Nothing is written to res unless a singular verb was found.
            if (wantToSpeak != null && (wantToSpeak.Morph.Number & MorphNumber.Singular) != 0)
            {
                // The gender flags of the verb and the subject are intersected. Example: a
                // feminine verb with ОН gives Undefined, so the subject is dropped; a feminine
                // verb with ОНА gives Feminine. A result with several flags is reset to Undefined.
                if (rightVariant != null && wantToSpeak.Morph.Gender != MorphGender.Undefined && rightVariant.Morph.Gender != MorphGender.Undefined)
                {
                    res.SpeakerGender = wantToSpeak.Morph.Gender & rightVariant.Morph.Gender;
                    if (rightVariant.Morph.Class.IsPersonalPronoun)
                        res.SpeakerIsPronoun = true;
                    if (res.SpeakerGender == MorphGender.Undefined)
                        rightVariant = null;
                    if (res.SpeakerGender != MorphGender.Masculine && res.SpeakerGender != MorphGender.Feminie && res.SpeakerGender != MorphGender.Neuter)
                        res.SpeakerGender = MorphGender.Undefined;
                }
                // An addressee is kept only after one of m_Verbs and only when a subject is
                // present.
                if (preLeft != null)
                {
                    if (m_Verbs.TryParse(wantToSpeak, TerminParseAttr.No) == null || rightVariant == null)
                        preLeft = null;
                }
                // Existing speaker data is not overwritten. A character subject becomes Speaker or
                // FirstEx, and a gender still unknown is taken from the verb when it names exactly
                // one gender; a pronoun subject leaves only the gender and the pronoun flag.
                if (res.Speaker == null && res.FirstEx == null)
                {
                    if (rightVariant is ReferentToken)
                    {
                        res.Speaker = (rightVariant as ReferentToken).Referent as CharacterVariant;
                        res.FirstEx = (rightVariant as ReferentToken).Referent as CharacterEx;
                        res.SpeakerToken = rightVariant as ReferentToken;
                        if (res.SpeakerGender == MorphGender.Undefined && (wantToSpeak.Morph.Gender == MorphGender.Feminie || wantToSpeak.Morph.Gender == MorphGender.Masculine || wantToSpeak.Morph.Gender == MorphGender.Neuter))
                            res.SpeakerGender = wantToSpeak.Morph.Gender;
                    }
                    // The addressee's CharacterVariant is added to Callers once.
                    if (preLeft is ReferentToken)
                    {
                        CharacterVariant cv = (preLeft as ReferentToken).Referent as CharacterVariant;
                        if (!res.Callers.Contains(cv))
                            res.Callers.Add(cv);
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Decides whether a character token is used as an address and returns its gender in gen.
        /// The token must be in nominative, vocative or unknown case and be followed by '!', '?',
        /// '.', ']', ';' or a comma. After skipping nominative adjectives, МОЙ and tagged
        /// m_EmptyWords terms, it must be preceded by a comma, a dash or an opening bracket.
        /// </summary>
        public static bool IsSecondPerson(Token t, out MorphGender gen)
        {
            gen = MorphGender.Undefined;
            if (!(t is ReferentToken))
                return false;
            CharacterVariant cv = t.GetReferent() as CharacterVariant;
            CharacterEx cex = t.GetReferent() as CharacterEx;
            if (cv == null && cex == null)
                return false;
            if (!t.Morph.Case.IsUndefined && !t.Morph.Case.IsNominative && !t.Morph.Case.IsVocative)
                return false;
            Token te = t.Next;
            if (te == null)
                return false;
            // coef counts extra evidence of address; with none, a variant must look like a bare
            // name to pass.
            int coef = 0;
            if (te.IsCharOf("!?.];"))
            {
            }
            else if (te.IsChar(','))
            {
                if (te.Next == null)
                    return false;
                if (te.Next.IsHiphen)
                {
                }
                else
                {
                    // After a comma, ТЫ or ВЫ as the first non-misc word counts as evidence, as in
                    // a name followed by ", ты".
                    for (Token tt = te.Next; tt != null; tt = tt.Next)
                    {
                        if (!(tt is TextToken))
                            break;
                        MorphClass mc = tt.GetMorphClassInDictionary();
                        if (mc.IsMisc)
                            continue;
                        if (tt.IsValue("ТЫ") || tt.IsValue("ВЫ"))
                        {
                            coef++;
                            break;
                        }
                        else
                            break;
                    }
                }
            }
            else
                return false;
            Token pre;
            // Walks left over modifiers: nominative adjectives and nominative МОЙ set gen, and МОЙ
            // or an adjective found in m_EmptyWords adds evidence; other m_EmptyWords terms with a
            // tagged termin are skipped.
            for (pre = t.Previous; pre != null; pre = pre.Previous)
            {
                MorphClass mc = pre.GetMorphClassInDictionary();
                if (mc.IsAdjective)
                {
                    if (!pre.Morph.Case.IsNominative)
                        break;
                    gen = pre.Morph.Gender;
                    if (CharItemToken.m_EmptyWords.TryParse(pre, TerminParseAttr.No) != null)
                        coef++;
                    continue;
                }
                else if (mc.IsPronoun)
                {
                    if (mc.IsPersonalPronoun || !pre.IsValue("МОЙ") || !pre.Morph.Case.IsNominative)
                        break;
                    gen = pre.Morph.Gender;
                    coef++;
                    continue;
                }
                TerminToken npte = CharItemToken.m_EmptyWords.TryParse(pre, TerminParseAttr.No);
                if (npte == null || npte.Termin.Tag == null)
                    break;
            }
            if (pre == null)
                return false;
            // On the left, a comma after an imperative verb or after ТЫ/ВЫ adds evidence; any
            // comma, a dash or an opening bracket is allowed, and anything else rejects.
            if (pre.IsComma)
            {
                if (pre.Previous != null)
                {
                    if (pre.Previous.Morph.Class.IsVerb && pre.Previous.Morph.ContainsAttr("пов.накл.", null))
                        coef++;
                    else if (pre.Previous.IsValue("ВЫ") || pre.Previous.IsValue("ТЫ"))
                        coef++;
                }
            }
            else if (pre.IsHiphen || BracketHelper.CanBeStartOfSequence(pre, false, false))
            {
            }
            else
                return false;
            // Without evidence, a CharacterVariant must be a single first-or-last-name item, or an
            // attribute item followed by one.
            if (coef == 0 && cex == null)
            {
                if ((cv.Items.Count != 1 || (!cv.Items[0].IsCanBeFirstName && !cv.Items[0].IsCanBeLastName)) &&
                    (cv.Items.Count != 2 || (!cv.Items[0].IsAttr || (!cv.Items[1].IsCanBeFirstName && !cv.Items[1].IsCanBeLastName))))
                    return false;
            }
            // A gender read from modifiers must overlap the character's gender; with none read,
            // gen becomes the character's gender.
            if (gen != MorphGender.Undefined)
            {
                if (cex != null)
                {
                    if ((cex.Gender & gen) == MorphGender.Undefined)
                        return false;
                }
                else if (cv != null && (cv.Gender & gen) == MorphGender.Undefined)
                    return false;
            }
            else
            {
                if (cex != null)
                    gen = cex.Gender;
                else
                    gen = cv.Gender;
            }
            return true;
        }

        /// <summary>
        /// Treats the replicas as alternating between two people: even indexes feed first
        /// (speakers) and first1 (addressees), odd indexes feed second and first2. The scan stops
        /// at the first replica that has a Speaker but no FirstEx, and that stop blocks any merge.
        /// </summary>
        internal static void MergeByDialog(List<DialogItemToken> dlg, MergeContainer merge, CharacterEx firstPerson)
        {
            List<CharacterEx> first = new List<CharacterEx>();
            List<CharacterEx> second = new List<CharacterEx>();
            List<CharacterEx> first1 = new List<CharacterEx>();
            List<CharacterEx> first2 = new List<CharacterEx>();
            // cou counts FirstEx and SecondEx occurrences; for example, four replicas that each
            // have both give 8, which passes the check below.
            int cou = 0;
            int i0;
            for (i0 = 0; i0 < dlg.Count; i0++)
            {
                DialogItemToken dit = dlg[i0];
                int num = i0 & 1;
                if (dit.FirstEx != null)
                {
                    List<CharacterEx> cur = (num == 0 ? first : second);
                    if (!cur.Contains(dit.FirstEx))
                        cur.Add(dit.FirstEx);
                    cou++;
                }
                else if (dit.Speaker != null)
                    break;
                if (dit.SecondEx != null)
                {
                    List<CharacterEx> cur = ((num == 0) ? first1 : first2);
                    if (!cur.Contains(dit.SecondEx))
                        cur.Add(dit.SecondEx);
                    cou++;
                }
            }
            // Merging needs the whole list scanned, more than 6 occurrences, and at most one
            // distinct character in each of the four lists.
            if (i0 >= dlg.Count && cou > 6 && first.Count < 2 && second.Count < 2 && first1.Count < 2 && first2.Count < 2)
            {
                // b marks a contradiction: the even-turn speaker also speaking on odd turns or
                // being addressed on even turns, or an odd-turn addressee that CanNotBeEqual the
                // even-turn speaker; the same checks run with the sides swapped.
                bool b = false;
                foreach (CharacterEx c in first)
                {
                    if (second.Contains(first[0]) || first1.Contains(first[0]))
                        b = true;
                    foreach (CharacterEx c1 in first2)
                    {
                        if (c1.CanNotBeEqual(c))
                            b = true;
                    }
                }
                foreach (CharacterEx c in second)
                {
                    if (first.Contains(second[0]) || first2.Contains(second[0]))
                        b = true;
                    foreach (CharacterEx c1 in first1)
                    {
                        if (c1.CanNotBeEqual(c))
                            b = true;
                    }
                }
                if (!b)
                {
                    // The character addressed on even turns should be the odd-turn speaker, so
                    // that pair goes to merge unless the speaker is firstPerson or the two
                    // CanNotBeEqual; the next check does the same for the other side.
                    if (first.Count <= 1 && second.Count == 1 && second[0] != firstPerson && first1.Count == 1 && !second[0].CanNotBeEqual(first1[0]))
                        merge.Add(second[0], first1[0]);
                    if (second.Count <= 1 && first.Count == 1 && first[0] != firstPerson && first2.Count == 1 && !first[0].CanNotBeEqual(first2[0]))
                        merge.Add(first[0], first2[0]);
                }
            }
        }
    }
}
