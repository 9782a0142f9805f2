/*
 * Root of a test tree that is read from and written to an XML file; it remembers that file's name
 * and clears the tree-wide change flag after each load or save.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Dratalix.Ner.Testing
{
    /// <summary>
    /// Коллекция тестов (корень дерева), хранится в XML-файле
    /// </summary>
    public class RootTest : Test
    {
        /// <summary>
        /// Файл, из которого коллекция загружена или в который сохранена (null - ещё не сохранялась)
        /// </summary>
        public string SourceFileName { get; private set; }

        public void OpenFromFile(string fileName)
        {
            XmlDocument xml = new XmlDocument();
            // Keeps the whitespace in test texts as written; ReadXml appends expected entities and
            // child tests to any that are already present.
            xml.PreserveWhitespace = true;
            xml.Load(fileName);
            this.ReadXml(xml.DocumentElement);
            this.SourceFileName = fileName;
            this.IsChanged = false;
        }

        public void Save(string fileName)
        {
            // Writes no byte order mark; Entitize writes carriage returns as character references,
            // so line breaks in texts survive a reload.
            XmlWriterSettings ws = new XmlWriterSettings() { Encoding = new UTF8Encoding(false), Indent = true, NewLineHandling = NewLineHandling.Entitize };
            using (XmlWriter xml = XmlWriter.Create(fileName, ws))
            {
                xml.WriteStartElement("tests");
                this.WriteXml(xml);
                xml.WriteEndElement();
            }
            this.SourceFileName = fileName;
            this.IsChanged = false;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Name))
                return this.Name;
            // The display name falls back to the file name without extension, then to a fixed
            // caption for a collection that has never been saved.
            return this.SourceFileName == null ? "Новая коллекция" : Path.GetFileNameWithoutExtension(this.SourceFileName);
        }
    }
}
