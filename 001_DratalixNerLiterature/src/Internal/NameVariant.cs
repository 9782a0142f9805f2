/*
 * Represents a character's name as the ordered non-attribute items of a CharacterVariant and
 * compares names in three ways. The first is exact, position-by-position equality. The second is
 * ordered containment of the shorter name in the longer one. The third is coverage of every item
 * by a list of names. All comparisons rely on CharItemVar.IsEquals. The class also builds
 * spellings from the items' occurrences: counted spellings over nominative mentions, and a
 * normalised name for a given gender.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dratalix.Morph;

namespace Dratalix.Ner.Literature.Internal
{
    /// <summary>
    /// Имя персонажа: последовательность именных элементов варианта (без атрибутов)
    /// </summary>
    class NameVariant
    {
        /// <summary>
        /// The order follows cv.Items, and every comparison below depends on it.
        /// </summary>
        public List<CharItemVar> Items = new List<CharItemVar>();

        public NameVariant(CharacterVariant cv)
        {
            // A null variant gives an empty name. CanBeEqualWith and CanBeEqualWithList then
            // return false, and GetNormalName returns null.
            if (cv == null)
                return;
            foreach (CharItemVar v in cv.Items)
                if (!v.IsAttr)
                    this.Items.Add(v);
        }

        /// <summary>
        /// Lists match only if they have the same count and IsEquals holds at each index, so two
        /// empty lists are equal.
        /// </summary>
        static bool _equalLists(List<CharItemVar> l1, List<CharItemVar> l2)
        {
            if (l1.Count != l2.Count)
                return false;
            for (int i = 0; i < l1.Count; i++)
                if (!CharItemVar.IsEquals(l1[i], l2[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Совпадает с именными элементами варианта
        /// </summary>
        public bool IsEqualWithCV(CharacterVariant cv)
        {
            return _equalLists(this.Items, new NameVariant(cv).Items);
        }

        /// <summary>
        /// Совпадает с другим именем
        /// </summary>
        public bool IsEqualWithNV(NameVariant nv)
        {
            return nv != null && _equalLists(this.Items, nv.Items);
        }

        /// <summary>
        /// Linear search that starts at from and returns -1 when nothing matches, including when
        /// from is at or past the end.
        /// </summary>
        static int _indexOf(List<CharItemVar> li, CharItemVar v, int from)
        {
            for (int i = from; i < li.Count; i++)
                if (CharItemVar.IsEquals(li[i], v))
                    return i;
            return -1;
        }

        /// <summary>
        /// Может быть тем же именем: элементы более короткого в том же порядке входят в более длинное
        /// ("Анна" и "Анна Петрова")
        /// </summary>
        public bool CanBeEqualWith(NameVariant nv)
        {
            if (nv == null || nv.Items.Count == 0 || this.Items.Count == 0)
                return false;
            // When the counts are equal, this name is taken as the shorter one.
            List<CharItemVar> sh = this.Items.Count <= nv.Items.Count ? this.Items : nv.Items;
            List<CharItemVar> lo = sh == this.Items ? nv.Items : this.Items;
            // Greedy ordered matching: each item of the shorter name is searched for only after
            // the previous match, so gaps are allowed but order is not. "Анна" against "Анна
            // Петрова" matches at 0 and gives true. "Петрова Анна" against "Анна Петрова" matches
            // Петрова at 1, then finds no Анна from 2, and gives false.
            int pos = 0;
            foreach (CharItemVar v in sh)
            {
                int i = _indexOf(lo, v, pos);
                if (i < 0)
                    return false;
                pos = i + 1;
            }
            return true;
        }

        /// <summary>
        /// Все элементы имени встречаются в именах списка
        /// </summary>
        public bool CanBeEqualWithList(List<NameVariant> list)
        {
            if (this.Items.Count == 0 || list == null)
                return false;
            // Each item only has to appear in some name of the list, in any order. The items may
            // therefore be spread over several names.
            foreach (CharItemVar v in this.Items)
                if (!list.Exists(nv => _indexOf(nv.Items, v, 0) >= 0))
                    return false;
            return true;
        }

        /// <summary>
        /// Написания имени в нормальных (именительных) упоминаниях и их количества (null, если нет)
        /// </summary>
        public Dictionary<string, int> GetNames(List<ReferentToken> norms)
        {
            Dictionary<string, int> res = null;
            // A spelling is built for a mention only if every item has an occurrence inside that
            // mention's character range. Otherwise the mention is skipped.
            foreach (ReferentToken rt in norms)
            {
                StringBuilder tmp = new StringBuilder();
                foreach (CharItemVar v in this.Items)
                {
                    CharItemToken occ = v.Occures.FindOccure(rt.BeginChar, rt.EndChar);
                    if (occ == null)
                    {
                        tmp = null;
                        break;
                    }
                    if (tmp.Length > 0)
                        tmp.Append(' ');
                    // The term value is preferred. Without one, the occurrence's first value
                    // followed by a period is used (?? binds looser than +).
                    tmp.Append(occ.GetTermValue() ?? occ.Values[0] + ".");
                }
                if (tmp == null)
                    continue;
                string s = tmp.ToString();
                if (res == null)
                    res = new Dictionary<string, int>();
                // TryGetValue leaves cou at 0 for a new spelling, so its first sighting stores 1.
                // If no mention qualifies, the result stays null rather than an empty dictionary.
                int cou;
                res.TryGetValue(s, out cou);
                res[s] = cou + 1;
            }
            return res;
        }

        /// <summary>
        /// Нормальное написание имени для рода gen
        /// </summary>
        public string GetNormalName(MorphGender gen)
        {
            if (this.Items.Count == 0)
                return null;
            StringBuilder res = new StringBuilder();
            foreach (CharItemVar v in this.Items)
            {
                if (res.Length > 0)
                    res.Append(' ');
                // If there is no nominative form for gen, the item's first value is used.
                res.Append(v.Occures.GetNominativeValue(gen) ?? v.Item.Values[0]);
            }
            return res.ToString();
        }

        public override string ToString()
        {
            StringBuilder res = new StringBuilder();
            foreach (CharItemVar v in this.Items)
            {
                if (res.Length > 0)
                    res.Append(' ');
                // Uses the items' raw first values, not occurrence forms, so the result can differ
                // from GetNormalName.
                res.Append(v.Item.Values[0]);
            }
            return res.ToString();
        }
    }
}
