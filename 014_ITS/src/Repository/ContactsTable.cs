/*
 * Keeps sender-recipient contact records in the "contacts" key table, each under a sequential
 * integer key. Records are packed into bytes by GetBytes and read back by Restore in the same
 * field order. Reading all contacts is a cursor scan: BeginFetchAllContacts sets the start, then
 * repeated FetchContacts calls return batches until null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EP.Repository;

namespace ITS.Repository
{
    /// <summary>
    /// Репозитарий ассоциации отправитель-получатель
    /// </summary>
    public class ContactsTable : KeyBaseTable
    {
        internal ContactsTable(IRepository index) : base(index, "contacts")
        {
        }

        /// <summary>
        /// The layout is FromId, ToId, the date as written by BaseTable, then Value and IsCall, in
        /// machine byte order. Restore must read the fields in exactly this order.
        /// </summary>
        static byte[] GetBytes(Contact c)
        {
            List<byte> data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(c.FromId));
            data.AddRange(BitConverter.GetBytes(c.ToId));
            BaseTable.GetBytesForDate(data, c.Date);
            data.AddRange(BitConverter.GetBytes(c.Value));
            data.AddRange(BitConverter.GetBytes(c.IsCall));
            return data.ToArray();
        }

        bool Restore(Contact c, byte[] data)
        {
            int ii = 0;
            c.FromId = BitConverter.ToInt32(data, ii);
            ii += 4;
            c.ToId = BitConverter.ToInt32(data, ii);
            ii += 4;
            // A record whose date cannot be read is rejected, so it never reaches the caller.
            DateTime? d = BaseTable.ToDate(data, ref ii);
            if (d == null)
                return false;
            c.Date = d.Value;
            c.Value = BitConverter.ToInt32(data, ii);
            ii += 4;
            c.IsCall = BitConverter.ToBoolean(data, ii);
            ii++;
            return true;
        }

        /// <summary>
        /// Сохранить в индексе запись
        /// </summary>
        /// <param name="con">контакт</param>
        public void Save(Contact con)
        {
            // The key is one past the current maximum, and the assigned id is written back onto
            // the contact.
            int id = GetMaxKey() + 1;
            con.Id = id;
            WriteKeyData(id, GetBytes(con));
        }

        /// <summary>
        /// Holds the last key handed out. It is shared by all fetches, so one instance supports one
        /// scan at a time.
        /// </summary>
        int m_FetchLastId;

        /// <summary>
        /// Начать сканирование всех контактов
        /// </summary>
        /// <param name="id">с какого идентификатора</param>
        public void BeginFetchAllContacts(int id = 0)
        {
            // Negative start ids are clamped to 0, so the first fetch begins at key 1.
            if (id < 0)
                id = 0;
            m_FetchLastId = id;
        }

        /// <summary>
        /// Получить очередные контакты
        /// </summary>
        /// <param name="maxCount">максимальное число</param>
        /// <returns>прочитанные контакты</returns>
        public List<Contact> FetchContacts(int maxCount = 1000)
        {
            m_FetchLastId++;
            // Null marks the end of the scan. An empty list does not, as the next step shows.
            if (m_FetchLastId > GetMaxKey())
                return null;
            Dictionary<int, byte[]> res = ReadKeysData(m_FetchLastId, maxCount, 10000000);
            List<Contact> conts = new List<Contact>();
            if (res == null)
            {
                // When nothing is read, the cursor skips the whole window and returns an empty
                // list. For example, from cursor 0 it reads from key 1, moves to 1+1000-1=1000,
                // and the next call starts at 1001.
                m_FetchLastId += maxCount - 1;
                return conts;
            }
            foreach (KeyValuePair<int, byte[]> r in res)
            {
                Contact c = new Contact();
                c.Id = r.Key;
                if (Restore(c, r.Value))
                    conts.Add(c);
                // The cursor advances even past records that fail Restore, so they are skipped
                // rather than retried.
                m_FetchLastId = r.Key;
            }
            return conts;
        }
    }
}
