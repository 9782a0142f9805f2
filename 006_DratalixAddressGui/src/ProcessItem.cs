/*
 * Holds one input address line and its parse result, keeping the full result out of memory by
 * appending it as XML to the stream given at construction. Process parses AddressText through
 * AddressService unless a result is passed in. It then copies the summary fields shown to the user
 * (normalized text, Coef, Alpha2, GAR path, timing), serializes the result and writes it at the
 * stream's end. GetResult later reads that byte range back and deserializes a new TextAddress from
 * it, returning null until Process has run.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace Dratalix.Address.Gui
{
    public class ProcessItem
    {
        /// <summary>
        /// Storage for serialized results; m_Begin and m_Len mark this item's bytes in it, and
        /// m_Len stays 0 until Process writes.
        /// </summary>
        Stream m_Stream;
        long m_Begin;
        long m_Len = 0;
        public string AddressText;
        public int Coef = 0;
        public string Normal;
        public string GarFullpath;
        public string Alpha2;
        public bool Latin;
        public bool UsePrevAddress;
        public List<string> SourceFields = new List<string>();
        public List<ProcessItem> EqualItems = new List<ProcessItem>();
        public int Millisecs;
        public int ReadCount;

        public ProcessItem(Stream str)
        {
            this.m_Stream = str;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Coef, AddressText ?? "?");
        }

        /// <summary>
        /// When res is supplied, parsing is skipped and that result is summarized and stored as is;
        /// pars then only decides UsePrevAddress.
        /// </summary>
        public TextAddress Process(TextAddress res = null, Dratalix.Address.ProcessTextParams pars = null)
        {
            if (res == null)
                res = Dratalix.Address.AddressService.ProcessSingleAddressText(AddressText, pars);
            Normal = res.GetFullPath(",  ");
            Coef = res.Coef;
            Alpha2 = res.Alpha2;
            Latin = false;
            if (pars != null && pars.PrevAddress != null)
                UsePrevAddress = true;
            // Letters with a code below 128 are counted in ru and all other letters in en; Latin
            // becomes true when ru is above 3 and above en, so "Main St" (6 such letters, 0
            // others) sets it.
            int ru = 0;
            int en = 0;
            if (AddressText != null)
            {
                foreach (char ch in AddressText)
                {
                    if (char.IsLetter(ch))
                    {
                        if (ch < 128)
                            ru++;
                        else
                            en++;
                    }
                }
            }
            if (ru > 3 && ru > en)
                Latin = true;
            if (res.SecondAddress != null)
            {
                // With a second address the coefficient is the integer mean of both, e.g. 80 and
                // 61 give 70, and Normal gets the second path on a new line.
                Coef = (res.Coef + res.SecondAddress.Coef) / 2;
                Normal = string.Format("{0}; \r\n{1}", Normal, res.SecondAddress.GetFullPath(", "));
            }
            GarFullpath = null;
            // With neither a GAR index path nor a server URI, no GAR path is filled and Coef goes
            // back to the first address's own value, dropping the mean taken above.
            if (Dratalix.Address.AddressService.GetGarIndexPath() == null && Dratalix.Address.AddressService.GetServerUri() == null)
                Coef = res.Coef;
            else if (res != null)
            {
                // Walks items from last to first and takes the first GAR object of the last item
                // that has any.
                for (int i = res.Items.Count - 1; i >= 0; i--)
                {
                    if (res.Items[i].Gars.Count > 0)
                    {
                        GarFullpath = res.Items[i].Gars[0].GetFullPath(", ", false, res);
                        break;
                    }
                }
                if (res.SecondAddress != null)
                {
                    for (int i = res.SecondAddress.Items.Count - 1; i >= 0; i--)
                    {
                        if (res.SecondAddress.Items[i].Gars.Count > 0)
                        {
                            // A "?" keeps the second address's GAR path on its own line when the
                            // first address had none.
                            if (GarFullpath == null)
                                GarFullpath = "?";
                            GarFullpath = string.Format("{0} \r\n{1}", GarFullpath, res.SecondAddress.Items[i].Gars[0].GetFullPath(", ", false, res));
                            break;
                        }
                    }
                }
            }
            Millisecs = res.Milliseconds;
            ReadCount = res.ReadCount;
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(sb))
            {
                res.Serialize(xml, null);
            }
            // Cuts everything up to the first '>' within the first 100 characters, which with
            // XmlWriter defaults is the XML declaration, so the stored text starts at the root
            // element.
            for (int i = 0; i < 100; i++)
            {
                if (sb[i] == '>')
                {
                    sb.Remove(0, i + 1);
                    break;
                }
            }
            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
            // The result is appended at the stream's end, and m_Begin and m_Len record that range so
            // GetResult can seek back and read exactly these bytes.
            m_Stream.Seek(0, SeekOrigin.End);
            m_Begin = m_Stream.Position;
            m_Stream.Write(data, 0, data.Length);
            m_Len = data.Length;
            return res;
        }

        public TextAddress GetResult()
        {
            // Zero length means Process has stored nothing for this item.
            if (m_Len == 0)
                return null;
            byte[] data = new byte[m_Len];
            m_Stream.Position = m_Begin;
            m_Stream.Read(data, 0, data.Length);
            string src = Encoding.UTF8.GetString(data);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(src);
            TextAddress ta = new TextAddress();
            ta.Deserialize(doc.DocumentElement);
            return ta;
        }
    }
}
