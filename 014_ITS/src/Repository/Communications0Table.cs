/*
 * Keeps a queue of communications in the "communications0" key table. Save writes a
 * CommunicationLoad as XML without a declaration, stores its UTF-8 bytes under a new key and
 * returns that key. BeginFetchAllCommunications, followed by repeated FetchCommunications calls,
 * reads the records back in batches, rebuilding each object from its root XML element, until a
 * call returns null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using EP.Repository;
using ITS.Load;

namespace ITS.Repository
{
    /// <summary>
    /// Очередь загруженных, но ещё не проиндексированных коммуникаций (ключи 1..N, данные - XML коммуникации)
    /// </summary>
    class Communications0Table : KeyBaseTable
    {
        internal Communications0Table(IRepository index)
            : base(index, "communications0")
        {
        }

        /// <summary>
        /// Сохранить коммуникацию
        /// </summary>
        /// <returns>Её ключ</returns>
        public int Save(CommunicationLoad com)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
                com.Serialize(xml);
            // The new key is one above the current largest key, so a table whose largest key is 5
            // stores the next communication under 6.
            int key = this.GetMaxKey() + 1;
            this.WriteKeyData(key, Encoding.UTF8.GetBytes(sb.ToString()));
            return key;
        }

        public void BeginFetchAllCommunications()
        {
            this.BeginFetch();
        }

        /// <summary>
        /// Следующие коммуникации по возрастанию ключа; null в конце
        /// </summary>
        public List<CommunicationLoad> FetchCommunications(int maxCount)
        {
            Dictionary<int, byte[]> recs = this.Fetch(maxCount);
            // Null from Fetch is passed on unchanged and tells the caller that the batch loop is
            // over. An empty batch gives an empty list instead.
            if (recs == null) return null;
            List<CommunicationLoad> res = new List<CommunicationLoad>();
            foreach (KeyValuePair<int, byte[]> kp in recs)
            {
                XmlDocument doc = new XmlDocument();
                // Bytes are decoded as UTF-8 to match Save. LoadXml throws on a record that is not
                // well-formed XML, and that exception leaves the method without returning the
                // batch.
                doc.LoadXml(Encoding.UTF8.GetString(kp.Value));
                CommunicationLoad com = new CommunicationLoad();
                com.Deserialize(doc.DocumentElement);
                res.Add(com);
            }
            return res;
        }
    }
}
