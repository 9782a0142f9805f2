/*
 * Collects summed send counts for each (term, person1, person2) triple in memory and writes them
 * to the "terms_persons_persons" fixed-record table in batches. Add merges repeated triples. A
 * write happens when the buffer passes a million distinct triples, and Flush and Close always
 * write out what is left. The _saveBuf guard stops a nested write while one is already running.
 */
using System.Collections.Generic;

using EP.Repository;

namespace ITS.Repository
{
    public class TermsPersonsPersonsTable : FixRecordBaseTable
    {
        internal TermsPersonsPersonsTable(IRepository index) : base(index, "terms_persons_persons")
        {
            this.m_FixRecordFields.Add(new FieldDefinition() { Name = "person1", IsKey = true });
            this.m_FixRecordFields.Add(new FieldDefinition() { Name = "person2", IsKey = true });
            // Two key fields, plus a "send" field defined with MergeAdd.
            this.m_FixRecordFields.Add(new FieldDefinition() { Name = "send", MergeAdd = true });
        }


        public override long Size
        {
            // Estimates the buffer at 16 bytes per distinct triple on top of the stored size.
            get { return base.Size + this.m_AddBufCount * 16; }
        }

        /// <summary>
        /// Nested by term, then person1, then person2, each mapping to a summed send count. Because
        /// the dictionaries are sorted, the write goes out in key order.
        /// </summary>
        SortedDictionary<int, SortedDictionary<int, SortedDictionary<int, int>>> m_AddBuf = new SortedDictionary<int, SortedDictionary<int, SortedDictionary<int, int>>>();
        int m_AddBufCount = 0;
        bool inSave = false;

        public void Add(int term, int person1, int person2, int sendCount)
        {
            SortedDictionary<int, SortedDictionary<int, int>> pers;
            if (!this.m_AddBuf.TryGetValue(term, out pers))
                this.m_AddBuf.Add(term, pers = new SortedDictionary<int, SortedDictionary<int, int>>());
            SortedDictionary<int, int> pers2;
            if (!pers.TryGetValue(person1, out pers2))
                pers.Add(person1, pers2 = new SortedDictionary<int, int>());
            int val = 0;
            // A repeated triple only adds to its count. m_AddBufCount counts distinct triples, not
            // calls.
            if (pers2.TryGetValue(person2, out val))
                pers2[person2] = val + sendCount;
            else
            {
                pers2.Add(person2, sendCount);
                this.m_AddBufCount++;
            }
            if (this.m_AddBufCount > 1000000)
                this._saveBuf();
        }

        public override void Flush()
        {
            this._saveBuf();
            base.Flush();
        }

        void _saveBuf()
        {
            // _saveBuf calls base.Flush, and Flush and Close call _saveBuf, so this flag stops a
            // nested call from writing the same buffer twice.
            if (this.inSave)
                return;
            this.inSave = true;
            foreach (var kp in this.m_AddBuf)
            {
                foreach (var kp0 in kp.Value)
                {
                    foreach (var kp1 in kp0.Value)
                    {
                        // Each triple becomes one fixed record: term, person1, person2 and the
                        // summed count, followed by four zero values.
                        this.AddFixRecord(kp.Key, kp0.Key, kp1.Key, kp1.Value, 0, 0, 0, 0);
                    }
                }
            }
            this.m_AddBuf.Clear();
            this.m_AddBufCount = 0;
            base.Flush();
            this.inSave = false;
        }

        public override void Close()
        {
            this._saveBuf();
            base.Close();
        }
    }
}
