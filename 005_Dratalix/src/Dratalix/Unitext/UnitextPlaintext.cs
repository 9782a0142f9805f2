/*
 * A run of text with an optional superscript or subscript type and the word rectangles it came
 * from. In XML the rectangles are stored as "page.index" references in the layout attribute;
 * FromXml keeps that string in LayoutRefs until the owning document has loaded its pages and
 * resolves it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Фрагмент плоского текста
    /// </summary>
    public class UnitextPlaintext : UnitextItem
    {
        /// <summary>
        /// Текст
        /// </summary>
        public string Text;
        /// <summary>
        /// Тип (верхний или нижний индекс)
        /// </summary>
        public UnitextPlaintextType Typ = UnitextPlaintextType.Undefined;
        /// <summary>
        /// Прямоугольники слов на страницах, из которых получен текст (может быть null)
        /// </summary>
        public List<UnilayRectangle> Layout;

        internal override string XmlName
        {
            get { return "text"; }
        }

        public override bool IsWhitespaces
        {
            // Null and empty text also count as whitespace.
            get { return string.IsNullOrWhiteSpace(this.Text); }
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            res.Append(this.Text);
        }

        protected override void WriteXmlAttrs(XmlWriter xml)
        {
            if (this.Typ != UnitextPlaintextType.Undefined)
                xml.WriteAttributeString("typ", this.Typ.ToString().ToLower());
            if (this.Layout != null && this.Layout.Count > 0)
            {
                // ссылки на прямоугольники: номер_страницы.индекс_прямоугольника
                StringBuilder tmp = new StringBuilder();
                foreach (UnilayRectangle r in this.Layout)
                {
                    // Rectangles without a page cannot be referenced and are left out; if all are
                    // left out, an empty layout attribute is still written.
                    if (r.Page == null)
                        continue;
                    if (tmp.Length > 0)
                        tmp.Append(' ');
                    // The index is the rectangle's position in its page's Rects, e.g. the third
                    // rectangle of page 5 gives "5.2".
                    tmp.AppendFormat("{0}.{1}", r.Page.Number, r.Page.Rects.IndexOf(r));
                }
                xml.WriteAttributeString("layout", tmp.ToString());
            }
        }

        protected override void WriteXmlContent(XmlWriter xml)
        {
            xml.WriteString(this.Text ?? "");
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            // InnerText reads the text back, so null text written as "" returns as "".
            this.Text = xml.InnerText;
            string typ = UnitextItem.GetAttr(xml, "typ");
            UnitextPlaintextType ty;
            if (typ != null && Enum.TryParse(typ, true, out ty))
                this.Typ = ty;
            this.LayoutRefs = UnitextItem.GetAttr(xml, "layout");
        }

        /// <summary>
        /// Ссылки на прямоугольники из XML (разрешаются документом после чтения страниц)
        /// </summary>
        internal string LayoutRefs;

        public override string ToString()
        {
            string txt = (this.Text ?? "").Replace("\r", " ").Replace('\n', ' ').Replace('\t', ' ');
            // Long text is cut to 100 characters plus "..."; line breaks and tabs are already
            // spaces, so "\r\n" shows as two spaces.
            if (txt.Length > 100)
                txt = txt.Substring(0, 100) + "...";
            return this.Typ == UnitextPlaintextType.Undefined ? txt : string.Format("{0}: {1}", this.Typ, txt);
        }
    }

    /// <summary>
    /// Тип фрагмента текста
    /// </summary>
    public enum UnitextPlaintextType
    {
        /// <summary>
        /// Default type; no typ attribute is written for it.
        /// </summary>
        Undefined,
        /// <summary>
        /// Верхний индекс
        /// </summary>
        Sup,
        /// <summary>
        /// Нижний индекс
        /// </summary>
        Sub,
    }
}
