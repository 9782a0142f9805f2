/*
 * Two fixed-record tables keyed by term pairs. BigramsTable writes each Add straight through
 * AddFixRecord and reports its size from the loaded data. BigramsPersonsTable collects (term1,
 * term2, person) statistics in an in-memory sorted tree instead, merging repeated entries. It
 * writes the whole tree in key order when the tree passes a million entries, or on Flush or Close,
 * so stored data is complete only after one of those calls.
 */
using System;
using System.Collections.Generic;

using EP.Repository;

namespace ITS.Repository
{
    /// <summary>
    /// Биграммы на основе ключей
    /// </summary>
    public class BigramsTable : FixRecordBaseTable
    {
        /// <summary>
        /// Registers the columns that follow the base key: term2 is a second key, persons and total
        /// are flagged MergeAdd, and coef is stored as a float.
        /// </summary>
        internal BigramsTable(IRepository index) : base(index, "bigrams")
        {
            m_FixRecordFields.Add(new FieldDefinition() { Name = "term2", IsKey = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "persons", MergeAdd = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "total", MergeAdd = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "coef", IsFloat = true });
        }

        public void Add(Int32 term1, Int32 term2, Int32 persons, Int32 total, float coef)
        {
            // AddFixRecord takes eight values, and this table passes zeros for the last three.
            AddFixRecord(term1, term2, persons, total, coef, 0, 0, 0);
        }

        /// <summary>
        /// Размер индекса
        /// </summary>
        public int BigramsCount
        {
            get
            {
                // Returns zero before any data is open; otherwise it counts whole records, e.g. a
                // data length of ten record sizes gives 10.
                if (m_Data == null) return 0;
                return (int)(m_Data.Length / RecordSize);
            }
        }
    }

    /// <summary>
    /// Контактные пары термин - термин
    /// </summary>
    public class BigramsPersonsTable : FixRecordBaseTable
    {
        /// <summary>
        /// Write buffer ordered term1 -&gt; term2 -&gt; person -&gt; Stat; the sorted keys make
        /// _saveBuf emit records in ascending term1, term2, person order.
        /// </summary>
        SortedDictionary<Int32, SortedDictionary<int, SortedDictionary<Int32, Stat>>> m_AddBuf
           = new SortedDictionary<int, SortedDictionary<int, SortedDictionary<int, Stat>>>();
        /// <summary>
        /// Counts distinct (term1, term2, person) entries in m_AddBuf, not Add calls.
        /// </summary>
        int m_AddBufCount;

        internal BigramsPersonsTable(IRepository index, string name = null) 
            : base(index, name ?? "birgams_persons")
        {
            m_FixRecordFields.Add(new FieldDefinition() { Name = "term2", IsKey = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "person", IsKey = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "send", MergeAdd = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "received", MergeAdd = true });
            m_FixRecordFields.Add(new FieldDefinition() { Name = "coef", IsFloat = true });
        }

        public override long Size
        {
            get
            {
                // Counts each buffered entry as 16 bytes on top of the stored size, so the figure
                // grows before anything is written.
                return base.Size + m_AddBufCount * 16;
            }
        }

        public void Add(Int32 term1, Int32 term2, Int32 person, Int32 sendCount, Int32 receivedCount, float coef = 0)
        {
            SortedDictionary<int, SortedDictionary<Int32, Stat>> s0 = null;
            if (!m_AddBuf.TryGetValue(term1, out s0))
                m_AddBuf.Add(term1, s0 = new SortedDictionary<int, SortedDictionary<int, Stat>>());
            SortedDictionary<Int32, Stat> s = null;
            if (!s0.TryGetValue(term2, out s))
                s0.Add(term2, s = new SortedDictionary<Int32, Stat>());
            Stat st;
            // Stat is a struct, so the copy returned by TryGetValue must be written back with
            // s[person] = st, or the new sums are lost.
            if(s.TryGetValue(person, out st))
            {
                // Send and Received counts are accumulated; Coef keeps its first value.
                st.Send += sendCount;
                st.Received += receivedCount;
                s[person] = st;
            }
            else
            {
                s.Add(person, new Stat() { Send = sendCount, Received = receivedCount, Coef = coef });
                m_AddBufCount++;
            }
            // Bounds memory: the 1,000,001st distinct entry triggers a full write and empties the
            // buffer.
            if (m_AddBufCount > 1000000)
                _saveBuf();
        }

        public override void Flush()
        {
            _saveBuf();
            base.Flush();
        }

        private void _saveBuf()
        {
            // A nested call made while the buffer is being enumerated returns here; changing
            // m_AddBuf during the foreach would throw.
            if (inSave) return;
            inSave = true;
            foreach (var kp1 in m_AddBuf)
                foreach (var kp2 in kp1.Value)
                    foreach(var kp3 in kp2.Value)
                    {
                        // Received goes into the last argument slot, and the two slots between
                        // Coef and it are zero.
                        AddFixRecord(kp1.Key, kp2.Key, kp3.Key, kp3.Value.Send, kp3.Value.Coef, 0, 0, kp3.Value.Received);
                    }
            m_AddBuf.Clear();
            m_AddBufCount = 0;
            base.Flush();
            inSave = false;
        }
        private bool inSave = false;
        public override void Close()
        {
            // Drains the buffer before closing, so entries not yet written reach the table.
            _saveBuf();
            base.Close();
        }

        struct Stat
        {
            public int Send;
            public int Received;
            public float Coef;
        }
    }
}
