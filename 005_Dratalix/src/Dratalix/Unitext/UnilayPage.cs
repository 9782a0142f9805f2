/*
 * Holds word layout for a page: its size, an optional page image, and word rectangles with
 * coordinates, text, line number, flags and OCR quality. GetXml and FromXml round-trip a page as a
 * "page" element with "rect" children. Default values are left out when writing, and FromXml
 * restores those defaults when reading. Each rectangle refers back to its page.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Dratalix.Util;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Страница с расположением слов (для PDF, картинок)
    /// </summary>
    public class UnilayPage
    {
        /// <summary>
        /// Номер страницы (с 1)
        /// </summary>
        public int Number;
        /// <summary>
        /// Размеры страницы (в единицах координат прямоугольников)
        /// </summary>
        public int Width;
        /// <summary>
        /// Same units as Width; PdfReader fills both by rounding the PDF page size.
        /// </summary>
        public int Height;
        /// <summary>
        /// Картинка страницы (может быть null)
        /// </summary>
        public byte[] ImageContent;
        /// <summary>
        /// Прямоугольники слов
        /// </summary>
        public List<UnilayRectangle> Rects = new List<UnilayRectangle>();

        /// <summary>
        /// Coordinates are formatted with OutDouble, and images are stored inline as Base64
        /// attributes. A rectangle's text becomes the element content, so a null Text writes an
        /// empty element.
        /// </summary>
        internal void GetXml(XmlWriter xml)
        {
            xml.WriteStartElement("page");
            xml.WriteAttributeString("num", this.Number.ToString());
            xml.WriteAttributeString("width", this.Width.ToString());
            xml.WriteAttributeString("height", this.Height.ToString());
            if (this.ImageContent != null)
                xml.WriteAttributeString("image", Convert.ToBase64String(this.ImageContent));
            foreach (UnilayRectangle r in this.Rects)
            {
                xml.WriteStartElement("rect");
                xml.WriteAttributeString("l", r.Left.OutDouble());
                xml.WriteAttributeString("t", r.Top.OutDouble());
                xml.WriteAttributeString("r", r.Right.OutDouble());
                xml.WriteAttributeString("b", r.Bottom.OutDouble());
                if (r.LineNumber > 0)
                    xml.WriteAttributeString("line", r.LineNumber.ToString());
                if (r.NoWhitespaceBefore)
                    xml.WriteAttributeString("nows", "true");
                if (r.Ignored)
                    xml.WriteAttributeString("ignored", "true");
                // The enum name is written in lowercase; FromXml parses it case-insensitively.
                if (r.Quality != UnilayOcrQuality.Unknown)
                    xml.WriteAttributeString("quality", r.Quality.ToString().ToLower());
                if (r.ImageContent != null)
                    xml.WriteAttributeString("image", Convert.ToBase64String(r.ImageContent));
                if (r.Text != null)
                    xml.WriteString(r.Text);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Rectangles are appended to the existing Rects list, not replacing it, and child nodes
        /// other than "rect" are skipped.
        /// </summary>
        internal void FromXml(XmlNode xml)
        {
            this.Number = UnitextItem.GetIntAttr(xml, "num");
            this.Width = UnitextItem.GetIntAttr(xml, "width");
            this.Height = UnitextItem.GetIntAttr(xml, "height");
            string img = UnitextItem.GetAttr(xml, "image");
            if (img != null)
                this.ImageContent = Convert.FromBase64String(img);
            foreach (XmlNode x in xml.ChildNodes)
            {
                if (x.LocalName != "rect")
                    continue;
                UnilayRectangle r = new UnilayRectangle() { Page = this };
                // Parsed straight into the fields through MiscHelper.TryParseDouble; its success
                // result is not checked.
                MiscHelper.TryParseDouble(UnitextItem.GetAttr(x, "l"), out r.Left);
                MiscHelper.TryParseDouble(UnitextItem.GetAttr(x, "t"), out r.Top);
                MiscHelper.TryParseDouble(UnitextItem.GetAttr(x, "r"), out r.Right);
                MiscHelper.TryParseDouble(UnitextItem.GetAttr(x, "b"), out r.Bottom);
                r.LineNumber = UnitextItem.GetIntAttr(x, "line");
                r.NoWhitespaceBefore = UnitextItem.GetAttr(x, "nows") == "true";
                r.Ignored = UnitextItem.GetAttr(x, "ignored") == "true";
                UnilayOcrQuality q;
                // A missing quality attribute becomes "", which fails to parse, so Quality stays
                // Unknown.
                if (Enum.TryParse(UnitextItem.GetAttr(x, "quality") ?? "", true, out q))
                    r.Quality = q;
                img = UnitextItem.GetAttr(x, "image");
                if (img != null)
                    r.ImageContent = Convert.FromBase64String(img);
                // Empty element content reads back as null, so a rectangle saved with Text ""
                // returns as one without text.
                r.Text = x.InnerText.Length > 0 ? x.InnerText : null;
                this.Rects.Add(r);
            }
        }

        public override string ToString()
        {
            return string.Format("Page {0}: {1}x{2}", this.Number, this.Width, this.Height);
        }
    }

    /// <summary>
    /// Прямоугольник слова на странице
    /// </summary>
    public class UnilayRectangle
    {
        /// <summary>
        /// PdfReader fills these with Top and Bottom measured down from the page's top edge, so Top
        /// is less than Bottom there.
        /// </summary>
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;
        /// <summary>
        /// Текст (null - область без текста)
        /// </summary>
        public string Text;
        /// <summary>
        /// Не входит в текст документа
        /// </summary>
        public bool Ignored;
        /// <summary>
        /// Картинка области (может быть null)
        /// </summary>
        public byte[] ImageContent;
        /// <summary>
        /// Номер строки на странице (с 1; 0 - не задан, слово выводится с новой строки)
        /// </summary>
        public int LineNumber;
        /// <summary>
        /// Перед словом нет пробела
        /// </summary>
        public bool NoWhitespaceBefore;
        /// <summary>
        /// Качество распознавания
        /// </summary>
        public UnilayOcrQuality Quality = UnilayOcrQuality.Unknown;
        /// <summary>
        /// Страница
        /// </summary>
        public UnilayPage Page;

        public override string ToString()
        {
            // Example output: "10..50 x 100..110: word".
            return string.Format("{0}..{1} x {2}..{3}: {4}", this.Left, this.Right, this.Top, this.Bottom, this.Text);
        }
    }

    /// <summary>
    /// Качество распознавания текста области
    /// </summary>
    public enum UnilayOcrQuality
    {
        /// <summary>
        /// Unknown is the default and is not written to XML. The other values run from best
        /// (Excellent) to worst (Bad).
        /// </summary>
        Unknown,
        Excellent,
        Good,
        Fair,
        Sufficient,
        Bad,
    }
}
