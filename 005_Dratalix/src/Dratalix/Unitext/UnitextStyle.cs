using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Стиль (набор атрибутов в духе CSS: font-family, font-size, font-weight, font-style, text-decoration, text-align, name)
    /// </summary>
    public class UnitextStyle
    {
        /// <summary>
        /// Идентификатор стиля в документе
        /// </summary>
        public string Id;
        /// <summary>
        /// Атрибуты
        /// </summary>
        public SortedDictionary<string, string> Attrs = new SortedDictionary<string, string>();

        /// <summary>
        /// Атрибуты в виде строки CSS
        /// </summary>
        public string GetCss()
        {
            StringBuilder res = new StringBuilder();
            foreach (var kp in this.Attrs)
            {
                if (kp.Key != "name")
                    res.AppendFormat("{0}:{1};", kp.Key, kp.Value);
            }
            return res.ToString();
        }

        public void GetXml(XmlWriter xml)
        {
            xml.WriteStartElement("style");
            if (this.Id != null)
                xml.WriteAttributeString("id", this.Id);
            foreach (var kp in this.Attrs)
            {
                xml.WriteAttributeString(kp.Key, kp.Value);
            }
            xml.WriteEndElement();
        }

        public void FromXml(XmlNode xml)
        {
            foreach (XmlAttribute a in xml.Attributes)
            {
                if (a.LocalName == "id")
                    this.Id = a.Value;
                else
                    this.Attrs[a.LocalName] = a.Value;
            }
        }

        public override string ToString()
        {
            string name;
            this.Attrs.TryGetValue("name", out name);
            return string.Format("{0}{1}: {2}", this.Id, name == null ? "" : " " + name, this.GetCss());
        }
    }

    /// <summary>
    /// Фрагмент плоского текста, оформленный стилем
    /// </summary>
    public class UnitextStyledFragment
    {
        /// <summary>
        /// Тип фрагмента
        /// </summary>
        public UnitextStyledFragmentType Typ;
        /// <summary>
        /// Стиль (может быть null)
        /// </summary>
        public UnitextStyle Style;
        public UnitextStyledFragment Parent;
        /// <summary>
        /// Вложенные фрагменты
        /// </summary>
        public List<UnitextStyledFragment> Children = new List<UnitextStyledFragment>();
        /// <summary>
        /// Позиции в плоском тексте (включительно)
        /// </summary>
        public int BeginChar;
        public int EndChar;

        /// <summary>
        /// Добавить вложенный фрагмент
        /// </summary>
        internal UnitextStyledFragment AddChild(UnitextStyledFragmentType typ, UnitextStyle style)
        {
            UnitextStyledFragment res = new UnitextStyledFragment() { Typ = typ, Style = style, Parent = this };
            this.Children.Add(res);
            return res;
        }

        /// <summary>
        /// Сериализовать в XML
        /// </summary>
        /// <param name="xml">куда</param>
        /// <param name="text">плоский текст, к которому относятся позиции (если задан, выводится текст фрагмента)</param>
        /// <param name="outChildren">выводить вложенные фрагменты</param>
        public void GetXml(XmlWriter xml, string text, bool outChildren)
        {
            xml.WriteStartElement("sfrag");
            xml.WriteAttributeString("typ", this.Typ.ToString().ToLower());
            if (this.Style != null)
                xml.WriteAttributeString("style", this.Style.Id);
            xml.WriteAttributeString("b", this.BeginChar.ToString());
            xml.WriteAttributeString("e", this.EndChar.ToString());
            if (text != null && this.BeginChar >= 0 && this.EndChar < text.Length && this.BeginChar <= this.EndChar)
                xml.WriteAttributeString("text", text.Substring(this.BeginChar, this.EndChar + 1 - this.BeginChar));
            if (outChildren)
            {
                foreach (UnitextStyledFragment ch in this.Children)
                {
                    ch.GetXml(xml, text, true);
                }
            }
            xml.WriteEndElement();
        }

        internal void FromXml(XmlNode xml, List<UnitextStyle> styles)
        {
            UnitextStyledFragmentType ty;
            if (Enum.TryParse(UnitextItem.GetAttr(xml, "typ") ?? "", true, out ty))
                this.Typ = ty;
            string sid = UnitextItem.GetAttr(xml, "style");
            this.Style = sid == null ? null : styles.Find(s => s.Id == sid);
            this.BeginChar = UnitextItem.GetIntAttr(xml, "b");
            this.EndChar = UnitextItem.GetIntAttr(xml, "e");
            foreach (XmlNode x in xml.ChildNodes)
            {
                if (x.LocalName == "sfrag")
                    this.AddChild(UnitextStyledFragmentType.Undefined, null).FromXml(x, styles);
            }
        }

        /// <summary>
        /// Сбросить позиции (перед их вычислением)
        /// </summary>
        internal void ResetPositions()
        {
            this.BeginChar = -1;
            this.EndChar = -1;
            foreach (UnitextStyledFragment ch in this.Children)
            {
                ch.ResetPositions();
            }
        }

        /// <summary>
        /// Расширить позиции фрагмента и его владельцев до диапазона
        /// </summary>
        internal void Extend(int begin, int end)
        {
            if (end < begin)
                return;
            for (UnitextStyledFragment fr = this; fr != null; fr = fr.Parent)
            {
                if (fr.BeginChar < 0 || begin < fr.BeginChar)
                    fr.BeginChar = begin;
                if (end > fr.EndChar)
                    fr.EndChar = end;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1}..{2}{3}", this.Typ, this.BeginChar, this.EndChar, this.Style == null ? "" : " " + this.Style.Id);
        }
    }

    /// <summary>
    /// Тип стилевого фрагмента
    /// </summary>
    public enum UnitextStyledFragmentType
    {
        Undefined,
        /// <summary>
        /// Весь документ
        /// </summary>
        Document,
        /// <summary>
        /// Абзац
        /// </summary>
        Paragraph,
        /// <summary>
        /// Фрагмент внутри абзаца
        /// </summary>
        Inline,
        Table,
        Tablecell,
        List,
    }
}
