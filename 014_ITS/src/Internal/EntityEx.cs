using System;
using System.Collections.Generic;
using System.Linq;
using Dratalix.Ner;
using Dratalix.Ner.Core;

namespace ITS.Internal {
    /// <summary>
    /// Расширение Entity с объектом-референсом их ExtractProject
    /// </summary>
    public class EntityEx : Entity 
    {
        /// <summary>
        /// Ссылка на референт NER
        /// </summary>
        public Referent Referent;

        /// <summary>
        /// Общий вариант с текущей сущностью (если данная сущность, например, "сергей владимирович",
        /// то General будет "путин, сергей владимирович")
        /// </summary>
        public EntityEx General;

        /// <summary>
        /// Списки конкретизирующих сущностей (Particulars). Если данная сущность "россиянин",
        /// то Particulars - набор (путин, медведев, ...).
        /// </summary>
        public List<EntityEx> Particulars;

        /// <summary>
        /// Prefers the spelling, then the referent's text, then the base text.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Spelling))
                return this.Spelling;
            if (this.Referent != null)
                return this.Referent.ToString();
            return base.ToString();
        }
      
        /// <summary>
        /// Возвращает все конкретизирующие сущности из всех уровней (кроме исходной)
        /// </summary>
        public List<EntityEx> AllParticulars
        {
            // Null when there are no direct particulars; otherwise the direct ones come first,
            // then deeper levels.
            get
            {
                if (Particulars == null)
                    return null;
                List<EntityEx> res = new List<EntityEx>();
                this._getAllParticulars(res, this);
                return res;
            }
        }

        /// <summary>
        /// Walks the particulars graph depth-first; the Contains checks and skipping this entity
        /// stop cycles and duplicates, so the walk ends even if entities refer back to each other.
        /// </summary>
        void _getAllParticulars(List<EntityEx> res, EntityEx e)
        {
            if (e.Particulars == null)
                return;
            List<EntityEx> added = new List<EntityEx>();
            foreach (EntityEx p in e.Particulars)
            {
                // All children of a level are added before descending, so a child already in the
                // list is not walked again.
                if (!res.Contains(p) && p != this)
                {
                    res.Add(p);
                    added.Add(p);
                }
            }
            foreach (EntityEx p in added)
                this._getAllParticulars(res, p);
        }

        /// <summary>
        /// Все термины, где встречается данная сущность
        /// </summary>
        public List<Term> Terms = new List<Term>();
    }

}
