using System.Collections.Generic;
using EP.Repository;

namespace ITS.Repository
{
    public class TermsPersonsTable : FixRecordBaseTable
    {
        internal TermsPersonsTable(IRepository index)
            : base(index, "terms_persons")
        {
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "person", IsKey = true });
            // Send and received are added when records with the same key are merged.
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "send", MergeAdd = true });
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "received", MergeAdd = true });
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "coef", IsFloat = true });
        }

        /// <summary>
        /// Buffered counts by term, then person, written in sorted key order.
        /// </summary>
        SortedDictionary<int, SortedDictionary<int, Stat>> m_Buf = new SortedDictionary<int, SortedDictionary<int, Stat>>();

        struct Stat
        {
            public int Send;
            public int Received;
            public float Coef;
        }

        int m_BufCount = 0;

        bool inSave = false;
        void _saveBuf()
        {
            if (inSave) return;
            inSave = true;
            foreach (var p in this.m_Buf)
            {
                foreach (var t1 in p.Value)
                    this.AddFixRecord(p.Key, t1.Key, t1.Value.Send, t1.Value.Received, t1.Value.Coef, 0, 0, 0);
            }
            this.m_Buf.Clear();
            this.m_BufCount = 0;
            base.Flush();
            inSave = false;
        }

        public override long Size
        {
            // Each buffered pair is counted as sixteen bytes so the size includes unwritten data.
            get { return base.Size + this.m_BufCount * 16; }
        }

        public override void Flush()
        {
            this._saveBuf();
            base.Flush();
        }

        public override void Close()
        {
            this._saveBuf();
            base.Close();
        }

        /// <summary>
        /// Добавить связь
        /// </summary>
        /// <param name="termId"></param>
        /// <param name="personId"></param>
        /// <param name="sendCount"></param>
        /// <param name="receivedCount"></param>
        /// <param name="f"></param>
        public void Add(int termId, int personId, int sendCount, int receivedCount, float f = 0)
        {
            SortedDictionary<int, Stat> vok = null;
            if (!this.m_Buf.TryGetValue(termId, out vok))
                this.m_Buf.Add(termId, vok = new SortedDictionary<int, Stat>());
            Stat cnt;
            if (!vok.TryGetValue(personId, out cnt))
            {
                vok.Add(personId, new Stat() { Send = sendCount, Received = receivedCount, Coef = f });
                m_BufCount++;
            }
            else vok[personId] = new Stat() { Send = sendCount + cnt.Send, Received = receivedCount + cnt.Received, Coef = f };
            // Past a million distinct pairs the buffer is written and flushed.
            if (this.m_BufCount > 1000000)
                this._saveBuf();
        }
    }
}
