/*
 * Holds one loaded person record (attributes, external identifiers, department identifiers,
 * expired flag and photo bytes) and turns it into a "person" XML element and back. Serialize
 * writes every non-empty part as a child element. Deserialize reads those children back and also
 * accepts alias names for the identifiers. Attributes go through AddAttr, so empty or repeated
 * values are dropped when read.
 */
using System;
using System.Collections.Generic;
using ITS.Internal;

namespace ITS.Load
{
    /// <summary>
    /// Загруженный объект "персона"
    /// </summary>
    public class PersonLoad : PersonBase, ILoadObject
    {
        /// <summary>
        /// Тэг
        /// </summary>
        public static string XML_NAME = "person";
        /// <summary>
        /// Внешние идентификаторы подразделения
        /// </summary>
        public List<string> DepIdentities = new List<string>();
        /// <summary>
        /// Фотография
        /// </summary>
        public byte[] Photo;

        /// <summary>
        /// Получить имя файла
        /// </summary>
        public string GetDatFileName()
        {
            // The name is "staff_" plus the current date as formatted by DataArchive.ToStringDate,
            // so it uses no instance data and changes only with the clock.
            return string.Format("{0}_{1}", "staff", DataArchive.ToStringDate(DateTime.Now));
        }

        /// <summary>
        /// Сериализовать в Xml
        /// </summary>
        public void Serialize(System.Xml.XmlWriter xml)
        {
            xml.WriteStartElement(PersonLoad.XML_NAME);
            // Each attribute becomes an empty "attr" element carrying name and val, and
            // Deserialize accepts it only when both are present.
            foreach (PersonAttrs a in this.Attrs)
            {
                xml.WriteStartElement("attr");
                xml.WriteAttributeString("name", a.Name);
                xml.WriteAttributeString("val", a.Value);
                xml.WriteEndElement();
            }
            foreach (string e in this.ExternIdentities)
                xml.WriteElementString("extid", e);
            foreach (string e in this.DepIdentities)
                xml.WriteElementString("dep", e);
            // The flag is written only when true, so a missing "expired" element on read leaves
            // IsExpired unchanged.
            if (this.IsExpired)
                xml.WriteElementString("expired", "true");
            // A null photo writes nothing, and a present one is written as Base64 text.
            if (this.Photo != null)
                xml.WriteElementString("photo", Convert.ToBase64String(this.Photo));
            xml.WriteEndElement();
        }

        /// <summary>
        /// Десериализовать из Xml
        /// </summary>
        public void Deserialize(System.Xml.XmlNode xml)
        {
            // Lists are appended to and never cleared, so reading into a filled object adds
            // entries; unknown element names are ignored.
            foreach (System.Xml.XmlNode xa in xml.ChildNodes)
            {
                // "sourceid" and "notesid" are read as external identifiers, and "depsourceid" and
                // "depnotesid" as department identifiers, though Serialize writes only "extid" and
                // "dep".
                if (xa.Name == "attr" && xa.Attributes["name"] != null && xa.Attributes["val"] != null)
                    this.AddAttr(xa.Attributes["name"].Value, xa.Attributes["val"].Value);
                else if (xa.Name == "extid" || xa.Name == "sourceid" || xa.Name == "notesid")
                    this.ExternIdentities.Add(xa.InnerText);
                else if (xa.Name == "dep" || xa.Name == "depsourceid" || xa.Name == "depnotesid")
                    this.DepIdentities.Add(xa.InnerText);
                else if (xa.Name == "expired")
                    this.IsExpired = xa.InnerText == "true";
                else if (xa.Name == "photo")
                    this.Photo = Convert.FromBase64String(xa.InnerText);
            }
        }
    }
}
