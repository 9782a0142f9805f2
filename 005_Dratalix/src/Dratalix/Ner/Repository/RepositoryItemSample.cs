/*
 * Stores one usage example of an entity: a window of text around an occurrence, with the
 * occurrence bounds given relative to that window. The constructor cuts up to Context characters
 * on each side of the occurrence. Serialize packs a list of samples into one samples XML element
 * with an s child per sample, holding its bounds, its essential flag and its window text.
 * Deserialize reads that string back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Ner.Repository
{
    /// <summary>
    /// Пример употребления сущности: фрагмент текста с вхождением и небольшим контекстом
    /// </summary>
    public class RepositoryItemSample
    {
        /// <summary>
        /// Number of characters of context kept on each side of the occurrence, fewer at the edges
        /// of the text.
        /// </summary>
        const int Context = 30;

        /// <summary>
        /// Фрагмент текста
        /// </summary>
        public string Text;
        /// <summary>
        /// Позиция вхождения внутри фрагмента
        /// </summary>
        public int BeginChar;
        /// <summary>
        /// Inclusive end, relative to Text.
        /// </summary>
        public int EndChar;
        /// <summary>
        /// Вхождение существенно для сущности
        /// </summary>
        public bool Essential;

        /// <summary>
        /// Used by Deserialize, which fills the fields directly.
        /// </summary>
        public RepositoryItemSample()
        {
        }

        /// <param name="text">Весь текст</param>
        /// <param name="begin">Начало вхождения</param>
        /// <param name="end">Конец вхождения (включительно)</param>
        /// <param name="essential">Вхождение существенно</param>
        public RepositoryItemSample(string text, int begin, int end, bool essential)
        {
            // Example: for text of length 100, begin 50 and end 55 give b 20 and e 85, so Text has
            // 66 characters, BeginChar is 30 and EndChar is 35. Begin 10 gives b 0, so no context
            // is cut on the left.
            int b = Math.Max(0, begin - Context), e = Math.Min(text.Length - 1, end + Context);
            this.Text = text.Substring(b, e - b + 1);
            this.BeginChar = begin - b;
            this.EndChar = end - b;
            this.Essential = essential;
        }

        public override string ToString()
        {
            return this.Text;
        }

        /// <summary>
        /// Список примеров в строку
        /// </summary>
        public static string Serialize(List<RepositoryItemSample> samples)
        {
            // A null or empty list gives null, which Deserialize turns back into null.
            if (samples == null || samples.Count == 0) return null;
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                xml.WriteStartElement("samples");
                foreach (RepositoryItemSample s in samples)
                {
                    xml.WriteStartElement("s");
                    xml.WriteAttributeString("b", s.BeginChar.ToString());
                    xml.WriteAttributeString("e", s.EndChar.ToString());
                    // Written only when true. Deserialize checks only whether the attribute is
                    // present.
                    if (s.Essential) xml.WriteAttributeString("ess", "true");
                    // Written as element content, which XmlWriter escapes.
                    xml.WriteString(s.Text);
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Восстановить список из строки Serialize (null - нет примеров)
        /// </summary>
        public static List<RepositoryItemSample> Deserialize(string str)
        {
            // Empty input gives null. Malformed XML or a bad number raises the exception from
            // LoadXml or int.Parse.
            if (string.IsNullOrEmpty(str)) return null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(str);
            List<RepositoryItemSample> res = new List<RepositoryItemSample>();
            // Every child of the root is read as a sample element with b and e attributes.
            foreach (XmlNode x in doc.DocumentElement.ChildNodes)
                res.Add(new RepositoryItemSample()
                {
                    Text = x.InnerText,
                    BeginChar = int.Parse(x.Attributes["b"].Value),
                    EndChar = int.Parse(x.Attributes["e"].Value),
                    Essential = x.Attributes["ess"] != null
                });
            return res;
        }
    }
}
