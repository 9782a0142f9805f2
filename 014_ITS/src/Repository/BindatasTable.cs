using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EP.Repository;

namespace ITS.Repository
{
    /// <summary>
    /// Таблица для бинарных данных
    /// </summary>
    public class BindatasTable : KeyBaseTable
    {
        internal BindatasTable(IRepository index)
            : base(index, "bindatas")
        {

        }

        public int GetId(int itemId, string typ)
        {
            // Always returns -1.
            return -1;
        }

        public class Record
        {
            public int Id;
            public int ItemId;
            public string Typ;
            public int DataLen;
            public byte[] Data;

            /// <summary>
            /// Layout: Id, ItemId, the type string, a four-byte data length, then the data bytes;
            /// null data is stored as length 0.
            /// </summary>
            public byte[] GetBytes()
            {
                List<byte> res = new List<byte>();
                res.AddRange(BitConverter.GetBytes(this.Id));
                res.AddRange(BitConverter.GetBytes(this.ItemId));
                BaseTable.GetBytesForString(res, this.Typ);
                res.AddRange(BitConverter.GetBytes(this.Data == null ? 0 : this.Data.Length));
                if (this.Data != null && this.Data.Length > 0)
                    res.AddRange(this.Data);
                return res.ToArray();
            }

            public bool Restore(byte[] data, bool dontRestoreData = false)
            {
                // Fifteen bytes is the smallest record: two ints, a short string header and the
                // length field.
                if (data.Length < 1 + 2 * 4 + 2 + 4) return false;
                int pos = 0;
                this.Id = BitConverter.ToInt32(data, pos); pos += 4;
                this.ItemId = BitConverter.ToInt32(data, pos); pos += 4;
                this.Typ = BaseTable.ToString(data, ref pos, false);
                this.DataLen = BitConverter.ToInt32(data, pos); pos += 4;
                if (dontRestoreData) return true;
                // The stored length must match the bytes that follow exactly, otherwise the record
                // is rejected.
                if (pos + this.DataLen != data.Length) return false;
                // The data is moved to the front of the buffer just read and then trimmed, so the
                // record owns that array.
                for (int i = 0; i < this.DataLen; i++)
                    data[i] = data[i + pos];
                Array.Resize(ref data, this.DataLen);
                this.Data = data;
                return true;
            }
        }

        public Record GetRecord(int key)
        {
            byte[] data = this.ReadKeyData(key);
            if (data == null) return null;
            Record r = new Record();
            if (!r.Restore(data)) return null;
            return r;
        }

        public int GetDataSize(int key)
        {
            // The whole record is read, since the type string before the length may be of any
            // size.
            byte[] data = this.ReadKeyData(key);
            if (data == null) return -1;
            Record r = new Record();
            if (!r.Restore(data, true)) return -1;
            return r.DataLen;
        }

        public int AddRecord(int id, byte[] data, int item_id, string typ)
        {
            this.Open(false);
            // An id below one asks for a new key, one past the current maximum.
            if (id < 1) id = this.GetMaxKey() + 1;
            Record r = new Record()
            {
                Id = id,
                Data = data,
                ItemId = item_id,
                Typ = typ
            };
            this.WriteKeyData(r.Id, r.GetBytes());
            return r.Id;
        }
    }
}
