/*
 * Models one candidate character as an ordered run of name items, with occurrence and dialog
 * counters, gender tallies and an optional linked variant. Gender comes from an explicit value if
 * one was set, otherwise from which tally clearly dominates, otherwise from the first item.
 * CanBeOneCharacter scores whether two variants may denote the same character, and CompareTo ranks
 * variants by non-empty item count and then by occurrences. IsLinkProbableError tests adjacent
 * item pairs against the normalized occurrences and can clear LinkVariant while doing so.
 * GetNormalName and GetNormalAttr each return the most frequent rendering found across
 * occurrences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dratalix.Ner;
using Dratalix.Ner.Core;
using Dratalix.Morph;

namespace Dratalix.Ner.Literature.Internal
{
    class CharacterVariant : Referent, IComparable<CharacterVariant>
    {
        /// <summary>
        /// Order matters: index 0 may be an attribute, which NotEmptyItemsCount, GetNormalAttr and
        /// CanBeOneCharacter treat specially.
        /// </summary>
        public List<CharItemVar> Items = new List<CharItemVar>();
        /// <summary>
        /// Spans that IsLinkProbableError checks word by word and GetNormalName renders into
        /// candidate names.
        /// </summary>
        public List<ReferentToken> NormOccures = new List<ReferentToken>();
        
        /// <summary>
        /// When set, ToStringEx prints items only up to the first attribute and then prints this
        /// variant after "=&gt;"; NotEmptyItemsCount adds its count when one non-empty item is
        /// left.
        /// </summary>
        public CharacterVariant LinkVariant;
        public int TotalCount;
        public int InDialogPacientCount;
        public int InDialogAgentCount;
        public int WithVerbCount;
        public int GenderMaleCount;
        public int GenderFemaleCount;
        public int GenderNeutralCount;
        /// <summary>
        /// IsLinkProbableError treats the link as wrong when this equals a nonzero TotalCount.
        /// </summary>
        public int GenderError;
        /// <summary>
        /// Any value other than Undefined overrides the computed gender; setting Undefined again
        /// brings back the computation.
        /// </summary>
        MorphGender m_Gender = MorphGender.Undefined;
        public bool IsError;
        public bool IsCharacter;
        public LitCharacter Result;

        public CharacterVariant() : base("CHAR")
        {
        }

        public int NotEmptyItemsCount
        {
            get
            {
                // Example: items [empty attribute, name] with a linked variant of 2 non-empty
                // items gives 2 - 1 = 1, then 1 + 2 = 3. The recursion follows the whole link
                // chain.
                int cou = Items.Count;
                if (cou > 0 && Items[0].IsEmptyAttr)
                    cou--;
                if (LinkVariant != null && cou == 1)
                    cou += LinkVariant.NotEmptyItemsCount;
                return cou;
            }
        }

        /// <summary>
        /// The long form adds status flags, a gender mark and counters. The short form lists only
        /// the items and is the form used for the linked variant.
        /// </summary>
        public override string ToStringEx(bool shortVariant, MorphLang lang = null, int lev = 0)
        {
            StringBuilder tmp = new StringBuilder();
            if (!shortVariant)
            {
                if (IsError)
                    tmp.Append("[ERROR] ");
                if (Result != null)
                    tmp.Append("[R] ");
                if (IsCharacter)
                    tmp.Append("[C] ");
                MorphGender g = Gender;
                if (g == MorphGender.Masculine)
                    tmp.Append("(M) ");
                else if (g == MorphGender.Feminie)
                    tmp.Append("(F) ");
                else if (g == MorphGender.Neuter)
                    tmp.Append("(N) ");
            }
            foreach (var it in Items)
            {
                if (it.IsNeedPrev)
                    tmp.Append("+ ");
                tmp.AppendFormat("{0} ", it.Item.Values[0]);
                if (it.IsNeedNext)
                    tmp.Append("+ ");
                if (LinkVariant != null && it.IsAttr)
                    break;
            }
            if (LinkVariant != null)
                tmp.AppendFormat(" => {0} ", LinkVariant.ToStringEx(true, lang, 0));
            if (!shortVariant)
                tmp.AppendFormat(" Total:{0} Verb:{1} Agent:{2} Pacient:{3} ", TotalCount, WithVerbCount, InDialogAgentCount, InDialogPacientCount);
            return tmp.ToString();
        }
        public MorphGender Gender
        {
            get
            {
                if (m_Gender != MorphGender.Undefined)
                    return m_Gender;
                // A gender wins only with more than twice each other tally. Male 5, female 2,
                // neutral 0 gives Masculine because 5 > 4 and 5 > 0. Male 4, female 2 fails, since
                // 4 > 4 is false.
                if (GenderMaleCount > GenderFemaleCount * 2 && GenderMaleCount > GenderNeutralCount * 2)
                    return MorphGender.Masculine;
                if (GenderFemaleCount > GenderMaleCount * 2 && GenderFemaleCount > GenderNeutralCount * 2)
                    return MorphGender.Feminie;
                // Neuter must be more than twice the male and female tallies added together.
                if (GenderNeutralCount > (GenderMaleCount + GenderFemaleCount) * 2)
                    return MorphGender.Neuter;
                if (Items.Count == 0)
                    return MorphGender.Undefined;
                // The first item decides only for masculine or feminine; anything else stays
                // Undefined.
                MorphGender res = Items[0].Gender;
                if (res == MorphGender.Masculine || res == MorphGender.Feminie)
                    return res;
                return MorphGender.Undefined;
            }
            set
            {
                m_Gender = value;
            }
        }

        /// <summary>
        /// Returns true when some adjacent pair of items looks like two separate words rather than
        /// one name. Variants with fewer than two items never qualify.
        /// </summary>
        public bool IsLinkProbableError()
        {
            if (Items.Count < 2)
                return false;
            if (TotalCount > 0 && TotalCount == GenderError)
                return true;
            MorphGender gen = Gender;
            for (int i = 0; i < Items.Count - 1; i++)
            {
                int c0 = Items[i].Item.Occures.OccursCount;
                int c1 = Items[i + 1].Item.Occures.OccursCount;
                bool attrCase = false;
                if (Items[i].IsAttr && LinkVariant != null)
                    attrCase = true;
                else if (!Items[i].IsAttr && Items[i].IsNounInDict)
                    attrCase = true;
                // A pair is tested if the variant occurred once, if both items occur globally more
                // than four times as often as this variant, or in attrCase. Example: TotalCount 3,
                // c0 15, c1 20 gives 12 < 15 and 12 < 20, so the pair is tested. With no
                // normalized occurrences the test fails at once.
                if (TotalCount == 1 || ((TotalCount * 4 < c0 && TotalCount * 4 < c1) || attrCase))
                {
                    if (NormOccures.Count == 0)
                        return true;
                    foreach (var v in NormOccures)
                    {
                        // Finds each item's own occurrence inside the same normalized span, so
                        // both words are judged in the same context.
                        CharItemToken t0 = Items[i].Occures.FindOccure(v.BeginChar, v.EndChar);
                        CharItemToken t1 = Items[i + 1].Occures.FindOccure(v.BeginChar, v.EndChar);
                        if (t0 != null && t1 != null)
                        {
                            string s0 = t0.GetTermValue();
                            string s1 = t1.GetTermValue();
                            if (s0 != null && s1 != null)
                            {
                                int nc0 = Items[i].Item.Occures.CanBeNominative(s0, gen);
                                int nc1 = Items[i + 1].Item.Occures.CanBeNominative(s1, gen);
                                // Two different non-negative answers mean one word reads as
                                // nominative and the other does not. A linked variant is excused
                                // for this occurrence when the first word is nominative and the
                                // second can be genitive.
                                if (nc0 >= 0 && nc1 >= 0 && nc0 != nc1)
                                {
                                    if (LinkVariant != null && nc0 == 1 && nc1 == 0)
                                    {
                                        int gc = this.Items[i + 1].Item.Occures.CanBeGenetive(s1, gen);
                                        if (gc == 1)
                                            continue;
                                    }
                                    return true;
                                }
                                // When both words read as nominative, a genitive second word after
                                // a dictionary noun still counts as an error. Otherwise the first
                                // item is marked as not allowing a person after it and the link is
                                // dropped. Later pairs then no longer get attrCase through
                                // LinkVariant.
                                if (attrCase)
                                {
                                    if (nc0 == 1 && nc1 == 1)
                                    {
                                        int gc = this.Items[i + 1].Item.Occures.CanBeGenetive(s1, gen);
                                        if (gc == 1 && this.Items[i].IsNounInDict)
                                            return true;
                                        Items[i].IsCanBePersonAfter = false;
                                        this.LinkVariant = null;
                                        continue;
                                    }
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sorting with this puts variants with more non-empty items first and, among those, more
        /// frequent ones first. Equal variants compare as 0.
        /// </summary>
        public int CompareTo(CharacterVariant other)
        {
            if (NotEmptyItemsCount > other.NotEmptyItemsCount)
                return -1;
            if (NotEmptyItemsCount < other.NotEmptyItemsCount)
                return 1;
            if (TotalCount > other.TotalCount)
                return -1;
            if (TotalCount < other.TotalCount)
                return 1;
            return 0;
        }

        /// <summary>
        /// Returns -1 when the variants cannot be one character, 0 when there is no evidence, and a
        /// positive strength otherwise. Arguments are swapped so that this always has at least as
        /// many items as cha. Genders fall back to the attached result when undefined.
        /// </summary>
        public int CanBeOneCharacter(CharacterVariant cha)
        {
            if (cha.Items.Count > this.Items.Count)
                return cha.CanBeOneCharacter(this);
            MorphGender gen1 = Gender;
            MorphGender gen2 = cha.Gender;
            if (gen1 == MorphGender.Undefined && Result != null)
                gen1 = Result.Gender;
            if (gen2 == MorphGender.Undefined && cha.Result != null)
                gen2 = cha.Result.Gender;
            // Known genders that differ rule out a match before any item is compared.
            if (gen1 != MorphGender.Undefined && gen2 != MorphGender.Undefined && gen1 != gen2)
                return -1;
            // With cha empty, the conditional always yields 0.
            if (cha.Items.Count == 0)
                return (cha.Items.Count <= 0 ? 0 : 1);
            // Linked variants must share the same link. The one exception is an unlinked
            // single-item cha whose item equals this variant's first item.
            if (LinkVariant != null || cha.LinkVariant != null)
            {
                if (cha.LinkVariant != LinkVariant)
                {
                    if (cha.LinkVariant == null && cha.Items[0] == Items[0] && cha.Items.Count == 1)
                        return 1;
                    return -1;
                }
            }
            // A first item that may be followed by a person, or the value "Я", gives no evidence
            // unless both first items are the same.
            if (Items[0].IsCanBePersonAfter || cha.Items[0].IsCanBePersonAfter)
            {
                if (Items[0] != cha.Items[0])
                    return 0;
            }
            else if (Items[0].Item.Values[0] == "Я" || cha.Items[0].Item.Values[0] == "Я")
            {
                if (Items[0] != cha.Items[0])
                    return 0;
            }
            // If cha is a prefix of this, the match counts cha's non-empty items, unless the next
            // item of this needs a preceding word. Example: this [A,B,C] and cha [A,B] stop with
            // jj = 2 and check C.
            if (this.Items.Count > cha.Items.Count)
            {
                int jj;
                for (jj = 0; jj < cha.Items.Count; jj++)
                {
                    if (Items[jj] != cha.Items[jj])
                        break;
                }
                if (jj >= cha.Items.Count)
                {
                    if (Items[jj].IsNeedPrev)
                        return 0;
                    return cha.NotEmptyItemsCount;
                }
                // Suffix test with offset d. Example: this [X,A,B] and cha [A,B] give d = 1, and
                // the match fails if X needs a following word.
                int d = Items.Count - cha.Items.Count;
                for (jj = 0; jj < cha.Items.Count; jj++)
                {
                    if (Items[d + jj] != cha.Items[jj])
                        break;
                }
                if (jj >= cha.Items.Count)
                {
                    if (this.Items[0].IsCanBePersonAfter)
                        return 0;
                    if (this.Items[d - 1].IsNeedNext)
                        return 0;
                    return cha.NotEmptyItemsCount;
                }
                jj = this.Items.Count - 1;
                // cha as first plus middle name just before the last item of this scores 2, if
                // nothing precedes them or the item before is an attribute. A three-item this
                // gives jj = -1.
                if (cha.Items.Count == 2 && this.Items.Count >= 3)
                {
                    if (Items[jj - 1] == cha.Items[1] && Items[jj - 2] == cha.Items[0] &&
                        cha.Items[0].IsCanBeFirstName && cha.Items[1].IsCanBeMiddleName)
                    {
                        jj = Items.Count - 4;
                        if (jj < 0 || Items[jj].IsAttr)
                            return 2;
                    }
                }
            }
            if (this.Items.Count == 2 && cha.Items.Count == 2)
            {
                if (Items[1] == cha.Items[1])
                {
                    // Same second item: one attribute and one non-attribute first item with both
                    // genders known scores 1, and so does an empty attribute against a plain
                    // attribute.
                    if (Items[0].IsAttr != cha.Items[0].IsAttr && gen1 != MorphGender.Undefined && gen2 != MorphGender.Undefined)
                        return 1;
                    if (Items[0].IsAttr && cha.Items[0].IsAttr)
                    {
                        if (Items[0].IsEmptyAttr && !cha.Items[0].IsCanBePersonAfter)
                            return 1;
                        if (cha.Items[0].IsEmptyAttr && !Items[0].IsCanBePersonAfter)
                            return 1;
                    }
                }
                if (gen1 != MorphGender.Undefined && gen2 != MorphGender.Undefined)
                {
                    if (this.Items[0].IsAttr && !this.Items[0].IsCanBePersonAfter && !this.Items[1].IsAttr &&
                        Items[1] == cha.Items[0])
                        return 1;
                    if (cha.Items[0].IsAttr && !cha.Items[0].IsCanBePersonAfter && !cha.Items[1].IsAttr &&
                        cha.Items[1] == this.Items[0])
                        return 1;
                }
                // The same two items in swapped order score 2 when either one is an attribute.
                if (Items[0] == cha.Items[1] && Items[1] == cha.Items[0])
                {
                    if (Items[0].IsAttr || Items[1].IsAttr)
                        return 2;
                }
            }
            // Skipping the middle item of three matches when the first item is an attribute and
            // the middle one is not.
            if (this.Items.Count == 3 && cha.Items.Count == 2 && this.Items[0] == cha.Items[0] && this.Items[2] == cha.Items[1])
            {
                if (this.Items[0].IsAttr && !this.Items[1].IsAttr)
                    return 1;
            }
            // A lone non-attribute item equal to the middle of three matches, unless that middle
            // item needs a following word.
            if (this.Items.Count == 3 && cha.Items.Count == 1 && cha.Items[0] == this.Items[1])
            {
                if (!cha.Items[0].IsAttr && !this.Items[1].IsNeedNext)
                    return 1;
            }
            // Same length above 2 and equal from index 1 on, with both first items plain
            // attributes, scores the number of shared items.
            if (this.Items.Count == cha.Items.Count && this.Items.Count > 2)
            {
                int jj;
                for (jj = 1; jj < Items.Count; jj++)
                {
                    if (Items[jj] != cha.Items[jj])
                        break;
                }
                if (jj >= Items.Count)
                {
                    if (Items[0].IsAttr && !Items[0].IsCanBePersonAfter && cha.Items[0].IsAttr && !cha.Items[0].IsCanBePersonAfter)
                        return Items.Count - 1;
                }
            }
            // cha as first plus middle name still matches if this holds that first name without a
            // middle name after it.
            if (cha.Items.Count == 2 && cha.Items[0].IsCanBeFirstName && cha.Items[1].IsCanBeMiddleName)
            {
                for (int jj = 0; jj < this.Items.Count - 1; jj++)
                {
                    if (this.Items[jj] == cha.Items[0] && !this.Items[jj].IsNeedNext && !this.Items[jj + 1].IsCanBeMiddleName)
                        return 1;
                }
            }
            // cha as attribute plus last item matches when this is an optional attribute, then an
            // optional first name and optional middle name, then that same last item. Example:
            // [attr, F, L] moves j to 2 and 2 + 1 == 3.
            if (cha.Items.Count == 2 && cha.Items[0].IsAttr && cha.Items[1] == this.Items[this.Items.Count - 1])
            {
                int j = 0;
                if (this.Items[0].IsAttr)
                    j++;
                if (j + 1 < this.Items.Count && Items[j].IsCanBeFirstName)
                {
                    j++;
                    if (j + 1 < Items.Count && Items[j].IsCanBeMiddleName)
                        j++;
                }
                if (j + 1 == this.Items.Count)
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Works only when the first item is an attribute. Single-token occurrences are put into
        /// singular noun form of the given gender. Longer ones are reduced to a nominative noun
        /// group, and forms with a hyphen after the first character are skipped. The most frequent
        /// form is returned in lower case. On a tie, the first form to reach the top count during
        /// enumeration wins.
        /// </summary>
        public string GetNormalAttr(MorphGender gen)
        {
            if (!Items[0].IsAttr)
                return null;
            Dictionary<string, int> dc = new Dictionary<string, int>();
            foreach (var o in Items[0].Occures.Occurs)
            {
                string s = null;
                if (o.BeginToken == o.EndToken)
                    s = o.BeginToken.GetNormalCaseText(MorphClass.Noun, MorphNumber.Singular, gen, false);
                else
                {
                    s = MiscHelper.GetTextValueOfMetaToken(o, GetTextAttr.FirstNounGroupToNominativeSingle);
                    if (s.IndexOf('-') > 0)
                        continue;
                }
                if (s != null)
                {
                    if (!dc.ContainsKey(s))
                        dc.Add(s, 1);
                    else
                        dc[s]++;
                }
            }
            int cnt = 0;
            string res = null;
            foreach (var kp in dc)
            {
                if (kp.Value > cnt)
                {
                    cnt = kp.Value;
                    res = kp.Key;
                }
            }
            if (res != null)
                return res.ToLower();
            return null;
        }

        /// <summary>
        /// Index i is the first non-attribute item; if every item is an attribute there is no name.
        /// For each normalized occurrence the first i tokens are skipped and the rest are joined
        /// into one text. The most frequent text is returned.
        /// </summary>
        public string GetNormalName()
        {
            StringBuilder res = new StringBuilder();
            Dictionary<string, int> dc = new Dictionary<string, int>();
            int i;
            for (i = 0; i < Items.Count; i++)
            {
                if (!Items[i].IsAttr)
                    break;
            }
            if (i >= Items.Count)
                return null;
            foreach (ReferentToken o in NormOccures)
            {
                res.Length = 0;
                int kk = i;
                bool nobrac = false;
                for (var ttt = o.BeginToken; ttt != null && ttt.EndChar <= o.EndChar; ttt = (ttt == null ? null : ttt.Next))
                {
                    if (kk > 0)
                    {
                        kk--;
                        continue;
                    }
                    // Inside a name a hyphen joins words without spaces. A leading hyphen is
                    // skipped together with the token after it, because the loop advances once
                    // more.
                    if (ttt.IsHiphen)
                    {
                        if (res.Length == 0)
                            ttt = ttt.Next;
                        else
                        {
                            res.Append('-');
                            nobrac = false;
                        }
                        continue;
                    }
                    // A bracket is dropped and suppresses the space before the next token.
                    if (BracketHelper.IsBracket(ttt, true))
                    {
                        nobrac = true;
                        continue;
                    }
                    if (!nobrac && res.Length > 0 && res[res.Length - 1] != '-')
                        res.Append(' ');
                    if (ttt is TextToken)
                        res.Append((ttt as TextToken).Term);
                    else if (ttt is NumberToken)
                        res.Append((ttt as NumberToken).Value);
                    nobrac = false;
                }
                if (res.Length > 0)
                {
                    string rs = res.ToString();
                    if (!dc.ContainsKey(rs))
                        dc.Add(rs, 1);
                    else
                        dc[rs]++;
                }
            }
            int cnt = 0;
            string str = null;
            foreach (var kp in dc)
            {
                if (kp.Value > cnt)
                {
                    cnt = kp.Value;
                    str = kp.Key;
                }
            }
            if (str != null)
                return str;
            // Fallback when no occurrence gave text: the name is built from each remaining item's
            // nominative value.
            res.Length = 0;
            for (int jj = i; jj < Items.Count; jj++)
            {
                if (res.Length > 0)
                    res.Append(' ');
                string v = Items[jj].Occures.GetNominativeValue(Gender);
                // The global nominative is used when this item's own value is missing, or when it
                // was seen once here but over 10 times overall and it is neither a first nor a
                // middle name. If that is missing too, the first item's first value is used.
                if (v == null || (Items[jj].Occures.OccursCount == 1 && Items[jj].Item.Occures.OccursCount > 10 && !Items[jj].IsCanBeFirstName && !Items[jj].IsCanBeMiddleName))
                    v = Items[jj].Item.Occures.GetNominativeValue(Gender);
                if (v == null)
                    v = Items[0].Item.Values[0];
                res.Append(v);
            }
            if (res.Length > 0)
                return res.ToString();
            return null;
        }
    }
}
