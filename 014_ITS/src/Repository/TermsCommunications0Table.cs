/*
 * Stores the list of terms in each communication as one variable-length blob per communication id,
 * written through WriteKeyData and read back with ReadKeyData. Add calls for the same id are
 * gathered in m_Buf. That run is written as one blob when a different id arrives, on Flush or on
 * Close, so callers should group their calls by id. Each blob is an 8-byte header (a zero marker
 * and the id) followed by one entry per term: term id, value and, when useValues2 is set, a third
 * int. LoadData parses a blob back into a CommunicationData with parallel lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using EP.Repository;

namespace ITS.Repository
{
    /// <summary>
    /// Таблица термин - коммуникация
    /// </summary>
    class TermsCommunications0Table : KeyBaseTable
    {
        private bool m_UseValues2;
        private int RecordSize;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="index"></param>
        /// <param name="name"></param>
        /// <param name="useValues2"></param>
        internal TermsCommunications0Table(IRepository index, string name = "terms_communications0", bool useValues2 =false) 
            : base(index,name)
        {
            m_UseValues2 = useValues2;
            // Bytes per term entry: two ints, or three with Values2; the 8-byte header also counts
            // as one entry in the list capacity and in RecordsCount.
            RecordSize = 8;
            if (m_UseValues2) RecordSize += 4;
        }

        public override void Close()
        {
            Flush();
            base.Close();
        }

        public override void Flush()
        {
            // With no open data, the pending buffer is neither written nor cleared.
            if (m_Data == null) return;
            if(m_Buf != null)
            {
                _saveData(m_Buf);
                m_Buf = null;
            }
            m_Data.Flush();
        }

        /// <summary>
        /// Число записей
        /// </summary>
        public override long RecordsCount
        {
            get
            {
                // Divides the byte length by the entry size, using the open stream or else the
                // file on disk; e.g. 40 bytes with 8-byte entries gives 5, header included.
                if (m_Data != null) return m_Data.Length / RecordSize;
                FileInfo fi = new FileInfo(m_DataFileName);
                if (fi.Exists) return fi.Length / RecordSize;
                return 0;
            }
        }

        private void _saveData(CommunicationData data)
        {
            // Id 0 is never written, so Add calls with commId 0 are dropped.
            if (data.Comm_Id == 0) return;
            // Example: 2 terms without Values2 take 8 + 2*8 = 24 bytes; with Values2 they take 8 +
            // 2*12 = 32.
            List<byte> res = new List<byte>((data.ItemIds.Count + 1) * RecordSize);
            res.AddRange(BitConverter.GetBytes(0));
            res.AddRange(BitConverter.GetBytes(data.Comm_Id));
            for(int i = 0; i < data.ItemIds.Count; i++)
            {
                res.AddRange(BitConverter.GetBytes(data.ItemIds[i]));
                res.AddRange(BitConverter.GetBytes(data.Values[i]));
                if (m_UseValues2) res.AddRange(BitConverter.GetBytes(data.Values2[i]));
            }
            WriteKeyData(data.Comm_Id, res.ToArray());
        }
        private bool _restoreData(CommunicationData res, byte[] data)
        {
            if (data.Length < 8) return false;
            int pos = 0;
            // A blob whose first int is not the zero marker is rejected, and LoadData then returns
            // null.
            if (BitConverter.ToInt32(data, pos) != 0) return false;
            pos += 4;
            res.Comm_Id = BitConverter.ToInt32(data, pos);
            pos += 4;
            // Reads entries while at least 8 bytes remain; a shorter tail is ignored.
            while (pos + 8 <= data.Length) 
            {
                res.ItemIds.Add(BitConverter.ToInt32(data, pos));
                pos += 4;
                res.Values.Add(BitConverter.ToInt32(data, pos));
                pos += 4;
                if (m_UseValues2)
                {
                    res.Values2.Add(BitConverter.ToInt32(data, pos));
                    pos += 4;
                }
            }
            return true;
        }

        public void Add(int commId, int termId, int termIndex, int altValue = 0)
        {
            if(m_Buf != null)
            {
                // A run of calls with the same id keeps appending to the buffer, and switching ids
                // writes out the previous run first.
                if(m_Buf.Comm_Id == commId)
                {
                    m_Buf.ItemIds.Add(termId);
                    m_Buf.Values.Add(termIndex);
                    if(m_UseValues2)
                        m_Buf.Values2.Add(altValue);
                    return;
                }
                else _saveData(m_Buf);
            }
            m_Buf = new CommunicationData();
            m_Buf.Comm_Id = commId;
            m_Buf.ItemIds.Add(termId);
            m_Buf.Values.Add(termIndex);
            if (m_UseValues2) m_Buf.Values2.Add(altValue);
        }
        CommunicationData m_Buf;

        public CommunicationData LoadData(int commId)
        {
            byte[] data = ReadKeyData(commId);
            if (data == null) return null;
            CommunicationData res = new CommunicationData();
            if(!_restoreData(res, data)) return null;
            // Rejects a blob found under this key whose header names a different id.
            if (res.Comm_Id != commId) return null;
            return res;
        }

        public void UploadData(CommunicationData data)
        {
            // Writes the given data directly, without touching or flushing m_Buf.
            if (data == null || data.Comm_Id == 0) return;
            _saveData(data);
        }
    }
    /// <summary>
    /// Все термины по одной коммуникации
    /// </summary>
    public class CommunicationData
    {
        /// <summary>
        /// Идентификатор коммуникации
        /// </summary>
        public int Comm_Id;

        /// <summary>
        /// Ключи по терминам
        /// </summary>
        public List<int> ItemIds = new List<int>();

        /// <summary>
        /// Индекс термина (ssss ffffff) ssss - формат {@link IndexConst}, fff - число слов
        /// </summary>
        public List<int> Values = new List<int>();

        /// <summary>
        /// Альтернативное значение
        /// </summary>
        public List<int> Values2 = new List<int>();
    }
}
