/*
 * Links the mentions of characters in one chapter's token chain to CharacterEx objects, working on
 * the chain in place. PrimaryAnalyze runs two passes over the chapter. Each pass guesses each
 * mention's gender from nearby verbs and subject words and splits doubtful CharacterVariant tokens
 * in two, registering the halves in m_VarCnt. It then groups mentions into characters using a
 * most-recent-first list, and afterwards merges duplicates and uses dialogs to merge further.
 * MiddleAnalyze folds the chapter's Characters into a shared result list. FinalAnalyze binds the
 * variants and third-person pronouns that are still unbound against that list, so it depends on
 * MiddleAnalyze having filled it.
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
    /// <summary>
    /// Текст главы
    /// </summary>
    class ChapterTextToken : MetaToken
    {
        /// <summary>
        /// Spans tokens b through e and passes null as the base constructor's third argument.
        /// </summary>
        public ChapterTextToken(Token b, Token e) : base(b, e, null)
        {
        }

        /// <summary>
        /// Read only by ToString, which shows "?" when it is null.
        /// </summary>
        public string Caption;

        // Характеры, попавшие в главу
        public List<CharacterEx> Characters = new List<CharacterEx>();

        /// <summary>
        /// Вариативники
        /// </summary>
        public CharacterVariantContainer m_VarCnt;

        /// <summary>
        /// Первична обработать набор характеров
        /// </summary>
        public void PrimaryAnalyze()
        {
            // Recency list of characters: index 0 is the most recently mentioned one, and searches
            // run front to back, so the nearest compatible antecedent wins.
            List<CharacterEx> lastPersons = new List<CharacterEx>();
            // nom is the last token that could be a sentence subject (nominative, vocative or
            // undefined case), and actToken is the last finite verb. Both feed the gender guess
            // for the next mention and are reset at sentence starts and at dialog boundaries.
            Token nom = null;
            Token actToken = null;
            CharacterEx firstPerson = null;
            // One shared variant marks every narrator "Я" outside dialogs, and later code compares
            // it by reference to recognise narrator tokens.
            CharacterVariant cvFirstPerson = new CharacterVariant();
            // Both passes run the same two loops. Tokens bound to a CharacterEx in the first pass
            // no longer cast to CharacterVariant, so the second pass works on what is left. Only
            // the first pass holds back lone attribute variants at the ii == 0 check.
            for (int ii = 0; ii < 2; ii++)
            {
                // The recency list starts empty in each pass, so a pass cannot reuse the other
                // pass's antecedents.
                lastPersons.Clear();
                for (Token t = this.BeginToken; t != null && t.EndChar <= this.EndChar; t = t.Next)
                {
                    // Crossing between dialog and narration drops the context, because a verb or
                    // subject on one side must not decide the gender of a mention on the other.
                    if (DialogItemToken.IsInDialog(t) != DialogItemToken.IsInDialog(t.Next))
                    {
                        actToken = null;
                        nom = null;
                    }
                    // глаголы, местоимения - наши кандидаты
                    if (t.Morph.Class.IsConjunction || t.Morph.Class.IsAdverb)
                        continue;
                    // A prepositional phrase is skipped as a whole, since its noun cannot be the
                    // subject. t is set to the phrase's last token, so the loop's t.Next resumes
                    // right after it.
                    if (t.Morph.Class.IsPreposition)
                    {
                        NounPhraseToken npt0 = NounPhraseHelper.TryParse(t.Next, NounPhraseParseAttr.No, 0, null);
                        if (npt0 != null)
                            t = npt0.EndToken;
                        else if (t.Next is ReferentToken)
                            t = t.Next;
                        continue;
                    }
                    // A narrator "Я" outside dialog is wrapped in a ReferentToken for
                    // cvFirstPerson, so the code below treats it like a character mention.
                    // Embedding replaces the token in the chain, so the chapter's bounds are moved
                    // to the wrapper when it sits at either end.
                    if (t.Morph.Class.IsPersonalPronoun && !DialogItemToken.IsInDialog(t) && t.IsValue("Я", null))
                    {
                        ReferentToken rt1 = new ReferentToken(cvFirstPerson, t, t);
                        rt1.Morph = t.Morph;
                        t.Kit.EmbedToken(rt1);
                        t = rt1;
                        if (this.BeginChar == t.BeginChar)
                            this.BeginToken = t;
                        if (this.EndChar == t.EndChar)
                            this.EndToken = t;
                    }
                    // Plain text tokens only update the context here and never become characters
                    // themselves.
                    TextToken tt = t as TextToken;
                    if (tt != null)
                    {
                        MorphClass mc = t.GetMorphClassInDictionary();
                        // Verb readings that are also adjectives or pronouns are excluded, and
                        // infinitives (attribute "инф.") never become actToken.
                        if (mc.IsVerb && (!mc.IsAdjective && !mc.IsPronoun))
                        {
                            if (!t.Morph.ContainsAttr("инф.", null))
                                actToken = t;
                        }
                        else if (mc.IsPersonalPronoun)
                        {
                            if (t.Morph.Case.IsNominative)
                                nom = t;
                        }
                        else
                        {
                            // Any other word either starts a noun phrase that can be a subject,
                            // which makes it nom, or, if a sentence can start after it, clears the
                            // context.
                            NounPhraseToken npt0 = NounPhraseHelper.TryParse(t, NounPhraseParseAttr.No, 0, null);
                            if (npt0 != null)
                            {
                                if (npt0.Morph.Case.IsUndefined || npt0.Morph.Case.IsNominative || npt0.Morph.Case.IsVocative)
                                    nom = t;
                            }
                            else if (MiscHelper.CanBeStartOfSentence(t.Next))
                            {
                                actToken = null;
                                nom = null;
                            }
                        }
                        continue;
                    }

                    // gen1 collects the gender implied by the verb before the mention; gen2
                    // collects the gender of a following name or of the verb after it.
                    MorphGender gen1 = MorphGender.Undefined;
                    Token nextAfter = null;
                    MorphGender gen2 = MorphGender.Undefined;
                    // для отождествлений
                    CharacterVariant cv = t.GetReferent() as CharacterVariant;
                    if (cv != null)
                    {
                        // A name directly after the variant links the two and marks the variant as
                        // a real character. Otherwise the variant is tried for a split, and on
                        // success t moves to the first half.
                        nextAfter = LitHelper.FindByName(t.Next, out gen2);
                        if (nextAfter != null)
                            cv.IsCharacter = true;
                        else
                        {
                            Token splitTok = _splitVariant(t, gen1, true);
                            if (splitTok != null)
                            {
                                cv = splitTok.GetReferent() as CharacterVariant;
                                if (cv == null)
                                    continue;
                                t = splitTok;
                            }
                        }
                    }
                    // Narrator tokens skip this filter. Non-variant referents and lone attribute
                    // variants that are emotional, empty or never an agent in dialog only update
                    // nom when their case allows a subject.
                    if (cv != cvFirstPerson)
                    {
                        if (cv == null)
                        {
                            if (!t.Morph.Case.IsUndefined && !t.Morph.Case.IsNominative && !t.Morph.Case.IsVocative)
                                continue;
                            else
                                nom = t;
                            continue;
                        }
                        else if (cv.Items[0].IsAttr && cv.Items.Count == 1 && nextAfter == null)
                        {
                            CharItemVar att = cv.Items[0];
                            if (att.IsEmoAttr || att.IsEmptyAttr || cv.InDialogAgentCount == 0)
                            {
                                if (!t.Morph.Case.IsUndefined && !t.Morph.Case.IsNominative && !t.Morph.Case.IsVocative)
                                    continue;
                                else
                                    nom = t;
                                continue;
                            }
                        }
                    }
                    // Only subject-capable cases go on. A mention of undefined case directly after
                    // the current nom is skipped.
                    if (!t.Morph.Case.IsUndefined)
                    {
                        if (!(t.Morph.Case.IsNominative || t.Morph.Case.IsVocative))
                            continue;
                    }
                    else if (t.Previous != null && t.Previous == nom)
                        continue;

                    // предыдущий
                    Token prevTok = null;
                    // The forward scan to the next sentence start or dialog boundary fills prevTok
                    // with another subject-capable word and prevTok2 with the first finite verb or
                    // a "который" right after a comma. When nextAfter is set the scan stops at
                    // once.
                    Token prevTok2 = null;
                    for (Token tt2 = t.Next; tt2 != null && tt2.EndChar <= this.EndChar; tt2 = tt2.Next)
                    {
                        if (nextAfter != null || MiscHelper.CanBeStartOfSentence(tt2) || DialogItemToken.IsInDialog(t) != DialogItemToken.IsInDialog(tt2))
                            break;
                        if (tt2.Morph.Class.IsConjunction || tt2.Morph.Class.IsAdverb)
                            continue;
                        if (tt2.Morph.Class.IsPreposition)
                        {
                            NounPhraseToken npt0 = NounPhraseHelper.TryParse(tt2.Next, NounPhraseParseAttr.No, 0, null);
                            if (npt0 != null)
                                tt2 = npt0.EndToken;
                            else if (tt2.Next is ReferentToken)
                                tt2 = tt2.Next;
                            continue;
                        }
                        if (tt2 is TextToken)
                        {
                            // A ", который" directly after the mention agrees in gender with it,
                            // so it is used as the following-gender witness and ends the scan.
                            if (tt2 == t.Next && tt2.IsComma && tt2.Next != null && tt2.Next.IsValue("КОТОРЫЙ", null))
                            {
                                prevTok2 = tt2.Next;
                                break;
                            }
                            NounPhraseToken npt0 = NounPhraseHelper.TryParse(tt2, NounPhraseParseAttr.No, 0, null);
                            if (npt0 != null)
                            {
                                if (!npt0.Morph.Case.IsUndefined && !npt0.Morph.Case.IsNominative && !npt0.Morph.Case.IsVocative)
                                    continue;
                                else
                                    prevTok = tt2;
                            }
                            else
                            {
                                MorphClass mc = tt2.GetMorphClassInDictionary();
                                if (mc.IsPersonalPronoun)
                                {
                                    if (!tt2.Morph.Case.IsNominative)
                                        continue;
                                    else
                                        prevTok = tt2;
                                }
                                else if (mc.IsVerb && (!mc.IsAdjective && !mc.IsPronoun))
                                {
                                    // A second finite verb ends the scan, so prevTok2 keeps the
                                    // first one.
                                    if (tt2.Morph.ContainsAttr("инф.", null))
                                        continue;
                                    else if (prevTok2 != null)
                                        break;
                                    prevTok2 = tt2;
                                }
                            }

                        }
                        else if (tt2 is ReferentToken)
                        {
                            if (tt2.Morph.Case.IsUndefined || tt2.Morph.Case.IsNominative || tt2.Morph.Case.IsVocative)
                                prevTok = tt2;
                        }
                    }


                    // The preceding verb gives gen1 only when its gender is definite and singular
                    // and neither nom nor prevTok could be its subject. For example, a singular
                    // feminine verb with nom == null and prevTok == null gives gen1 = Feminine.
                    if (actToken != null)
                    {
                        MorphCollection mc = new MorphCollection(actToken.Morph);
                        mc.RemoveItems(MorphClass.Verb, false);
                        if (_isDefGender(mc.Gender) && mc.Number == MorphNumber.Singular)
                        {
                            bool ok = false;
                            if (nom != null && nom.Morph.Number != MorphNumber.Plural)
                            {
                                if (nom.Morph.Gender == MorphGender.Undefined || ((mc.Gender & nom.Morph.Gender) != 0))
                                    ok = true;
                            }
                            if (prevTok != null && prevTok.Morph.Number != MorphNumber.Plural)
                            {
                                if (prevTok.Morph.Gender == MorphGender.Undefined || ((mc.Gender & prevTok.Morph.Gender) != 0))
                                    ok = true;
                            }
                            if (!ok)
                                gen1 = mc.Gender;
                        }
                    }

                    // The same test is applied to the following verb. When prevTok2 is a pronoun,
                    // the subject checks are skipped, so its definite singular gender always
                    // becomes gen2.
                    if (prevTok2 != null)
                    {
                        MorphCollection mc = new MorphCollection(prevTok2.Morph);
                        if (prevTok2.Morph.Class.IsVerb)
                            mc.RemoveItems(MorphClass.Verb, false);
                        if (_isDefGender(mc.Gender) && mc.Number == MorphNumber.Singular)
                        {
                            bool ok = false;
                            if (!prevTok2.Morph.Class.IsPronoun)
                            {
                                if (nom != null && nom.Morph.Number != MorphNumber.Plural)
                                {
                                    if (nom.Morph.Gender == MorphGender.Undefined || ((mc.Gender & nom.Morph.Gender) != 0))
                                        ok = true;
                                }
                                if (prevTok != null && prevTok.Morph.Number != MorphNumber.Plural)
                                {
                                    if (prevTok.Morph.Gender == MorphGender.Undefined || ((mc.Gender & prevTok.Morph.Gender) != 0))
                                        ok = true;
                                }
                            }
                            if (!ok)
                                gen2 = mc.Gender;
                        }
                    }
                    // Conflicting clues are reconciled against the variant's own gender. For
                    // example, gen1 = Masculine, gen2 = Feminine and cv.Gender = Feminine drop
                    // gen1, and the result is Feminine.
                    if (gen1 != MorphGender.Undefined && gen2 != MorphGender.Undefined && ((gen1 & gen2)) == MorphGender.Undefined)
                    {
                        if ((gen1 & cv.Gender) == MorphGender.Undefined)
                            gen1 = MorphGender.Undefined;
                        if ((gen2 & cv.Gender) == MorphGender.Undefined)
                            gen2 = MorphGender.Undefined;
                    }
                    // From here this mention is the subject candidate for the tokens that follow.
                    gen1 |= gen2;
                    nom = t;
                    gen2 = MorphGender.Undefined;
                    // A second-person address inside dialog overrides the other clues. Otherwise
                    // the gender is narrowed by the variant's gender, or taken from it when a
                    // following name made the link and there was no verb evidence.
                    if (DialogItemToken.IsSecondPerson(t, out gen2))
                        gen1 = gen2;
                    else if (cv.Gender != MorphGender.Undefined)
                    {
                        if (nextAfter != null && gen1 == MorphGender.Undefined)
                            gen1 = cv.Gender;
                        else
                            gen1 &= cv.Gender;
                    }
                    // Only a definite gender binds the mention here. Anything else stays a variant
                    // for the second loop.
                    if (_isDefGender(gen1))
                    {
                        // The narrator character is created lazily with the first definite gender.
                        // Later narrator tokens join it only if their gender intersects: after
                        // Feminine, a Masculine "Я" stays on cvFirstPerson.
                        if (cv == cvFirstPerson)
                        {
                            if (firstPerson == null)
                            {
                                CharacterEx fp = new CharacterEx();
                                fp.Gender = gen1;
                                fp.Typ = CharacterExType.FirstPerson;
                                firstPerson = fp;
                            }
                            if ((gen1 & firstPerson.Gender) != 0)
                            {
                                firstPerson.Norms.Add(t as ReferentToken);
                                (t as ReferentToken).Referent = firstPerson;
                            }
                        }
                        else
                        {
                            // Resolves the variant's anaphor and may return a following
                            // CharacterEx token to absorb into the span.
                            Token next = _analyzeAnaforAndNextMerge(t);

                            // In the first pass, a lone attribute that can precede a person or
                            // names an animal, with no anaphor or reference yet, is left for the
                            // second pass.
                            if (ii == 0 && cv.Items.Count == 1 && nextAfter == null)
                            {
                                CharItemVar att = cv.Items[0].IsAttr ? (cv.Items[0] as CharItemVar) : null;
                                if (att != null && (att.IsCanBePersonAfter || att.IsAnimal) && att.AnaforRef == null && att.RefCharacter == null)
                                    continue;
                            }

                            int i;
                            // Finds the most recent character that may equal this variant with
                            // this gender. A match moves to the front of the list; no match
                            // creates a new character at the front and records it in Characters.
                            for (i = 0; i < lastPersons.Count; i++)
                            {
                                if (lastPersons[i].CanBeEqual(cv, gen1))
                                    break;
                            }
                            if (i < lastPersons.Count)
                            {
                                lastPersons[i].AddNormal(t as ReferentToken, gen1);
                                if (i > 0)
                                {
                                    CharacterEx p = lastPersons[i];
                                    lastPersons.RemoveAt(i);
                                    lastPersons.Insert(0, p);
                                }
                            }
                            else
                            {
                                CharacterEx p = new CharacterEx() { Gender = gen1 };
                                p.AddNormal(t as ReferentToken, gen1);
                                lastPersons.Insert(0, p);
                                this.Characters.Add(p);
                            }
                            // A name found right after the mention becomes a variant of the same
                            // character and extends the span up to it.
                            if (nextAfter != null && nextAfter.GetReferent() is CharacterVariant)
                            {
                                lastPersons[0].AddVariant(nextAfter.GetReferent() as CharacterVariant);
                                next = nextAfter;
                            }
                            // Either relabels the token or wraps t..next in a new token. t moves
                            // to the wrapper so the loop continues after the absorbed part.
                            if (next == null)
                                (t as ReferentToken).Referent = lastPersons[0];
                            else
                            {
                                ReferentToken rt1 = new ReferentToken(lastPersons[0], t, next);
                                rt1.Morph = t.Morph;
                                t.Kit.EmbedToken(rt1);
                                t = rt1;
                            }

                        }
                    }
                }
                // The second loop rebuilds the recency list from the mentions already bound and
                // attaches the remaining variants without gender evidence. Merged characters are
                // followed to their Real target.
                lastPersons.Clear();
                for (Token t = this.BeginToken; t != null && t.EndChar <= this.EndChar; t = t.Next)
                {
                    CharacterEx chex = t.GetReferent() as CharacterEx;
                    if (chex != null)
                    {
                        if (chex.Real != null)
                            chex = chex.Real;
                        // Puts the bound character at the front of the recency list.
                        int i = lastPersons.IndexOf(chex);
                        if (i > 0)
                            lastPersons.RemoveAt(i);
                        lastPersons.Insert(0, chex);
                        // присоединяем следующие имена
                        MorphGender gen;
                        // A name right after a bound mention is merged when its gender is unknown
                        // or intersects. Stepping t back makes the loop visit the new wrapper
                        // again, so a chain of names is absorbed one by one.
                        Token next = LitHelper.FindByName(t.Next, out gen);
                        if (next != null && (gen == MorphGender.Undefined || ((gen & chex.Gender) != 0)))
                        {
                            bool ok = false;
                            if (next.GetReferent() is CharacterVariant)
                            {
                                chex.AddVariant(next.GetReferent() as CharacterVariant);
                                ok = true;
                            }
                            else if (next.GetReferent() is CharacterEx)
                            {
                                chex.MergeWith(next.GetReferent() as CharacterEx);
                                ok = true;
                            }
                            if (ok)
                            {
                                ReferentToken rt1 = new ReferentToken(chex, t, next);
                                rt1.Morph = t.Morph;
                                t.Kit.EmbedToken(rt1);
                                t = rt1;
                                if (t.Previous != null)
                                    t = t.Previous;
                            }
                        }
                        continue;
                    }
                    CharacterVariant cv = t.GetReferent() as CharacterVariant;
                    if (cv != null)
                    {
                        // Variants with an error flag or no items stay unbound.
                        if (cv.IsError || cv.Items.Count == 0)
                            continue;
                        // Uses the variant's gender, or the token's gender when only that one is
                        // definite.
                        MorphGender gen1 = cv.Gender;
                        if (!_isDefGender(gen1) && _isDefGender(t.Morph.Gender))
                            gen1 = t.Morph.Gender;
                        // если в варианте разные персонажи - надо расчленить
                        Token tt = _splitVariant(t, gen1, false);
                        if (tt != null)
                        {
                            cv = tt.GetReferent() as CharacterVariant;
                            if (cv == null)
                                continue;
                            t = tt;
                        }
                        Token next = _analyzeAnaforAndNextMerge(t);
                        int i;
                        // Besides CanBeEqual, a trial character built from the variant must be
                        // mergeable with the candidate, and neither may rule out equality with the
                        // other.
                        for (i = 0; i < lastPersons.Count; i++)
                        {
                            if (lastPersons[i].CanBeEqual(cv, gen1))
                            {
                                CharacterEx cee1 = new CharacterEx();
                                cee1.Gender = gen1;
                                cee1.AddVariant(cv);
                                if (cee1.CanBeMergedByResult(lastPersons[i]) && !cee1.CanNotBeEqual(lastPersons[i]) && !lastPersons[i].CanNotBeEqual(cee1))
                                    break;
                            }
                        }
                        if (i < lastPersons.Count)
                        {
                            CharacterEx p = lastPersons[i];
                            p.AddVariant(cv);
                            // Mentions bound here go to NotNorms, not through AddNormal as in the
                            // first loop.
                            p.NotNorms.Add(t as ReferentToken);
                            if (i > 0)
                            {
                                lastPersons.RemoveAt(i);
                                lastPersons.Insert(0, p);
                            }
                            if (next == null)
                                (t as ReferentToken).Referent = p;
                            else
                            {
                                ReferentToken rt1 = new ReferentToken(p, t, next);
                                rt1.Morph = t.Morph;
                                this.Kit.EmbedToken(rt1);
                                t = rt1;
                            }
                        }
                    }
                }
            }
            // Runs after both passes, over all characters found in the chapter.
            MergeContainer.MergeDublicates(this.Characters);
            List<List<DialogItemToken>> dialogs = new List<List<DialogItemToken>>();
            // Collects dialog runs and counts first-person lines per speaker. Only runs of two or
            // more items are kept for merging, and t jumps to the run's end so no item is read
            // twice.
            for (Token t = this.BeginToken; t != null && t.EndChar <= this.EndChar; t = t.Next)
            {
                List<DialogItemToken> dlg = DialogItemToken.TryAttachList(t);
                if (dlg == null || dlg.Count == 0)
                    continue;
                if (dlg.Count > 1)
                    dialogs.Add(dlg);
                foreach (DialogItemToken it in dlg)
                {
                    if (it.FirstEx != null)
                        it.FirstEx.FirstPersonInDialogCount++;
                }
                t = dlg[dlg.Count - 1].EndToken;
            }
            MergeContainer merge = new MergeContainer();
            foreach (List<DialogItemToken> dlg in dialogs)
                DialogItemToken.MergeByDialog(dlg, merge, firstPerson);
            // If dialog merging pairs the narrator with exactly one other character, every
            // narrator token is rebound to that character.
            if (firstPerson != null)
            {
                List<CharacterEx> others = merge.GetOthers(firstPerson);
                if (others != null && others.Count == 1)
                {
                    merge.Del(firstPerson);
                    foreach (ReferentToken rt in firstPerson.Norms)
                        rt.Referent = others[0];
                }
            }
            // Merges the character of the first pair while it has exactly one partner. The first
            // ambiguous pair stops the loop and leaves the remaining pairs unmerged.
            while (merge.Pairs.Count > 0)
            {
                CharacterEx ch = merge.Pairs[0].Char1;
                List<CharacterEx> others = merge.GetOthers(ch);
                if (others.Count != 1)
                    break;
                ch.MergeWith(others[0]);
                merge.Del(ch);
            }
        }

        /// <summary>
        /// Accepts one definite gender or Masculine|Neuter. For example, Masculine|Feminine or
        /// Undefined returns false.
        /// </summary>
        static bool _isDefGender(MorphGender g)
        {
            if (g == MorphGender.Feminie)
                return true;
            if (g == MorphGender.Masculine || g == MorphGender.Neuter)
                return true;
            if (g == (MorphGender.Masculine | MorphGender.Neuter))
                return true;
            return false;
        }

        /// <summary>
        /// With Caption null and 3 characters, gives "3 chars: ? ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder res = new StringBuilder();
            res.AppendFormat("{0} chars: {1} ", this.Characters.Count, this.Caption ?? "?");
            return res.ToString();
        }

        /// <summary>
        /// Разбить вариант на два
        /// </summary>
        Token _splitVariant(Token t, MorphGender gen, bool isNorm)
        {
            // Looks for an index ind so that Items[0..ind] and the rest are different persons. On
            // success it replaces the token with two ReferentTokens and returns the first;
            // otherwise it returns null and leaves the chain untouched. isNorm is true for calls
            // from the gender-binding code.
            if (t == null)
                return null;
            CharacterVariant cv = t.GetReferent() as CharacterVariant;
            if (cv == null)
                return null;
            if (cv.Items.Count < 2)
                return null;
            // если первым идет управляемый объект с именем - пропускаем
            if (cv.Items[0].IsAfterByName)
                return null;
            // ind < 0 means no split point has been found; i0 is where the general pair scan
            // starts.
            int ind = -1;
            int i0 = 0;
            // первое часто цепляет первое имя
            if (cv.Items[0].IsCanBePersonAfter || cv.Items[0].IsAnimal)
            {
                // если это как бы и не персонаж - привязывается к следующему
                if (!cv.Items[0].IsNeedNext)
                {
                    // An empty attribute that occurs only in dialogs is split off after the first
                    // item.
                    if (cv.Items[0].IsEmptyAttr && cv.Items[0].Occures.IsAllInDialogs)
                        // смещать вариант домой
                        ind = 0;
                    if (gen == MorphGender.Undefined)
                        gen = cv.Gender;
                    // Compares the case fit of the first two items. If both are nominative and the
                    // second can be genitive, the split happens only when the first item has no
                    // anaphor and isNorm is false. If only a genitive reading of the second fits,
                    // the split always happens. i0 = 1 then keeps the scan off this pair.
                    int c1f = cv.Items[0].GetNominativeCoef(t.BeginChar, t.EndChar, gen);
                    int c1s = cv.Items[1].GetNominativeCoef(t.BeginChar, t.EndChar, gen);
                    int c1s1 = cv.Items[1].GetGenetiveCoef(t.BeginChar, t.EndChar, gen);
                    if (c1f > 0 && c1s > 0)
                    {
                        // если два нормальных падежа
                        if (c1s1 >= 1 && cv.Items[0].AnaforRef == null && !isNorm && c1s1 > 0)
                            // цеплять под вопросом, если не анафора
                            ind = 0;
                    }
                    else if (c1f > 0 && c1s1 > 0 && c1s == 0)
                        // если только родительный падеж
                        ind = 0;
                    i0 = 1;
                }
            }
            // если в варианте длинная цепочка - возможно неверно цепляет
            if (cv.TotalCount < 5 && ind < 0)
            {
                for (int i = i0; i < cv.Items.Count - 1; i++)
                {
                    if (cv.Items[i].IsNeedNext || cv.Items[i + 1].IsNeedPrev)
                        continue;
                    int c1f = cv.Items[i].GetGenderCoef(t.BeginChar, t.EndChar, gen);
                    int c2f = cv.Items[i + 1].GetGenderCoef(t.BeginChar, t.EndChar, gen);
                    // A positive gender coefficient on the left item with zero on the right splits
                    // between them.
                    if (c2f == 0 && c1f > 0)
                    {
                        ind = i;
                        break;
                    }
                    int c1s = cv.Items[i].GetNominativeCoef(t.BeginChar, t.EndChar, gen);
                    int c2s = cv.Items[i + 1].GetNominativeCoef(t.BeginChar, t.EndChar, gen);
                    // Differing nominative coefficients split. Equal zeros split only when
                    // TotalCount is 1.
                    if (c1s >= 0 && c2s >= 0)
                    {
                        if (c1s != c2s)
                        {
                            ind = i;
                            break;
                        }
                        else if (c1s == 0 && cv.TotalCount == 1)
                        {
                            ind = i;
                            break;
                        }
                    }
                    int c1s1 = cv.Items[i].GetGenetiveCoef(t.BeginChar, t.EndChar, gen);
                    int c2s1 = cv.Items[i + 1].GetGenetiveCoef(t.BeginChar, t.EndChar, gen);
                    if (c1s1 >= 0 && c2s1 >= 0)
                    {
                        // Differing genitive coefficients split, unless the right item can be a
                        // middle name or the left nominative coefficient is 1.
                        if (c1s != 1 && c1s1 != c2s1 && !cv.Items[i + 1].IsCanBeMiddleName)
                        {
                            ind = i;
                            break;
                        }
                    }
                    // Two items that both occur far more often than the variant itself also split.
                    // For example, with TotalCount 2 each item needs more than 40 occurrences.
                    if (cv.Items[i].IsAttr == false &&
                        (cv.TotalCount * 20) < cv.Items[i].Item.Occures.OccursCount &&
                        (cv.TotalCount * 20) < cv.Items[i + 1].Item.Occures.OccursCount)
                    {
                        ind = i;
                        break;
                    }
                }
            }
            if (ind < 0)
                return null;
            // Both halves must have an occurrence inside this token's span; otherwise no split is
            // made.
            CharItemToken oc1 = cv.Items[ind].Occures.FindOccure(t.BeginChar, t.EndChar);
            CharItemToken oc2 = cv.Items[ind + 1].Occures.FindOccure(t.BeginChar, t.EndChar);
            if (oc1 == null || oc2 == null)
                return null;
            // Items up to ind go to the first half and the rest to the second. For example, with 3
            // items and ind 0, v1 holds one item and v2 holds two.
            List<CharItemVar> v1 = new List<CharItemVar>();
            List<CharItemVar> v2 = new List<CharItemVar>();
            int ii;
            for (ii = 0; ii <= ind; ii++)
                v1.Add(cv.Items[ii]);
            for (; ii < cv.Items.Count; ii++)
                v2.Add(cv.Items[ii]);
            // m_VarCnt must be set before any split, because it registers both halves.
            CharacterVariant cv1 = m_VarCnt.Register(v1);
            CharacterVariant cv2 = m_VarCnt.Register(v2);
            // The old end and morphology are saved first, because DebedToken removes the wrapper
            // and t becomes the token it returns.
            int oldEnd = t.EndChar;
            MorphCollection mo = t.Morph;
            t = t.Kit.DebedToken(t);
            ReferentToken rt1 = new ReferentToken(cv1, t, oc1.EndToken);
            rt1.Morph = mo;
            t.Kit.EmbedToken(rt1);
            // Keeps the chapter's start pointing into the chain when the first half now begins it.
            if (this.BeginChar == t.BeginChar)
                base.BeginToken = rt1;
            ReferentToken rt2 = new ReferentToken(cv2, oc2.BeginToken, oc2.EndToken);
            rt2.Morph = oc2.Morph;
            // Stretches the second half to the last token that ended within the old span.
            for (Token tt = oc2.EndToken; tt != null && tt.EndChar <= oldEnd; tt = tt.Next)
                rt2.EndToken = tt;
            t.Kit.EmbedToken(rt2);
            if (this.EndChar == rt2.EndChar)
                base.EndToken = rt2;
            return rt1;
        }

        Token _analyzeAnaforAndNextMerge(Token t)
        {
            // Works only on variants whose first item is an attribute. It returns the following
            // CharacterEx token to absorb, or null.
            if (t == null)
                return null;
            CharacterVariant cv = t.GetReferent() as CharacterVariant;
            if (cv == null)
                return null;
            CharItemVar v1 = cv.Items[0].IsAttr ? (cv.Items[0] as CharItemVar) : null;
            // была анафора - сначала надо заменить анафору конкретикой
            if (v1 != null && v1.AnaforRef != null)
            {
                // The anaphor is searched back no further than the chapter start. When found, it
                // is replaced by a direct reference to the character's merge target.
                CharacterEx ano1 = LitHelper.FindAnafor(t, v1.AnaforRef, this.BeginChar);
                if (ano1 != null)
                {
                    v1.AnaforRef = null;
                    v1.RefCharacter = ano1;
                    if (v1.RefCharacter.Real != null)
                        v1.RefCharacter = v1.RefCharacter.Real;
                }
            }
            // присоединяем следующее имя, если в нем не нужны анафоры
            Token next = null;
            if (v1 != null)
            {
                if (v1.IsCanBePersonAfter || v1.IsAnimal)
                {
                    // An attribute that can precede a person takes a following non-nominative
                    // character as its reference, and the caller then extends its span over that
                    // token.
                    if (v1.AnaforRef == null && v1.RefCharacter == null
                        && t.Next != null && t.Next.GetReferent() is CharacterEx && !t.Next.Morph.Case.IsNominative)
                    {
                        v1.RefCharacter = t.Next.GetReferent() as CharacterEx;
                        if (v1.RefCharacter.Real != null)
                            v1.RefCharacter = v1.RefCharacter.Real;
                        next = t.Next;
                    }
                }
            }
            return next;
        }

        /// <summary>
        /// Вторичный анализ
        /// </summary>
        public void MiddleAnalyze(List<CharacterEx> result)
        {
            // Each chapter character is merged into the single compatible character already in
            // result. No match or several matches leave it separate. Characters left unmerged
            // (Real == null) are then appended, so result grows chapter by chapter.
            List<CharacterEx> tmp = new List<CharacterEx>();
            foreach (CharacterEx c in this.Characters)
            {
                tmp.Clear();
                foreach (CharacterEx ch in result)
                {
                    if (ch.CanBeMergedByResult(c) && !ch.CanNotBeEqual(c))
                        tmp.Add(ch);
                }
                if (tmp.Count == 1)
                    tmp[0].MergeWith(c);
            }
            foreach (CharacterEx c in this.Characters)
            {
                if (c.Real == null)
                    result.Add(c);
            }
        }

        /// <summary>
        /// Финальный анализ
        /// </summary>
        public void FinalAnalyze(List<CharacterEx> result)
        {
            // Works on the tokens left by PrimaryAnalyze, against the characters gathered in
            // result.
            for (Token t = this.BeginToken; t != null && t.EndChar <= this.EndChar; t = t.Next)
            {
                // привязка кандидата в персонажи к окончательному персонажу
                CharacterEx p1 = t.GetReferent() as CharacterEx;
                if (p1 != null)
                {
                    // A comma between two mentions is looked through.
                    Token tt = t.Previous;
                    if (tt != null && tt.IsComma)
                        tt = tt.Previous;
                    // Two neighbouring mentions with a common case, followed by a non-letter
                    // token, are joined. A directly adjacent genitive second mention is excluded.
                    // They merge only if neither rules out the other and at most one has names.
                    if ((tt is ReferentToken) && !(tt.Morph.Case & t.Morph.Case).IsUndefined && (tt.Next != t || !t.Morph.Case.IsGenitive))
                    { // два подряд - их объединить
                        CharacterEx p0 = tt.GetReferent() as CharacterEx;
                        if (t.Next is TextToken && !t.Next.Chars.IsLetter)
                        {
                            if (p0 == null)
                            {
                                CharacterVariant cv = tt.GetReferent() as CharacterVariant;
                                if (cv != null && cv.Gender != MorphGender.Undefined)
                                {
                                    // A bare variant with a known gender on the left is turned
                                    // into a temporary character, so that it can be merged.
                                    p0 = new CharacterEx() { Gender = cv.Gender };
                                    p0.AddVariant(cv);
                                }
                            }
                            if (p0 != null && !p1.CanNotBeEqual(p0) && (p1.Names.Count == 0 || p0.Names.Count == 0))
                            {
                                p1.MergeWith(p0);
                                ReferentToken rt1 = new ReferentToken(p1, tt, t);
                                rt1.Morph = tt.Morph;
                                this.Kit.EmbedToken(rt1);
                                t = rt1;
                                // Stepping back makes the loop look at the new wrapper again, so
                                // longer runs can be joined.
                                if (t.Previous != null)
                                    t = t.Previous;
                            }
                        }
                    }
                    continue;
                }
                CharacterVariant cv1 = t.GetReferent() as CharacterVariant;
                if (cv1 != null)
                {
                    if (cv1.IsError || cv1.Items.Count == 0)
                        continue;
                    // Lone empty or emotional attributes with no anaphor or reference are never
                    // bound here.
                    if (cv1.Items.Count == 1 && cv1.Items[0].IsAttr && (cv1.Items[0].IsEmptyAttr || cv1.Items[0].IsEmoAttr) && cv1.Items[0].AnaforRef == null && cv1.Items[0].RefCharacter == null)
                        continue;
                    MorphGender gen1 = cv1.Gender;
                    if (!_isDefGender(gen1) && _isDefGender(t.Morph.Gender))
                        gen1 = t.Morph.Gender;
                    Token next = _analyzeAnaforAndNextMerge(t);
                    // пытаемся определить, что этот кандидат в действующие лица уже существует
                    List<CharacterEx> eq = null;
                    // A trial character built from the variant is needed for the CanNotBeEqual
                    // test.
                    CharacterEx ccc = new CharacterEx() { Gender = gen1 };
                    ccc.AddVariant(cv1);
                    foreach (CharacterEx p in result)
                    {
                        if (p.CanBeEqual(cv1, gen1) && !p.CanNotBeEqual(ccc))
                        {
                            if (eq == null)
                                eq = new List<CharacterEx>();
                            eq.Add(p);
                        }
                    }
                    // With no candidate the token stays a variant. Several candidates are
                    // ambiguous and are skipped below as well.
                    if (eq == null)
                        continue;
                    if (eq.Count == 1)
                    {
                        CharacterEx p = eq[0];
                        // A lone attribute is not bound to a character that already has names.
                        if (cv1.Items.Count == 1 && cv1.Items[0].IsAttr && p.Names.Count > 0)
                            continue;
                        p.NotNorms.Add(t as ReferentToken);
                        p.AddVariant(cv1);
                        (t as ReferentToken).Referent = p;
                        if (next != null)
                        {
                            ReferentToken rt = new ReferentToken(p, t, next);
                            rt.Morph = t.Morph;
                            t.Kit.EmbedToken(rt);
                            t = rt;
                        }
                        // Stepping back lets the loop reach the token after the possibly widened
                        // span.
                        if (t.Previous != null)
                            t = t.Previous;
                    }
                    continue;
                }
                // Third-person singular pronouns are bound to the character that FindAnafor
                // returns, searching no further back than the chapter start, and are recorded in
                // its Anafors.
                if (t is TextToken && t.Morph.Class.IsPersonalPronoun)
                {
                    string s = (t as TextToken).Term;
                    if (s == "ОН" || s == "ОНА" || s == "ОНО")
                    {
                        CharacterEx v = LitHelper.FindAnafor(t, t, this.BeginChar);
                        if (v != null)
                        {
                            ReferentToken rt = new ReferentToken(v, t, t);
                            v.Anafors.Add(rt);
                            t.Kit.EmbedToken(rt);
                            t = rt;
                        }
                    }
                }
            }
        }
    }
}
