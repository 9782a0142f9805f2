/*
 * Holds the result of extracting an address from text: items from top to bottom with their bound
 * GAR objects, extra parameters, a quality coefficient, country code, the first error message,
 * counters and an optional second address. Serialize writes an XML element with attributes for the
 * scalar fields and child item, param and nested second elements. Deserialize reads that form back
 * into the object.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Dratalix.Address
{
    /// <summary>
    /// Адрес, выделенный из текста
    /// </summary>
    public class TextAddress
    {
        /// <summary>
        /// Элементы адреса сверху вниз
        /// </summary>
        public List<AddrObject> Items = new List<AddrObject>();
        /// <summary>
        /// Дополнительные элементы (может быть null)
        /// </summary>
        public List<AddrObject> AdditionalItems;
        /// <summary>
        /// The parser stores the postcode under Zip and unmatched names under Freehand.
        /// </summary>
        public Dictionary<ParamType, string> Params = new Dictionary<ParamType, string>();
        /// <summary>
        /// Коэффициент качества 0..100 (100 - все элементы привязаны к ГАР)
        /// </summary>
        public int Coef;
        /// <summary>
        /// Код страны (ISO alpha-2)
        /// </summary>
        public string Alpha2;
        /// <summary>
        /// The first problem found while parsing, or null.
        /// </summary>
        public string ErrorMessage;
        /// <summary>
        /// Второй адрес в том же тексте
        /// </summary>
        public TextAddress SecondAddress;
        public int Milliseconds;
        /// <summary>
        /// Сколько объектов индекса просмотрено
        /// </summary>
        public int ReadCount;

        public AddrObject LastItem
        {
            // Null when there are no items.
            get { return this.Items.Count > 0 ? this.Items[this.Items.Count - 1] : null; }
        }

        /// <summary>
        /// Самый нижний элемент, привязанный к ГАР
        /// </summary>
        public AddrObject LastItemWithGar
        {
            get
            {
                // Walks from the bottom up; items that were not bound have empty Gars.
                for (int i = this.Items.Count - 1; i >= 0; i--)
                    if (this.Items[i].Gars.Count > 0)
                        return this.Items[i];
                return null;
            }
        }

        public AddrObject FindItemByLevel(AddrLevel lev)
        {
            // The first match from the top, or null.
            return this.Items.Find(it => it.Level == lev);
        }

        /// <summary>
        /// Нормализованный адрес: элементы (или их объекты ГАР) через разделитель
        /// </summary>
        public string GetFullPath(string delim)
        {
            // A bound item shows its first GAR object, except a country, which keeps its own text;
            // unbound items show their own ToString.
            List<string> res = new List<string>();
            foreach (AddrObject it in this.Items)
                res.Add(it.Gars.Count > 0 && it.Level != AddrLevel.Country ? it.Gars[0].ToString() : it.ToString());
            return string.Join(delim, res.ToArray());
        }

        /// <summary>
        /// The default tag is "address"; a second address is written recursively inside with tag
        /// "second", and Deserialize reads that tag back.
        /// </summary>
        public void Serialize(XmlWriter xml, string tag = null)
        {
            xml.WriteStartElement(tag ?? "address");
            xml.WriteAttributeString("coef", this.Coef.ToString());
            if (this.Alpha2 != null)
                xml.WriteAttributeString("alpha2", this.Alpha2);
            if (this.ErrorMessage != null)
                xml.WriteAttributeString("msg", this.ErrorMessage);
            xml.WriteAttributeString("ms", this.Milliseconds.ToString());
            xml.WriteAttributeString("reads", this.ReadCount.ToString());
            foreach (AddrObject it in this.Items)
            {
                xml.WriteStartElement("item");
                xml.WriteAttributeString("level", it.Level.ToString());
                if (it.Typ != null)
                    xml.WriteAttributeString("typ", it.Typ);
                xml.WriteAttributeString("text", it.Text ?? "");
                foreach (GarObject g in it.Gars)
                    g.Serialize(xml);
                xml.WriteEndElement();
            }
            foreach (var kp in this.Params)
            {
                xml.WriteStartElement("param");
                xml.WriteAttributeString("typ", kp.Key.ToString());
                xml.WriteString(kp.Value ?? "");
                xml.WriteEndElement();
            }
            if (this.SecondAddress != null)
                this.SecondAddress.Serialize(xml, "second");
            xml.WriteEndElement();
        }

        public void Deserialize(XmlElement xml)
        {
            // TryParse leaves 0 when the attribute is missing or not a number.
            int.TryParse(xml.GetAttribute("coef"), out this.Coef);
            // HasAttribute keeps null distinct from an empty string, because GetAttribute returns
            // "" for a missing attribute.
            this.Alpha2 = xml.HasAttribute("alpha2") ? xml.GetAttribute("alpha2") : null;
            this.ErrorMessage = xml.HasAttribute("msg") ? xml.GetAttribute("msg") : null;
            int.TryParse(xml.GetAttribute("ms"), out this.Milliseconds);
            int.TryParse(xml.GetAttribute("reads"), out this.ReadCount);
            // Items and parameters are added to what the object already holds, so it should be
            // new.
            foreach (XmlNode x in xml.ChildNodes)
            {
                XmlElement xe = x as XmlElement;
                if (xe == null)
                    continue;
                if (xe.LocalName == "item")
                {
                    AddrObject it = new AddrObject();
                    // Enum.Parse throws when the level name is unknown.
                    it.Level = (AddrLevel)Enum.Parse(typeof(AddrLevel), xe.GetAttribute("level"));
                    it.Typ = xe.HasAttribute("typ") ? xe.GetAttribute("typ") : null;
                    it.Text = xe.GetAttribute("text");
                    // Every child element of an item is read as a GarObject.
                    foreach (XmlNode xg in xe.ChildNodes)
                        if (xg is XmlElement)
                            it.Gars.Add(GarObject.Deserialize(xg as XmlElement));
                    this.Items.Add(it);
                }
                else if (xe.LocalName == "param")
                    this.Params[(ParamType)Enum.Parse(typeof(ParamType), xe.GetAttribute("typ"))] = xe.InnerText;
                else if (xe.LocalName == "second")
                {
                    this.SecondAddress = new TextAddress();
                    this.SecondAddress.Deserialize(xe);
                }
            }
        }
    }
}
