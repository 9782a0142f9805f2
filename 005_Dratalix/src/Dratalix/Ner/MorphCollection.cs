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
            if (src == null)
                return;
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
            m_Items.RemoveAll(it => eq ? !(it.Class & cla).IsUndefined : (it.Class & cla).IsUndefined);
            m_Class = null;
        }

        public MorphClass Class
        {
            get
            {
                if (m_Class != null)
                    return m_Class;
                MorphClass res = new MorphClass();
                foreach (MorphBaseInfo it in m_Items)
                    res |= it.Class;
                return res;
            }
            set { m_Class = value; }
        }

        public MorphCase Case
        {
            get
            {
                if (m_Case != null)
                    return m_Case;
                MorphCase res = new MorphCase();
                foreach (MorphBaseInfo it in m_Items)
                    res |= it.Case;
                return res;
            }
            set { m_Case = value; }
        }

        public MorphLang Language
        {
            get
            {
                if (m_Lang != null)
                    return m_Lang;
                MorphLang res = new MorphLang();
                foreach (MorphBaseInfo it in m_Items)
                    res |= it.Language;
                return res;
            }
            set { m_Lang = value; }
        }

        public MorphGender Gender
        {
            get
            {
                if (m_Gender.HasValue)
                    return m_Gender.Value;
                MorphGender res = MorphGender.Undefined;
                foreach (MorphBaseInfo it in m_Items)
                    res |= it.Gender;
                return res;
            }
            set { m_Gender = value; }
        }

        public MorphNumber Number
        {
            get
            {
                if (m_Number.HasValue)
                    return m_Number.Value;
                MorphNumber res = MorphNumber.Undefined;
                foreach (MorphBaseInfo it in m_Items)
                    res |= it.Number;
                return res;
            }
            set { m_Number = value; }
        }

        /// <summary>
        /// Есть ли вариант с признаком attr ("инф.", "одуш.", "пов.накл." ...) и частью речи cla
        /// </summary>
        public bool ContainsAttr(string attr, MorphClass cla = null)
        {
            foreach (MorphBaseInfo it in m_Items)
            {
                if (cla != null && !cla.IsUndefined && (it.Class & cla).IsUndefined)
                    continue;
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
