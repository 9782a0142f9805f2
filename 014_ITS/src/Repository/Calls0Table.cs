using System;
using System.Collections.Generic;

using EP.Repository;
using ITS.Load;

namespace ITS.Repository
{
    /// <summary>
    /// Таблица для звонков с индексом по ключу
    /// </summary>
    class Calls0Table : KeyBaseTable
    {
        internal Calls0Table(IRepository index)
            : base(index, "calls0")
        {

        }

        int m_FetchLastId = 0;

        /// <summary>
        /// Layout: four zero bytes, the date, a four-byte duration, then the From and To strings;
        /// Restore skips the leading four bytes.
        /// </summary>
        static byte[] GetBytes(CallLoad call)
        {
            List<byte> res = new List<byte>();
            res.AddRange(BitConverter.GetBytes(0));
            BaseTable.GetBytesForDate(res, call.Date);
            res.AddRange(BitConverter.GetBytes(call.Duration));
            BaseTable.GetBytesForString(res, call.From);
            BaseTable.GetBytesForString(res, call.To);
            return res.ToArray();
        }

        bool Restore(CallLoad call, byte[] data)
        {
            int pos = 0;
            // Ten bytes cover the four leading bytes and a few more; shorter data cannot hold a
            // record.
            if (pos + 10 > data.Length) return false;
            pos += 4;
            DateTime? dt = BaseTable.ToDate(data, ref pos);
            if (dt == null) return false;
            call.Date = dt.Value;
            call.Duration = BitConverter.ToInt32(data, pos); pos += 4;
            call.From = BaseTable.ToString(data, ref pos, false);
            call.To = BaseTable.ToString(data, ref pos, false);
            return true;
        }

        /// <summary>
        /// Сохранить звонок
        /// </summary>
        /// <param name="call"></param>
        public void Save(CallLoad call)
        {
            // Keys run from one upward; saving without a lock from outside can give two calls the
            // same key.
            int key = this.GetMaxKey() + 1;
            this.WriteKeyData(key, GetBytes(call));
        }

        public void BeginFetchAllCalls()
        {
            this.m_FetchLastId = 0;
        }

        public List<CallLoad> FetchCalls(int maxCount = 1000)
        {
            // The cursor points at the last key read, so the next batch starts one past it.
            this.m_FetchLastId++;
            if (this.m_FetchLastId > this.GetMaxKey()) return null;
            Dictionary<int, byte[]> res = this.ReadKeysData(this.m_FetchLastId, maxCount, 10000000);
            List<CallLoad> rt = new List<CallLoad>();
            if (res == null)
            {
                // If a batch reads nothing the cursor jumps over the whole window, so fetching
                // still moves towards the maximum key.
                this.m_FetchLastId = this.m_FetchLastId + maxCount - 1;
                return rt;
            }
            foreach (KeyValuePair<int, byte[]> kp in res)
            {
                CallLoad call = new CallLoad();
                if (this.Restore(call, kp.Value))
                    rt.Add(call);
                // Records that fail to restore are dropped, but the cursor still moves past them.
                this.m_FetchLastId = kp.Key;
            }
            return rt;
        }
    }
}
