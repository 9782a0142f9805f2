/*
 * Keeps the morphological variants of a token and answers class, case, language, gender and number
 * for them. Each of these is either an explicit override or, when none is set, the bitwise union
 * of that property over every variant, worked out again on each read. The copy constructor carries
 * over both the variants and the overrides, and RemoveItems drops variants and clears only the
 * class override.
 */
using System;
using System.Collections.Generic;
using Dratalix.Morph;

namespace Dratalix.Ner
{
    /// <summary>
    /// Коллекция морфологических вариантов токена
    /// </summary>
    public class MorphCollection
    {
        List<MorphBaseInfo> m_Items = new List<MorphBaseInfo>();
        MorphClass m_Class;
        MorphCase m_Case;
        MorphLang m_Lang;
        MorphGender? m_Gender;
        MorphNumber? m_Number;

        public MorphCollection() { }

        public MorphCollection(MorphCollection src)
        {
            // A null source leaves an empty collection with no overrides.
            if (src == null)
                return;
            // The variant list is new, but it holds the same variant objects as the source.
            m_Items.AddRange(src.m_Items);
            m_Class = src.m_Class;
            m_Case = src.m_Case;
            m_Lang = src.m_Lang;
            m_Gender = src.m_Gender;
            m_Number = src.m_Number;
        }

        public IEnumerable<MorphBaseInfo> Items { get { return m_Items; } }
        public int ItemsCount { get { return m_Items.Count; } }

        public void AddItem(MorphBaseInfo it)
        {
            m_Items.Add(it);
        }

        /// <summary>
        /// Удалить варианты, у которых часть речи совпадает (eq = true) или не совпадает с cla
        /// </summary>
        public void RemoveItems(MorphClass cla, bool eq)
        {
            // With eq true, variants sharing any class bit with cla are removed; with eq false,
            // those sharing none are removed, so cla = noun with eq false keeps only the noun
            // variants.
            m_Items.RemoveAll(it => eq ? !(it.Class & cla).IsUndefined : (it.Class & cla).IsUndefined);
            // Clears the class override so Class is worked out again from the variants left; the
            // other overrides stay.
            m_Class = null;
        }

        short _union(Func<MorphBaseInfo, short> get)
        {
            // With no variants the union is 0.
            short res = 0;
            foreach (MorphBaseInfo it in m_Items)
                res |= get(it);
            return res;
        }

        /// <summary>
        /// Части речи всех вариантов (если не заданы явно)
        /// </summary>
        public MorphClass Class
        {
            // For example, a noun variant and a verb variant give a class with both bits set.
            get { return m_Class ?? new MorphClass(this._union(it => it.Class.Value)); }
            set { m_Class = value; }
        }

        public MorphCase Case
        {
            get { return m_Case ?? new MorphCase(this._union(it => it.Case.Value)); }
            set { m_Case = value; }
        }

        public MorphLang Language
        {
            get { return m_Lang ?? new MorphLang(this._union(it => it.Language.Value)); }
            set { m_Lang = value; }
        }

        public MorphGender Gender
        {
            // The override is nullable, so once set, even to Undefined, it wins over the union.
            get { return m_Gender ?? (MorphGender)this._union(it => (short)it.Gender); }
            set { m_Gender = value; }
        }

        public MorphNumber Number
        {
            get { return m_Number ?? (MorphNumber)this._union(it => (short)it.Number); }
            set { m_Number = value; }
        }

        /// <summary>
        /// Есть ли вариант с признаком attr ("инф.", "одуш.", "пов.накл." ...) и частью речи cla
        /// </summary>
        public bool ContainsAttr(string attr, MorphClass cla = null)
        {
            foreach (MorphBaseInfo it in m_Items)
            {
                // A null or undefined cla matches every variant; otherwise the variant must share
                // a class bit with it.
                if (cla != null && !cla.IsUndefined && (it.Class & cla).IsUndefined)
                    continue;
                // Only MorphWordForm variants carry attributes; other variants never match.
                MorphWordForm wf = it as MorphWordForm;
                if (wf != null && wf.Attrs.Contains(attr))
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return string.Join("; ", m_Items);
        }
    }
}
