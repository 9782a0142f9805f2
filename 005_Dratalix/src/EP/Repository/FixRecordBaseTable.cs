using System;
using System.Collections.Generic;

namespace EP.Repository
{
    /// <summary>
    /// Таблица "базовый ключ - массив записей фиксированной длины". Каждое поле записи - 4 байта
    /// (целое или вещественное). Записи одного ключа хранятся отсортированными по ключевым полям;
    /// добавленные записи сливаются с хранимыми при Flush: поля MergeAdd суммируются, остальные
    /// неключевые поля берут новое ненулевое значение.
    /// </summary>
    public class FixRecordBaseTable : KeyBaseTable
    {
        /// <summary>
        /// Описание поля записи
        /// </summary>
        public class FieldDefinition
        {
            public string Name;
            /// <summary>
            /// Ключевое поле (записи с равными ключевыми полями сливаются)
            /// </summary>
            public bool IsKey;
            /// <summary>
            /// Вещественное (иначе целое)
            /// </summary>
            public bool IsFloat;
            /// <summary>
            /// При слиянии значения суммируются
            /// </summary>
            public bool MergeAdd;
        }

        /// <summary>
        /// Записи одного базового ключа. Целые и вещественные поля нумеруются отдельно, в порядке объявления.
        /// </summary>
        public class FixRecordsBuffer
        {
            public int BaseKey;
            internal byte[] Data;
            private int m_RecSize;
            private List<int> m_IntPos = new List<int>();
            private List<int> m_FloatPos = new List<int>();

            internal FixRecordsBuffer(int baseKey, byte[] data, List<FieldDefinition> fields)
            {
                this.BaseKey = baseKey;
                this.Data = data;
                this.m_RecSize = fields.Count * 4;
                for (int i = 0; i < fields.Count; i++)
                    (fields[i].IsFloat ? this.m_FloatPos : this.m_IntPos).Add(i * 4);
            }

            /// <summary>
            /// Количество записей
            /// </summary>
            public int Count
            {
                get { return this.Data.Length / this.m_RecSize; }
            }

            public int GetInt(int field, int rec)
            {
                return BitConverter.ToInt32(this.Data, rec * this.m_RecSize + this.m_IntPos[field]);
            }

            public float GetFloat(int field, int rec)
            {
                return BitConverter.ToSingle(this.Data, rec * this.m_RecSize + this.m_FloatPos[field]);
            }

            public void SetFloat(int field, int rec, float val)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(val), 0, this.Data, rec * this.m_RecSize + this.m_FloatPos[field], 4);
            }

            /// <summary>
            /// Индекс первой записи, у которой целое поле 0 равно val (записи отсортированы по нему), или -1
            /// </summary>
            public int Find(int val)
            {
                int lo = 0, hi = this.Count;
                while (lo < hi)
                {
                    int mid = (lo + hi) / 2;
                    if (this.GetInt(0, mid) < val) lo = mid + 1;
                    else hi = mid;
                }
                return lo < this.Count && this.GetInt(0, lo) == val ? lo : -1;
            }

