using System.Collections.Generic;
using EP.Repository;

namespace ITS.Repository
{
    public class TermsEmployeesTable : FixRecordBaseTable
    {
        internal TermsEmployeesTable(IRepository index)
            : base(index, "terms_employees")
        {
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "employee", IsKey = true });
            this.m_FixRecordFields.Add(new FixRecordBaseTable.FieldDefinition() { Name = "coef", IsFloat = true });
        }
        public override long Size
        {
            // Each buffered pair is counted as ten bytes so the size includes unwritten data.
            get { return base.Size + this.m_BufCount * 10; }
        }

        SortedDictionary<int, SortedDictionary<int, float>> m_Buf = new SortedDictionary<int, SortedDictionary<int, float>>();
        int m_BufCount = 0;
        bool inSave = false;

        public void Add(int termId, int personId, float coef)
        {
            SortedDictionary<int, float> vok = null;
            if (!this.m_Buf.TryGetValue(termId, out vok))
                this.m_Buf.Add(termId, vok = new SortedDictionary<int, float>());
            float cnt;
            if (!vok.TryGetValue(personId, out cnt))
            {
                vok.Add(personId, coef);
                m_BufCount++;
            }
            else vok[personId] = cnt + coef;
            if (this.m_BufCount > 1000000)
                this._saveBuf();
        }

        void _saveBuf()
        {
            if (inSave) return;
            inSave = true;
            foreach (var p in this.m_Buf)
            {
                foreach (var t1 in p.Value)
                {
                    // Pairs whose sum is zero or negative are never written.
                    if (t1.Value > 0)
                        this.AddFixRecord(p.Key, t1.Key, 0, 0, t1.Value, 0, 0, 0);
                }
            }
            // A fresh dictionary replaces the old one after writing.
            this.m_Buf = new SortedDictionary<int, SortedDictionary<int, float>>();
            this.m_BufCount = 0;
            base.Flush();
            inSave = false;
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
    }
}
