/*
 * Accumulates everything known about one character of a literary text while mentions are grouped:
 * its gender and age as bit sets, descriptive attributes, name variants and the tokens that
 * mention it. Mentions come in through AddNormal and AddVariant, and CanBeEqual tests a single
 * incoming variant against the character. CanNotBeEqual, IsFullEquivalentWith and
 * CanBeMergedByResult compare two characters before MergeWith folds one into the other and leaves
 * a Real link on the absorbed one. Name roles (first, middle, last) are worked out from the name
 * variants by _getNames and turned into nominative strings. These strings feed both the conflict
 * test and CreateReferent, the final step that builds the output CharacterReferent or drops the
 * character.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using Dratalix.Ner.Person;
using Dratalix.Morph;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Literature.Internal
{
    class CharacterEx : Referent, IComparable<CharacterEx>
    {

        /// <summary>
        /// Bit set of possible genders. AddNormal narrows it with AND, and the
        /// character-to-character comparisons require it to be identical on both sides.
        /// </summary>
        public MorphGender Gender;

        /// <summary>
        /// Bit set of possible ages. AddVariant joins new age bits with OR, and MergeWith
        /// intersects or joins them depending on overlap.
        /// </summary>
        public CharacterAge Age;

        /// <summary>
        /// Distinct attribute items, kept free of duplicates by CharItemVar.IsEquals. Any animal
        /// attribute makes the character an animal.
        /// </summary>
        public List<CharItemVar> Attrs = new List<CharItemVar>();

        /// <summary>
        /// Distinct name variants, never holding a variant built with no items. The first entry
        /// decides the ToStringEx separator and the name test in CreateReferent.
        /// </summary>
        public List<NameVariant> Names = new List<NameVariant>();

        public CharacterExType Typ;

        /// <summary>
        /// Norms and NotNorms hold mention tokens whose Referent is pointed at this object when
        /// another character is merged in. Norms also feed the NAME slots built by CreateReferent.
        /// </summary>
        public List<ReferentToken> Norms = new List<ReferentToken>();

        public List<ReferentToken> NotNorms = new List<ReferentToken>();

        /// <summary>
        /// Summed on merge. More than two such mentions stop CreateReferent from treating the
        /// character as unnamed.
        /// </summary>
        public int FirstPersonInDialogCount;

        /// <summary>
        /// Counted in TotalCount, which decides sort order and whether a single-mention character
        /// is dropped.
        /// </summary>
        public List<ReferentToken> Anafors = new List<ReferentToken>();

        /// <summary>
        /// Set by MergeWith on the absorbed character to the character it was merged into.
        /// </summary>
        public CharacterEx Real;

        public CharacterReferent Result;

        public CharacterEx() : base("CHAREX")
        {

        }

        /// <summary>
        /// Anaphoric mentions count here too, so a character with one name mention and one pronoun
        /// has a total of 2.
        /// </summary>
        public int TotalCount { get => Norms.Count + NotNorms.Count + Anafors.Count; }

        public bool IsAnimal
        {
            get
            {
                foreach (var a in Attrs)
                {
                    if (a.IsAnimal)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Prints the type, then a one-letter gender (F, N, or M for any other defined value,
        /// including combined bits), then the age, then bracketed attributes unless short, then the
        /// names joined by " / ". The short form stops after the first name.
        /// </summary>
        public override string ToStringEx(bool shortVariant, MorphLang lang = null, int lev = 0)
        {
            StringBuilder res = new StringBuilder();
            if (Typ != CharacterExType.Undefined)
                res.AppendFormat("{0} ", Typ);
            if (Gender != MorphGender.Undefined)
                res.AppendFormat("{0}: ", Gender == MorphGender.Feminie ? "F" : (Gender == MorphGender.Neuter ? "N" : "M"));
            if (Age != CharacterAge.Undefined)
                res.AppendFormat("{0}: ", Age);
            if (!shortVariant)
            {
                foreach (CharItemVar a in Attrs)
                {
                    res.AppendFormat("[{0}] ", a.ToString());
                }
            }
            foreach (NameVariant nv in Names)
            {
                // The separator goes before every name except the object that is Names[0],
                // compared by reference.
                if (!object.ReferenceEquals(nv, Names[0]))
                    res.Append(" / ");
                res.Append(nv.ToString());
                if (shortVariant)
                    break;
            }
            return res.ToString();
        }

        public void AddNormal(ReferentToken t, MorphGender gen)
        {
            // Bitwise AND keeps only the genders allowed by both the current value and this
            // mention.
            Gender = (MorphGender)(Gender & gen);
            Norms.Add(t);
            // Only tokens whose referent is a CharacterVariant add attributes or names, but the
            // token itself is always recorded.
            CharacterVariant v = t.GetReferent() as CharacterVariant;
            if (v != null)
                AddVariant(v);
        }

        public void AddVariant(CharacterVariant var)
        {
            // A variant with no items adds nothing; every later step reads Items[0].
            if (var.Items.Count == 0)
                return;
            if (var.Items[0].IsAttr)
            {
                // Age is taken from a leading attribute only when something follows it, and OR
                // adds it to the existing age bits.
                if (var.Items[0].Age != CharacterAge.Undefined && var.Items.Count > 1)
                    Age |= var.Items[0].Age;
                bool ch = false;
                foreach (CharItemVar v in Attrs)
                {
                    if (CharItemVar.IsEquals(v, var.Items[0]))
                        ch = true;
                }
                if (!ch)
                {
                    // A lone empty attribute is kept only if it points at another character.
                    if (var.Items.Count != 1 || !var.Items[0].IsEmptyAttr || var.Items[0].RefCharacter != null)
                        Attrs.Add(var.Items[0]);
                }
            }
            // The name variant is added only if no existing one equals it and the built
            // NameVariant has items. Variants made only of attributes can therefore leave Names
            // unchanged.
            foreach (NameVariant nv in Names)
            {
                if (nv.IsEqualWithCV(var))
                    return;
            }
            NameVariant nvv = new NameVariant(var);
            if (nvv.Items.Count > 0)
                Names.Add(nvv);
        }

        public bool CanBeEqual(CharacterVariant var, MorphGender gen)
        {
            // Precondition: var has at least one item, because Items[0] is read without a count
            // check. A first-person character never takes other mentions.
            if (Typ == CharacterExType.FirstPerson)
                return false;
            if (gen != MorphGender.Undefined)
            {
                // The requested gender must share at least one bit with the current gender set.
                if ((gen & Gender) == 0)
                    return false;
            }
            if (Age != CharacterAge.Undefined)
            {
                if (var.Items[0].IsAttr && var.Items[0].Age != CharacterAge.Undefined)
                {
                    if ((Age & var.Items[0].Age) == 0)
                        return false;
                }
            }
            // An animal attribute must equal every attribute already held. With no attributes
            // held, the test passes.
            if (var.Items[0].IsAttr && var.Items[0].IsAnimal)
            {
                foreach (CharItemVar a in Attrs)
                {
                    if (!CharItemVar.IsEquals(a, var.Items[0]))
                        return false;
                }
            }
            // A variant that is just one attribute decides here. An empty attribute matches
            // anything, an emotional one matches nothing, and any other matches only an equal
            // stored attribute.
            if (var.Items.Count == 1 && var.Items[0].IsAttr)
            {
                if (var.Items[0].IsEmptyAttr)
                    return true;
                if (var.Items[0].IsEmoAttr)
                    return false;
                foreach (CharItemVar a in Attrs)
                {
                    if (CharItemVar.IsEquals(a, var.Items[0]))
                        return true;
                }
                return false;
            }
            // Exact name equality is tried first, then a looser CanBeEqualWith test against every
            // non-empty stored name.
            foreach (NameVariant nv in Names)
            {
                if (nv.IsEqualWithCV(var))
                    return true;
            }
            NameVariant nvv = new NameVariant(var);
            foreach (NameVariant nv in Names)
            {
                if (nv.Items.Count == 0)
                    continue;
                if (nv.CanBeEqualWith(nvv))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the two characters are surely different and false when they may be the
        /// same. Genders must be identical bit sets, ages must overlap when both are known, and a
        /// first-person second character is always different.
        /// </summary>
        public bool CanNotBeEqual(CharacterEx sec)
        {
            if (sec.Gender != this.Gender)
                return true;
            if (sec.Age != CharacterAge.Undefined && this.Age != CharacterAge.Undefined && (sec.Age & this.Age) == 0)
                return true;
            if (sec.Typ == CharacterExType.FirstPerson)
                return true;
            if (this.Typ == CharacterExType.FirstPerson)
                return false;
            int ca;
            // Both dictionaries are built with this character's gender. Role masks are 1 for a
            // first name, 2 for a middle name and 4 for a last name.
            var dic = _getNamesDict(this.Gender, out ca);
            int cb;
            var dic2 = sec._getNamesDict(this.Gender, out cb);
            if (dic.Count > 0 && dic2.Count > 0)
            {
                // Names are compared only if the two characters share at least one role.
                if ((ca & cb) != 0)
                {
                    int ya = 0;
                    int nya = 0;
                    foreach (var kp in dic)
                    {
                        if (dic2.ContainsKey(kp.Key))
                            ya |= kp.Value;
                        else
                            nya |= kp.Value;
                    }
                    foreach (var kp in dic2)
                    {
                        if (dic.ContainsKey(kp.Key))
                            ya |= kp.Value;
                        else
                            nya |= kp.Value;
                    }
                    // ok keeps the roles seen on one side only and never matched, limited to roles
                    // both characters have. Example: this has first name X (1) and last name Y
                    // (4), so ca=5, and sec has only first name X, so cb=1; then ya=1, nya=4,
                    // ok=4&~1=4, and 4&(5&1)=0, so not different. If sec had first name Z instead,
                    // nya=5 and ya=0, so ok=5&1=1 and they are different.
                    int ok = nya & ~ya;
                    ok &= ca & cb;
                    if (ok != 0) // не полное перекрытие одно в одну
                        return true; // разные
                }
            }
            if (this.IsAnimal != sec.IsAnimal)
                return true; //животное и обычный
            // Two animals differ when any pair of their animal attributes has Item values that
            // compare unequal with !=.
            if (this.IsAnimal)
            {
                foreach (var a1 in Attrs)
                {
                    if (!a1.IsAnimal)
                        continue;
                    foreach (var a2 in sec.Attrs)
                    {
                        if (!a2.IsAnimal)
                            continue;
                        if (a2.Item != a1.Item)
                            return true; // разные типы животных
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires identical gender, compatible age and equal name counts. Each non-empty name of
        /// this must have an IsEqualWithNV match in cha, checked in that direction only. Without
        /// names, the attribute lists must have the same size and each attribute of this must have
        /// an equal in cha.
        /// </summary>
        public bool IsFullEquivalentWith(CharacterEx cha)
        {
            if (cha.Gender != this.Gender)
                return false;
            if (cha.Age != CharacterAge.Undefined && this.Age != CharacterAge.Undefined && (cha.Age & this.Age) == 0)
                return false;
            if (this.Names.Count != cha.Names.Count)
                return false;
            if (this.Names.Count > 0)
            {
                foreach (NameVariant n1 in this.Names)
                {
                    if (n1.Items.Count > 0)
                    {
                        bool ok = false;
                        foreach (NameVariant n2 in cha.Names)
                        {
                            if (n2.IsEqualWithNV(n1))
                            {
                                ok = true;
                                break;
                            }
                        }
                        if (!ok)
                            return false;
                    }
                }
                return true;
            }
            if (Attrs.Count != cha.Attrs.Count)
                return false;
            foreach (var a1 in this.Attrs)
            {
                bool ok = false;
                foreach (var a2 in cha.Attrs)
                {
                    if (CharItemVar.IsEquals(a1, a2))
                    {
                        ok = true;
                        break;
                    }
                }
                if (!ok)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Looser test: same gender and compatible age, then any one of the following. Either exact
        /// name equality, or a single name that can match one of the other's names or their list as
        /// a whole (tried from both sides), or, when either side has no names, a shared animal
        /// attribute.
        /// </summary>
        public bool CanBeMergedByResult(CharacterEx cha)
        {
            if (cha.Gender != this.Gender)
                return false;
            if (cha.Age != CharacterAge.Undefined && this.Age != CharacterAge.Undefined && (cha.Age & this.Age) == 0)
                return false;
            foreach (NameVariant n1 in this.Names)
            {
                if (n1.Items.Count > 0)
                {
                    foreach (NameVariant n2 in cha.Names)
                    {
                        if (n2.Items.Count > 0 && n2.IsEqualWithNV(n1))
                            return true;
                    }
                }
            }
            if (this.Names.Count == 1)
            {
                foreach (NameVariant n in cha.Names)
                {
                    if (n.CanBeEqualWith(this.Names[0]))
                    {
                        return true;
                    }
                }
                if (cha.Names.Count > 1)
                {
                    if (this.Names[0].CanBeEqualWithList(cha.Names))
                        return true;
                }
            }
            if (cha.Names.Count == 1)
            {
                foreach (NameVariant n in this.Names)
                {
                    if (n.CanBeEqualWith(cha.Names[0]))
                    {
                        return true;
                    }
                }
                if (this.Names.Count > 1)
                {
                    if (cha.Names[0].CanBeEqualWithList(this.Names))
                        return true;
                }
            }
            if (cha.Names.Count == 0 || this.Names.Count == 0)
            {
                foreach (var a1 in this.Attrs)
                {
                    foreach (var a2 in cha.Attrs)
                    {
                        if (CharItemVar.IsEquals(a2, a1) && a2.IsAnimal)
                            return true;
                    }
                }
            }
            return false;
        }

        public void MergeWith(CharacterEx cha)
        {
            // Folds cha into this; merging a character with itself does nothing.
            if (object.ReferenceEquals(cha, this))
                return;
            // cha remains usable but redirects to this through Real.
            cha.Real = this;
            this.FirstPersonInDialogCount += cha.FirstPersonInDialogCount;
            foreach (var nv in cha.Names)
            {
                bool ch = false;
                foreach (NameVariant n in this.Names)
                {
                    if (n.IsEqualWithNV(nv))
                    {
                        ch = true;
                        break;
                    }
                }
                if (!ch)
                    this.Names.Add(nv);
            }
            foreach (var c in cha.Attrs)
            {
                bool ch = false;
                foreach (var ec in this.Attrs)
                {
                    if (CharItemVar.IsEquals(ec, c))
                        ch = true;
                }
                if (!ch)
                    Attrs.Add(c);
            }
            // Mention tokens are retargeted so their Referent becomes this.
            foreach (var n in cha.Norms)
            {
                n.Referent = this;
                this.Norms.Add(n);
            }
            foreach (var n in cha.NotNorms)
            {
                n.Referent = this;
                this.NotNorms.Add(n);
            }
            // Overlapping ages are intersected and disjoint ones joined: A|B with B gives B, while
            // A with B gives A|B.
            if (cha.Age != CharacterAge.Undefined)
            {
                if (Age != CharacterAge.Undefined && (Age & cha.Age) != 0)
                    Age &= cha.Age;
                else
                    Age |= cha.Age;
            }
        }

        /// <summary>
        /// Maps each nominative name string to the OR of the role bits it holds (ty 1→1, 2→2, 3→4),
        /// and returns in ma the OR of all roles found. A string used as both a first and a last
        /// name maps to 5.
        /// </summary>
        Dictionary<string, int> _getNamesDict(MorphGender gen, out int ma)
        {
            ma = 0;
            Dictionary<string, int> res = new Dictionary<string, int>();
            for (int ty = 1; ty <= 3; ty++)
            {
                List<string> ss = _getNamesStrs(ty, gen);
                int to = (ty == 3 ? 4 : ty);
                if (ss != null)
                {
                    foreach (string s in ss)
                    {
                        if (res.ContainsKey(s))
                            res[s] = res[s] | to;
                        else
                            res.Add(s, to);
                        ma |= to;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Turns the name items of role ty into distinct nominative strings for gen. It prefers the
        /// nominative of the item's full variant or, failing that, the first value of that full
        /// variant.
        /// </summary>
        List<string> _getNamesStrs(int ty, MorphGender gen)
        {
            List<string> res = new List<string>();
            var l = this._getNames(ty);
            if (l != null)
            {
                foreach (var cv in l)
                {
                    string s = cv.Occures.GetNominativeValue(gen);
                    if (cv.Item.FullVariant != null)
                    {
                        string fu = cv.Item.FullVariant.Occures.GetNominativeValue(gen);
                        if (fu == null)
                            fu = cv.Item.FullVariant.Values[0];
                        if (fu != null)
                            s = fu;
                    }
                    if (s != null && !res.Contains(s))
                        res.Add(s);
                }
            }
            return res;
        }

        /// <summary>
        /// Picks name items for a role: ty 1 means first name, 2 means middle name, and any other
        /// value means last name.
        /// </summary>
        List<CharItemVar> _getNames(int ty)
        {
            List<CharItemVar> res = new List<CharItemVar>();
            foreach (var n in Names)
            {
                if (n.Items.Count == 0)
                    continue;
                // First name: the first item if it can be one, else the second. Failing that, the
                // first item is taken when the second is a middle name and the first cannot be a
                // last name, or when a two-item name ends in a last name.
                if (ty == 1)
                {
                    if (n.Items[0].IsCanBeFirstName)
                        res.Add(n.Items[0]);
                    else if (n.Items.Count > 1)
                    {
                        if (n.Items[1].IsCanBeFirstName)
                            res.Add(n.Items[1]);
                        else if (n.Items[1].IsCanBeMiddleName && !n.Items[0].IsCanBeLastName)
                            res.Add(n.Items[0]);
                        else if (n.Items.Count == 2 && n.Items[1].IsCanBeLastName)
                            res.Add(n.Items[0]);
                    }
                }
                else if (ty == 2)
                {
                    // Middle name: the second of two or three items, or the third of three when
                    // the name looks like last-first-middle.
                    if ((n.Items.Count == 2 || n.Items.Count == 3) && n.Items[1].IsCanBeMiddleName)
                        res.Add(n.Items[1]);
                    else if (n.Items.Count == 3 && n.Items[2].IsCanBeMiddleName && (n.Items[0].IsCanBeLastName || n.Items[1].IsCanBeFirstName))
                        res.Add(n.Items[2]);
                }
                else
                {
                    // Last name: a leading item that can only be a last name, else a final item
                    // that can be a last name, else the second item of a first-name plus
                    // non-middle pair.
                    CharItemVar last = n.Items[n.Items.Count - 1];
                    if (n.Items[0].IsCanBeLastName && !n.Items[0].IsCanBeFirstName)
                        res.Add(n.Items[0]);
                    else if (last.IsCanBeLastName && n.Items.Count > 1)
                        res.Add(last);
                    else if (n.Items.Count == 2 && n.Items[0].IsCanBeFirstName && !n.Items[1].IsCanBeMiddleName)
                        res.Add(last);
                }
            }
            // Last-name fallback: the final item of a variant that can be neither a first nor a
            // middle name and never appears before the end of any variant. The inner loop ends
            // with i equal to the item count when the item is absent, which passes.
            if (ty != 1 && ty != 2 && res.Count == 0)
            {
                foreach (var n in Names)
                {
                    if (n.Items.Count == 0)
                        continue;
                    var nn = n.Items[n.Items.Count - 1];
                    if (!nn.IsCanBeFirstName && !nn.IsCanBeMiddleName)
                    {
                        bool ok = true;
                        foreach (var nn1 in Names)
                        {
                            int i = 0;
                            for (; i < nn1.Items.Count; i++)
                            {
                                if (CharItemVar.IsEquals(nn1.Items[i], nn))
                                    break;
                            }
                            if (i < nn1.Items.Count - 1)
                            {
                                ok = false;
                                break;
                            }
                        }
                        if (ok)
                            res.Add(nn);
                    }
                }
            }
            // Removes later duplicates by IsEquals; j steps back after each removal so the shifted
            // element is still checked.
            for (int i = 0; i < res.Count - 1; i++)
            {
                for (int j = i + 1; j < res.Count; j++)
                {
                    if (CharItemVar.IsEquals(res[i], res[j]))
                    {
                        res.RemoveAt(j);
                        j--;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Order on TotalCount is reversed, so sorting puts the most mentioned characters first.
        /// </summary>
        public int CompareTo(CharacterEx other)
        {
            if (TotalCount > other.TotalCount)
                return -1;
            if (TotalCount < other.TotalCount)
                return 1;
            return 0;
        }

        /// <summary>
        /// Builds the output referent, or returns null when the character looks unnamed and has
        /// only one mention in total.
        /// </summary>
        public CharacterReferent CreateReferent()
        {
            CharacterReferent res = new CharacterReferent();
            // Only an exactly masculine or exactly feminine gender set is copied; combined or
            // neuter values leave the gender unset.
            if (this.Gender == MorphGender.Feminie)
                res.Gender = CharacterGender.Feminie;
            else if (this.Gender == MorphGender.Masculine)
                res.Gender = CharacterGender.Masculine;
            res.Typ = CharacterType.Man;
            foreach (NameVariant nv in Names)
            {
                if (nv.Items.Count == 0)
                    continue;
                // NAME slots come from the mention-based names when there are Norms and they yield
                // any. Otherwise they come from the normal name in this gender, weighted by the
                // occurrence count of its first item.
                if (Norms.Count > 0)
                {
                    var d = nv.GetNames(Norms);
                    if (d != null && d.Count > 0)
                    {
                        foreach (var kp in d)
                        {
                            res.AddSlot("NAME", kp.Key, false, kp.Value);
                        }
                        continue;
                    }
                }
                string nam = nv.GetNormalName(Gender);
                if (nam != null)
                    res.AddSlot("NAME", nam, false, nv.Items[0].Occures.OccursCount);
            }
            var fam = this._getNamesStrs(1, Gender);
            // Any ty other than 1 or 2 reaches the last-name branch of _getNames, so mid holds
            // last-name strings and lam holds middle-name strings.
            var mid = this._getNamesStrs(0, Gender);
            var lam = this._getNamesStrs(2, Gender);
            if (fam != null)
            {
                foreach (string f in fam)
                {
                    res.AddSlot("FIRSTNAME", f, false, 0);
                }
            }
            // MIDDLENAME is written only when there is exactly one middle candidate and it is not
            // also a last name.
            if (lam != null && lam.Count == 1)
            {
                foreach (string l in lam)
                {
                    if (mid == null || !mid.Contains(l))
                        res.AddSlot("MIDDLENAME", l, false, 0);
                }
            }
            if (mid != null && mid.Count > 0)
            {
                foreach (string m in mid)
                {
                    // A last-name string is skipped when it also appears as a middle or first
                    // name.
                    if (lam == null || !lam.Contains(m))
                    {
                        if (fam == null || !fam.Contains(m))
                            res.AddSlot("LASTNAME", m, false, 0);
                    }
                }
            }
            // Each attribute adds its lowercased first value as EMO, MISC or ATTR, and an animal
            // attribute switches the type to Animal.
            foreach (CharItemVar a in Attrs)
            {
                if (a.IsAnimal)
                    res.Typ = CharacterType.Animal;
                string v = a.Item.Values[0];
                if (v != null)
                {
                    v = v.ToLower();
                    if (a.IsEmoAttr)
                        res.AddSlot("EMO", v, false, 0);
                    else if (a.IsEmptyAttr)
                        res.AddSlot("MISC", v, false, 0);
                    else
                        res.AddSlot("ATTR", v, false, 0);
                    // An attribute tied to another character or to a person property also gets a
                    // LinkReferent slot, with the attribute kept in Tag. Animal links get a fixed
                    // label.
                    if (a.RefCharacter != null || a.PersProp != null)
                    {
                        LinkReferent link = new LinkReferent();
                        if (a.PersProp != null)
                        {
                            link.Name = a.PersProp.ToStringEx(true, null, 0);
                            link.ShortName = a.Item.Values[0].ToLower();
                        }
                        else if (a.IsAnimal)
                            link.Name = "собственность";
                        else
                            link.Name = a.Item.Values[0].ToLower();
                        link.Tag = a;
                        res.AddSlot("ATTR", link, false, 0);
                    }
                }
            }
            // For non-animals without attributes, nomen means the character is treated as having
            // no personal name. It is cleared when the first name item can be a first name, or
            // when the second can be a middle or last name.
            if (res.Typ != CharacterType.Animal && this.Attrs.Count == 0)
            {
                bool nomen = true;
                if (this.Names.Count > 0 && this.Names[0].Items.Count > 0)
                {
                    if (this.Names[0].Items[0].IsCanBeFirstName)
                        nomen = false;
                    else if (this.Names[0].Items.Count > 1)
                    {
                        if (this.Names[0].Items[1].IsCanBeMiddleName || this.Names[0].Items[1].IsCanBeLastName)
                            nomen = false;
                    }
                }
                // More than two first-person dialog mentions clear nomen outright. Otherwise,
                // mentions with brackets right before and after them can set it again. Example: 3
                // mentions with 2 bracketed gives 2*2=4>3, so nomen is true. With no Norms or
                // NotNorms, bk and all are both 0, which also sets it.
                if (FirstPersonInDialogCount > 2)
                    nomen = false;
                else
                {
                    int bk = 0;
                    int all = this.Norms.Count + this.NotNorms.Count;
                    foreach (var n in this.Norms)
                    {
                        if (BracketHelper.IsBracket(n.BeginToken.Previous, true) && BracketHelper.IsBracket(n.EndToken.Next, true))
                            bk++;
                    }
                    foreach (var n in this.NotNorms)
                    {
                        if (BracketHelper.IsBracket(n.BeginToken.Previous, true) && BracketHelper.IsBracket(n.EndToken.Next, true))
                            bk++;
                    }
                    if (bk == all || (bk * 2) > all)
                        nomen = true;
                }
                if (nomen)
                    res.Typ = CharacterType.Undefined;
            }
            // An undefined character with a single mention in total yields no referent.
            if (res.Typ == CharacterType.Undefined && this.TotalCount == 1)
                return null;
            return res;
        }
    }
}