            /// <summary>
            /// Оставить maxCount записей с наибольшим значением вещественного поля (порядок сохраняется)
            /// </summary>
            public void Cut(int maxCount, int floatField)
            {
                if (this.Count <= maxCount) return;
                List<int> recs = new List<int>();
                for (int i = 0; i < this.Count; i++) recs.Add(i);
                recs.Sort((a, b) => this.GetFloat(floatField, b).CompareTo(this.GetFloat(floatField, a)));
                recs.RemoveRange(maxCount, recs.Count - maxCount);
                recs.Sort();
                byte[] res = new byte[maxCount * this.m_RecSize];
                for (int i = 0; i < recs.Count; i++)
                    Buffer.BlockCopy(this.Data, recs[i] * this.m_RecSize, res, i * this.m_RecSize, this.m_RecSize);
                this.Data = res;
            }
        }

        protected List<FieldDefinition> m_FixRecordFields = new List<FieldDefinition>();
        private SortedDictionary<int, List<byte[]>> m_Pending = new SortedDictionary<int, List<byte[]>>();
        private long m_PendingCount;
        private int m_FetchBaseKey;

        public FixRecordBaseTable(IRepository index, string name)
            : base(index, name)
        {
        }

        /// <summary>
        /// Размер записи в байтах
        /// </summary>
        protected int RecordSize
        {
            get { return this.m_FixRecordFields.Count * 4; }
        }

        /// <summary>
        /// Добавить запись: целые поля по порядку берут i0..i3, вещественные - f0..f2
        /// </summary>
        protected void AddFixRecord(int baseKey, int i0, int i1 = 0, int i2 = 0, float f0 = 0, float f1 = 0, float f2 = 0, int i3 = 0)
        {
            int[] ints = new int[] { i0, i1, i2, i3 };
            float[] floats = new float[] { f0, f1, f2 };
            byte[] rec = new byte[this.RecordSize];
            int ii = 0, fi = 0;
            for (int j = 0; j < this.m_FixRecordFields.Count; j++)
            {
                byte[] val = this.m_FixRecordFields[j].IsFloat ? BitConverter.GetBytes(floats[fi++]) : BitConverter.GetBytes(ints[ii++]);
                Buffer.BlockCopy(val, 0, rec, j * 4, 4);
            }
            List<byte[]> list;
            if (!this.m_Pending.TryGetValue(baseKey, out list))
                this.m_Pending.Add(baseKey, list = new List<byte[]>());
            list.Add(rec);
            this.m_PendingCount++;
        }

        private int _compareKeys(byte[] a, byte[] b)
        {
            for (int j = 0; j < this.m_FixRecordFields.Count; j++)
            {
                if (!this.m_FixRecordFields[j].IsKey) continue;
                int i = BitConverter.ToInt32(a, j * 4).CompareTo(BitConverter.ToInt32(b, j * 4));
                if (i != 0) return i;
            }
            return 0;
        }

        /// <summary>
        /// Слить новую запись rec в хранимую dst
        /// </summary>
        private void _merge(byte[] dst, byte[] rec)
        {
            for (int j = 0; j < this.m_FixRecordFields.Count; j++)
            {
                FieldDefinition f = this.m_FixRecordFields[j];
                if (f.IsKey) continue;
                byte[] val;
                if (f.MergeAdd)
                    val = f.IsFloat ? BitConverter.GetBytes(BitConverter.ToSingle(dst, j * 4) + BitConverter.ToSingle(rec, j * 4))
                        : BitConverter.GetBytes(BitConverter.ToInt32(dst, j * 4) + BitConverter.ToInt32(rec, j * 4));
                else if (BitConverter.ToInt32(rec, j * 4) != 0)
                    val = BitConverter.GetBytes(BitConverter.ToInt32(rec, j * 4));
                else continue;
                Buffer.BlockCopy(val, 0, dst, j * 4, 4);
            }
        }

        /// <summary>
        /// Слить накопленные записи с хранимыми
        /// </summary>
        private void _mergePending()
        {
            if (this.m_Data == null || this.m_Pending.Count == 0) return;
            int rs = this.RecordSize;
            foreach (KeyValuePair<int, List<byte[]>> kp in this.m_Pending)
            {
                List<byte[]> recs = new List<byte[]>();
                byte[] old = this.ReadKeyData(kp.Key);
                if (old != null)
                    for (int i = 0; i + rs <= old.Length; i += rs)
                    {
                        byte[] r = new byte[rs];
                        Buffer.BlockCopy(old, i, r, 0, rs);
                        recs.Add(r);
                    }
                recs.AddRange(kp.Value);
                // устойчивая сортировка: при равных ключах более поздняя запись идёт позже
                List<int> order = new List<int>();
                for (int i = 0; i < recs.Count; i++) order.Add(i);
                order.Sort((a, b) =>
                {
                    int c = this._compareKeys(recs[a], recs[b]);
                    return c != 0 ? c : a.CompareTo(b);
                });
                List<byte> res = new List<byte>(recs.Count * rs);
                byte[] cur = null;
                foreach (int i in order)
                {
                    if (cur != null && this._compareKeys(cur, recs[i]) == 0)
                    {
                        this._merge(cur, recs[i]);
                        continue;
                    }
                    if (cur != null) res.AddRange(cur);
                    cur = recs[i];
                }
                if (cur != null) res.AddRange(cur);
                this.WriteKeyData(kp.Key, res.ToArray());
            }
            this.m_Pending.Clear();
            this.m_PendingCount = 0;
        }

        public override void Flush()
        {
            this._mergePending();
            base.Flush();
        }

        public override void Close()
        {
            this._mergePending();
            base.Close();
        }

        protected override long GarbageSize
        {
            get { return base.GarbageSize + this.m_PendingCount * this.RecordSize; }
        }

        /// <summary>
        /// Общее число записей всех ключей
        /// </summary>
        public override long RecordsCount
        {
            get
            {
                long res = 0;
                if (this.RecordSize == 0) return 0;
                foreach (int len in this.GetDataLengths())
                    res += len / this.RecordSize;
                return res;
            }
        }

        /// <summary>
        /// Записи базового ключа или null
        /// </summary>
        public FixRecordsBuffer GetFixRecords(int baseKey)
        {
            byte[] data = this.ReadKeyData(baseKey);
            if (data == null || data.Length < this.RecordSize) return null;
            return new FixRecordsBuffer(baseKey, data, this.m_FixRecordFields);
        }

        /// <summary>
        /// Записать изменённые записи под их базовым ключом
        /// </summary>
        public void SaveFixRecords(FixRecordsBuffer buf)
        {
            this.WriteKeyData(buf.BaseKey, buf.Data);
        }

        /// <summary>
        /// Начать чтение всех непустых буферов начиная с базового ключа
        /// </summary>
        public void BeginFetchAllFixRecordsBuffer(int firstBaseKey)
        {
            this.m_FetchBaseKey = firstBaseKey - 1;
        }

        /// <summary>
        /// Следующие (до maxCount) буферы по возрастанию ключа; null в конце
        /// </summary>
        public List<FixRecordsBuffer> FetchFixRecordsBuffer(int maxCount)
        {
            List<FixRecordsBuffer> res = new List<FixRecordsBuffer>();
            int max = this.GetMaxKey();
            while (res.Count < maxCount && this.m_FetchBaseKey < max)
            {
                this.m_FetchBaseKey++;
                FixRecordsBuffer buf = this.GetFixRecords(this.m_FetchBaseKey);
                if (buf != null) res.Add(buf);
            }
            return res.Count == 0 ? null : res;
        }
    }
}
