using System.Collections.Generic;
using EP.Repository;

namespace ITS.Repository
{
    /// <summary>
    /// Таблица для хранения биерм, характеризующих коммуникаии конкретных персон
    /// </summary>
    public class PersonsBigramsTable : FixRecordBaseTable
    {
        internal PersonsBigramsTable(IRepository index)
            : base(index, "persons_birgams")
        {
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "term1", IsKey = true });
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "term2", IsKey = true });
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "coef", IsFloat = true });
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "sign", IsFloat = true });
        }

        /// <summary>
        /// Buffered statistics by person, then first term, then second term, written in sorted key
        /// order.
        /// </summary>
        SortedDictionary<int, SortedDictionary<int, SortedDictionary<int, Stat>>> m_AddBuf = new SortedDictionary<int, SortedDictionary<int, SortedDictionary<int, Stat>>>();

        struct Stat
        {
            public float Coef;
            public float Sign;
        }

        int m_AddBufCount = 0;

        /// <summary>
        /// Добавить параметры
        /// </summary>
        /// <param name="person"></param>
        /// <param name="term1"></param>
        /// <param name="term2"></param>
        /// <param name="coef"></param>
        /// <param name="sign"></param>
        public void Add(int person, int term1, int term2, float coef, float sign)
        {
            SortedDictionary<int, SortedDictionary<int, Stat>> vok1 = null;
            if (!this.m_AddBuf.TryGetValue(person, out vok1))
                this.m_AddBuf.Add(person, vok1 = new SortedDictionary<int, SortedDictionary<int, Stat>>());
            SortedDictionary<int, Stat> vok2 = null;
            if (!vok1.TryGetValue(term1, out vok2))
                vok1.Add(term1, vok2 = new SortedDictionary<int, Stat>());
            Stat cnt;
            // A repeated triple overwrites the earlier values instead of adding to them, and does
            // not grow the count.
            if (vok2.TryGetValue(term2, out cnt))
                vok2[term2] = new Stat() { Coef = coef, Sign = sign };
            else
            {
                vok2.Add(term2, new Stat() { Coef = coef, Sign = sign });
                this.m_AddBufCount++;
            }
            // Past a million distinct triples the buffer is written out, bounding memory.
            if (this.m_AddBufCount > 1000000)
                this._saveBuf();
        }

        /// <summary>
        /// The buffer is written before the base flush so the base table sees every pending record.
        /// </summary>
        public override void Flush()
        {
            this._saveBuf();
            base.Flush();
        }

        bool inSave = false;
        void _saveBuf()
        {
            // The flag stops a second write starting while the buffer is being written.
            if (inSave) return;
            inSave = true;
            foreach (var p in this.m_AddBuf)
            {
                foreach (var t1 in p.Value)
                    foreach (var t2 in t1.Value)
                        this.AddFixRecord(p.Key, t1.Key, t2.Key, 0, t2.Value.Coef, t2.Value.Sign, 0, 0);
            }
            this.m_AddBuf.Clear();
            this.m_AddBufCount = 0;
            inSave = false;
        }

        public override void Close()
        {
            _saveBuf();
            base.Close();
        }
    }
}
