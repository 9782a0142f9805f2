using System;
using System.Collections.Generic;
using System.IO;
using EP.Repository;

namespace ITS.Repository
{
    /// <summary>
    /// Словарная таблица, которая для входного КЛЮЧА отдает индивидуум
    /// </summary>
    internal class EntityPersonsCommunications0Table : KeyBaseTable
    {
        int RecordSize;
        public override long RecordsCount
        {
            get
            {
                // Count is the byte length divided by an eight-byte record, from memory if loaded,
                // otherwise from the file size.
                if (base.m_Data != null)
                    return base.m_Data.Length / this.RecordSize;
                FileInfo fi = new FileInfo(this.m_DataFileName);
                if (fi.Exists)
                    return fi.Length / this.RecordSize;
                return 0;
            }
        }

        internal EntityPersonsCommunications0Table(IRepository index)
            : base(index, "entperson_communications0")
        {
            this.RecordSize = 8;
        }

        /// <summary>
        /// Звязки пары индивидуум-коммуникация
        /// </summary>
        public class EntityPersonsCommunicationsRecord
        {
            public string Entity;
            public List<int> TermIds = new List<int>();
            public List<int> Dist = new List<int>();
        }

        /// <summary>
        /// Записать значения по КЛЮЧУ commId
        /// </summary>
        /// <param name="commId"></param>
        /// <param name="records"></param>
        public void Save(int commId, List<EntityPersonsCommunicationsRecord> records)
        {
            // An empty or null list writes null data for the key.
            if (records == null || records.Count == 0)
            {
                base.WriteKeyData(commId, null);
                return;
            }
            // Each record is stored as the entity string, a count, then pairs of term id and
            // distance, four bytes each.
            List<byte> data = new List<byte>();
            foreach (EntityPersonsCommunicationsRecord rt in records)
            {
                BaseTable.GetBytesForString(data, rt.Entity);
                data.AddRange(BitConverter.GetBytes(rt.TermIds.Count));
                // TermIds and Dist must be the same length; Dist is read by the same index.
                for (int i = 0; i < rt.TermIds.Count; i++)
                {
                    data.AddRange(BitConverter.GetBytes(rt.TermIds[i]));
                    data.AddRange(BitConverter.GetBytes(rt.Dist[i]));
                }
            }
            WriteKeyData(commId, data.ToArray());
        }

        /// <summary>
        /// Получить токены
        /// </summary>
        /// <param name="commId"></param>
        /// <returns></returns>
        public List<EntityPersonsCommunicationsRecord> Get(int commId)
        {
            byte[] data = base.ReadKeyData(commId);
            if (data == null) return null;
            List<EntityPersonsCommunicationsRecord> res = new List<EntityPersonsCommunicationsRecord>();
            int pos = 0;
            // Reading stops at the first truncated entry, so a damaged tail only loses the records
            // after it.
            while (pos < data.Length)
            {
                EntityPersonsCommunicationsRecord rt = new EntityPersonsCommunicationsRecord();
                rt.Entity = BaseTable.ToString(data, ref pos, false); if (rt.Entity == null || pos + 4 > data.Length) break;
                int count = BitConverter.ToInt32(data, pos); pos += 4;
                while (count > 0)
                {
                    if (pos + 8 > data.Length) break;
                    rt.TermIds.Add(BitConverter.ToInt32(data, pos)); pos += 4;
                    rt.Dist.Add(BitConverter.ToInt32(data, pos)); pos += 4;
                    count--;
                }
                // A record whose pairs ran out before its count is left out.
                if (count > 0) break;
                res.Add(rt);
            }
            return res;
        }
    }
}
