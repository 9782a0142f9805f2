/*
 * Collects the occurrences of a character name and, for each distinct term value, counts its
 * morphological readings by gender and by case group so that ambiguous forms can be resolved
 * later. AddOccur feeds both the occurrence list and the term statistics. The Can* queries answer
 * 1, 0 or -1 for yes, no and unknown, with CanBeGender and CanBeGenetive reading only the
 * statistics and CanBeNominative also comparing the spellings of the stored terms.
 * GetNominativeValue picks the form to output, and FindOccure walks the occurrence list in stored
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using Dratalix.Morph;
using Dratalix.Ner.Core;

namespace Dratalix.Ner.Literature.Internal
{
    // Универсальный объект для сравнения всяких вхождений.
    // Хранит отсортированные по смещению CharItemToken, а также 
    // целиком склоняемые (не инициалы и не прилагательные) 
    // словоформы или нормальные значения с количествами для какждого падежа и рода.
    class OccuresContainer
    {
        // Вхождения
        public IEnumerable<CharItemToken> Occurs { get => m_Occurs; }

        public int OccursCount { get => m_Occurs.Count; }

        // Добавить вхождение
        public void AddOccur(CharItemToken o)
        {
            // Every occurrence is stored, even when it has no term value.
            m_Occurs.Add(o);
            string term = o.GetTermValue();
            if (term == null) 
                return;
            TermStat ts;
            if (!m_Terms.TryGetValue(term, out ts))
                m_Terms.Add(term, ts = new TermStat());
            ts.Total++;
            foreach (var it in o.Morph.Items)
            {
                // Readings without a case or gender, and plural readings, are ignored. Attribute
                // readings must also be dictionary forms.
                if (it.Case.IsUndefined || it.Gender == MorphGender.Undefined || it.Number == MorphNumber.Plural)
                    continue;
                MorphWordForm wf = it as MorphWordForm;
                if (wf != null && o.Typ == CharItemType.Attr && !wf.IsInDictionary)
                    continue;
                // A reading with both masculine and feminine bits raises both counters, so the
                // gender counts can exceed Total.
                if (it.Case.IsNominative || it.Case.IsVocative)
                {
                    if ((it.Gender & MorphGender.Masculine) != 0)
                        ts.MaleNomCount++;
                    if ((it.Gender & MorphGender.Feminie) != 0)
                        ts.FemaleNomCount++;
                }
                else
                {
                    if ((it.Gender & MorphGender.Masculine) != 0)
                        ts.MaleNotNomCount++;
                    if ((it.Gender & MorphGender.Feminie) != 0)
                        ts.FemaleNotNomCount++;
                    bool ok = false;
                    // For a non-attribute in an oblique case, a differing normal form gets its own
                    // term entry counted as nominative, which lets GetNominativeValue pick it.
                    // This applies to dictionary proper names, patronymics and surnames, and to
                    // any surname-class form.
                    if (o.Typ != CharItemType.Attr && wf != null && wf.NormalCase != term)
                    {
                        if (wf.IsInDictionary && (wf.Class.IsProperName || wf.Class.IsProperSecname || wf.Class.IsProperSurname))
                            ok = true;
                        else if (wf.Class.IsProperSurname)
                            ok = true;
                        if (ok)
                        {
                            TermStat nts;
                            if (!m_Terms.TryGetValue(wf.NormalCase, out nts))
                                m_Terms.Add(wf.NormalCase, nts = new TermStat());
                            nts.Total++;
                            if ((it.Gender & MorphGender.Masculine) != 0)
                                nts.MaleNomCount++;
                            if ((it.Gender & MorphGender.Feminie) != 0)
                                nts.FemaleNomCount++;
                        }
                    }
                }
                // Genitive counts only readings that are genitive without also being nominative.
                if (it.Case.IsGenitive && !it.Case.IsNominative)
                {
                    if ((it.Gender & MorphGender.Masculine) != 0)
                        ts.MaleGenCount++;
                    if ((it.Gender & MorphGender.Feminie) != 0)
                        ts.FemaleGenCount++;
                }
                else
                {
                    if ((it.Gender & MorphGender.Masculine) != 0)
                        ts.MaleNotGenCount++;
                    if ((it.Gender & MorphGender.Feminie) != 0)
                        ts.FemaleNotGenCount++;
                }
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0}: ", m_Occurs.Count);
            if (m_Occurs.Count > 0)
                sb.Append(m_Occurs[0].ToString());
            return sb.ToString();
        }

        // Статистика по значению. 0 - отрицательный признак, 1 - положительный
        // val - значение
        // gen - пол, на который оно проходит
        public int CanBeGender(string val, MorphGender gen)
        {
            // An unknown term, or a gender other than exactly masculine or feminine, gives -1.
            // Evidence for the requested gender wins over evidence for the other one.
            if (gen == MorphGender.Undefined)
                return -1;
            TermStat ts;
            if (!m_Terms.TryGetValue(val, out ts))
                return -1;
            if (gen == MorphGender.Masculine)
            {
                if (ts.MaleNomCount + ts.MaleNotNomCount > 0)
                    return 1;
                if (ts.FemaleNomCount + ts.FemaleNotNomCount > 0)
                    return 0;
            }
            else if (gen == MorphGender.Feminie)
            {
                if (ts.FemaleNomCount + ts.FemaleNotNomCount > 0)
                    return 1;
                if (ts.MaleNomCount + ts.MaleNotNomCount > 0)
                    return 0;
            }
            return -1;
        }

        // Проверка на то, что значение имеет именительный падеж: 0 или 1
        public int CanBeNominative(string val, MorphGender gen)
        {
            TermStat ts;
            if (!m_Terms.TryGetValue(val, out ts))
                return -1;
            if (gen != MorphGender.Undefined)
            {
                if (gen == MorphGender.Masculine)
                {
                    if (ts.MaleNomCount > 0)
                        return 1;
                    if (ts.MaleNotNomCount > 0)
                        return 0;
                }
                if (gen == MorphGender.Feminie)
                {
                    if (ts.FemaleNomCount > 0)
                        return 1;
                    if (ts.FemaleNotNomCount > 0)
                        return 0;
                }
                // With a gender given but no gendered readings at all, the answer is unknown.
                if (ts.MaleNomCount == 0 && ts.MaleNotNomCount == 0 && ts.FemaleNomCount == 0 && ts.FemaleNotNomCount == 0)
                    return -1;
            }
            // Otherwise a spelling heuristic runs over the sorted terms: any stored term shorter
            // than val gives 0, as does a same-length term seen more often. Example: with ABC
            // (Total 2) and ABCD (Total 3) stored, asking for ABCD gives 0 because ABC is shorter.
            foreach (var it in m_Terms)
            {
                if (it.Key.Length < val.Length)
                    return 0;
                if (it.Key.Length == val.Length && val != it.Key)
                {
                    // одинаковой длины, но разное по букве - надо смотреть частоту
                    if (it.Value.Total > ts.Total)
                        return 0;
                }
            }
            return 1;
        }

        // Проверка на то, что значение имеет родительный падеж: 0 или 1
        public int CanBeGenetive(string val, MorphGender gen)
        {
            TermStat ts;
            if (!m_Terms.TryGetValue(val, out ts))
                return -1;
            if (gen != MorphGender.Undefined)
            {
                if (gen == MorphGender.Masculine)
                {
                    if (ts.MaleGenCount > 0)
                        return 1;
                    if (ts.MaleNotGenCount > 0)
                        return 0;
                }
                if (gen == MorphGender.Feminie)
                {
                    if (ts.FemaleGenCount > 0)
                        return 1;
                    if (ts.FemaleNotGenCount > 0)
                        return 0;
                }
            }
            // Without gender evidence, the last character decides: one of three fixed uppercase
            // letters gives 1, anything else gives 0.
            char ch0 = val[val.Length - 1];
            if (ch0 == 'И' || ch0 == 'Ы' || ch0 == 'А')
                return 1;
            return 0;
        }

        // Для объекта сгенерировать нормативное значение в именительном падеже
        // gen - в каком роде.
        public string GetNominativeValue(MorphGender gen)
        {
            string best = null;
            int bestCount = 0;
            // Returns the first term in key order that has a nominative reading of the requested
            // gender. Otherwise it keeps the first term never seen in a non-nominative case and
            // replaces it only with a shorter and more frequent one. Example: ABCD (Total 1), then
            // ABC (Total 3), gives ABC. Returns null if no term qualifies.
            foreach (var kp in m_Terms)
            {
                if (gen == MorphGender.Masculine && kp.Value.MaleNomCount > 0)
                    return kp.Key;
                if (gen == MorphGender.Feminie && kp.Value.FemaleNomCount > 0)
                    return kp.Key;
                if (kp.Value.MaleNotNomCount > 0 || kp.Value.FemaleNotNomCount > 0)
                    continue;
                if (best == null)
                {
                    best = kp.Key;
                    bestCount = kp.Value.Total;
                }
                else if (best.Length > kp.Key.Length)
                {
                    if (bestCount < kp.Value.Total)
                    {
                        best = kp.Key;
                        bestCount = kp.Value.Total;
                    }
                }
            }
            return best;
        }

        // Получить все разные значения в упорядоченном по алфавиту виде
        public List<string> GetTermVariants()
        {
            List<string> res = new List<string>();
            // Collects distinct non-null term values, then sorts them.
            foreach (var o in m_Occurs)
            {
                string v = o.GetTermValue();
                if (v == null)
                    continue;
                if (!res.Contains(v))
                    res.Add(v);
            }
            res.Sort();
            return res;
        }

        // Ищем вхождение, целиком лежащее внутри указанного диапазона
        public CharItemToken FindOccure(int begin, int end)
        {
            // The scan stops at the first occurrence starting after end, so occurrences must be
            // added in ascending offset order for it to reach later matches.
            foreach (var o in m_Occurs)
            {
                if (begin <= o.BeginChar && o.EndChar <= end)
                    return o;
                if (o.BeginChar > end)
                    break;
            }
            return null;
        }

        public bool IsAllInDialogs
        {
            get
            {
                // An empty container counts as not being in dialogs.
                if (m_Occurs.Count == 0)
                    return false;
                foreach (var o in m_Occurs)
                {
                    if (!DialogItemToken.IsInDialog(o))
                        return false;
                }
                return true;
            }
        }

        List<CharItemToken> m_Occurs = new List<CharItemToken>();

        /// <summary>
        /// Keyed by term value. Besides the terms of occurrences, it also holds the normal forms
        /// added by AddOccur.
        /// </summary>
        SortedDictionary<string, TermStat> m_Terms = new SortedDictionary<string, TermStat>();

        private class TermStat
        {
            /// <summary>
            /// Total counts occurrences and normal-form additions, while the gender counters count
            /// morphological readings.
            /// </summary>
            public int Total;
            public int MaleNomCount;
            public int MaleNotNomCount;
            public int FemaleNomCount;
            public int FemaleNotNomCount;
            public int MaleGenCount;
            public int MaleNotGenCount;
            public int FemaleGenCount;
            public int FemaleNotGenCount;

            public override string ToString()
            {
                StringBuilder res = new StringBuilder();
                res.AppendFormat("{0}: Male: {1}/{2} Fem: {3}/{4}", Total, MaleNomCount, MaleNotNomCount, FemaleNomCount, FemaleNotNomCount);
                return res.ToString();
            }
        }
    }
}
