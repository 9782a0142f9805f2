using System;
using System.Collections.Generic;
using Dratalix.Ner.Core;

namespace Dratalix.Ner
{
    /// <summary>
    /// Внешняя онтология: сущности с внешними идентификаторами, с которыми отождествляются найденные
    /// </summary>
    public class ExtOntology
    {
        public ExtOntology(string specNames = null)
        {
            this.SpecNames = specNames;
        }

        /// <summary>
        /// Имена анализаторов, для которых онтология (не используется)
        /// </summary>
        public string SpecNames { get; private set; }

        List<ExtOntologyItem> m_Items = new List<ExtOntologyItem>();
        public List<ExtOntologyItem> Items { get { return m_Items; } }

        /// <summary>
        /// Добавить сущность с внешним идентификатором
        /// </summary>
        public ExtOntologyItem AddReferent(object extId, Referent referent)
        {
            if (referent == null)
                return null;
            ExtOntologyItem res = new ExtOntologyItem() { ExtId = extId, Referent = referent };
            lock (m_Items)
                m_Items.Add(res);
            return res;
        }

        /// <summary>
        /// Заменить сущность элемента
        /// </summary>
        public bool Refresh(ExtOntologyItem item, Referent newReferent)
        {
            if (item == null || newReferent == null)
                return false;
            item.Referent = newReferent;
            return true;
        }

        /// <summary>
        /// Элементы, с которыми может быть отождествлена сущность (null, если таких нет)
        /// </summary>
        public List<ExtOntologyItem> AttachReferent(Referent r)
        {
            if (r == null)
                return null;
            List<ExtOntologyItem> res = null;
            lock (m_Items)
            {
                foreach (ExtOntologyItem it in m_Items)
                {
                    if (it.Referent.TypeName == r.TypeName && it.Referent.CanBeEquals(r, ReferentsEqualType.DifferentTexts))
                        (res ?? (res = new List<ExtOntologyItem>())).Add(it);
                }
            }
            return res;
        }
    }

    /// <summary>
    /// Элемент внешней онтологии
    /// </summary>
    public class ExtOntologyItem
    {
        /// <summary>
        /// Внешний идентификатор
        /// </summary>
        public object ExtId { get; set; }
        /// <summary>
        /// Сущность
        /// </summary>
        public Referent Referent { get; set; }
        public string TypeName { get { return this.Referent == null ? null : this.Referent.TypeName; } }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.ExtId, this.Referent);
        }
    }
}
