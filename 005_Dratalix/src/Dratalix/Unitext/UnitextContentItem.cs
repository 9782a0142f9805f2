/*
 * Defines items that wrap other items. A base class holds a single Content child, and footnote,
 * hyperlink and page-section-item subclasses build on it. There is also a generic owner of a typed
 * item list, and a document block with four named parts. Each type supplies its XmlName and, where
 * needed, extra attributes and FromXml reading. GetChildren exposes nested items for traversal,
 * footnotes render in parentheses in plain text, and a docblock starts each present part on a new
 * line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Элемент-обёртка над одним вложенным элементом
    /// </summary>
    public abstract class UnitextContentItem : UnitextItem
    {
        /// <summary>
        /// Содержимое
        /// </summary>
        public UnitextItem Content;

        /// <summary>
        /// Also sets the content's Parent back-link; null content is allowed and leaves Content
        /// null.
        /// </summary>
        internal void SetContent(UnitextItem content)
        {
            this.Content = content;
            if (content != null)
                content.Parent = this;
        }

        public override bool IsWhitespaces
        {
            // An item with no content counts as whitespace.
            get { return this.Content == null || this.Content.IsWhitespaces; }
        }

        internal override IEnumerable<UnitextItem> GetChildren()
        {
            // Yields exactly one element, which is null when Content is not set.
            yield return this.Content;
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            foreach (XmlNode x in xml.ChildNodes)
            {
                // The first child node that produces a non-null item becomes Content; any later
                // children are ignored.
                if (this.Content == null)
                    this.Content = UnitextItem.CreateFromXml(x, this);
            }
        }
    }

    /// <summary>
    /// Сноска (в плоском тексте - в скобках в месте ссылки)
    /// </summary>
    public class UnitextFootnote : UnitextContentItem
    {
        internal override string XmlName
        {
            get { return "footnote"; }
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            // Example: content "see p. 5" is rendered as " (see p. 5)" at the point of reference.
            res.Append(" (");
            base.AddPlaintext(res, pars);
            res.Append(')');
        }

        public override string ToString()
        {
            return "Footnote";
        }
    }

    /// <summary>
    /// Гиперссылка
    /// </summary>
    public class UnitextHyperlink : UnitextContentItem
    {
        /// <summary>
        /// Адрес ссылки
        /// </summary>
        public string Href;

        internal override string XmlName
        {
            get { return "hyperlink"; }
        }

        protected override void WriteXmlAttrs(XmlWriter xml)
        {
            // The attribute is omitted when Href is null.
            if (this.Href != null)
                xml.WriteAttributeString("href", this.Href);
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            this.Href = UnitextItem.GetAttr(xml, "href");
        }

        public override string ToString()
        {
            return "Hyperlink " + (this.Href ?? "");
        }
    }

    /// <summary>
    /// Элемент секции страниц (верхний или нижний колонтитул)
    /// </summary>
    public class UnitextPagesectionItem : UnitextContentItem
    {
        /// <summary>
        /// Нижний колонтитул (иначе верхний)
        /// </summary>
        public bool IsFooter;

        internal override string XmlName
        {
            get { return "pagesectionitem"; }
        }

        /// <summary>
        /// Headers and footers count as blocks, unlike the other content wrappers here.
        /// </summary>
        internal override bool IsBlock
        {
            get { return true; }
        }

        protected override void WriteXmlAttrs(XmlWriter xml)
        {
            if (this.IsFooter)
                xml.WriteAttributeString("footer", "true");
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            // Only the exact string "true" marks a footer; anything else, or a missing attribute,
            // means header.
            this.IsFooter = UnitextItem.GetAttr(xml, "footer") == "true";
        }

        public override string ToString()
        {
            return this.IsFooter ? "Footer" : "Header";
        }
    }

    /// <summary>
    /// Элемент со списком однотипных вложенных элементов
    /// </summary>
    public abstract class UnitextItemsOwner<T> : UnitextItem where T : UnitextItem
    {
        /// <summary>
        /// Вложенные элементы
        /// </summary>
        public List<T> Items = new List<T>();

        internal override IEnumerable<UnitextItem> GetChildren()
        {
            return this.Items;
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            foreach (XmlNode x in xml.ChildNodes)
            {
                // Children that are not of type T, and null results, are dropped silently.
                if (UnitextItem.CreateFromXml(x, this) is T it)
                    this.Items.Add(it);
            }
        }
    }

    /// <summary>
    /// Секция страниц документа с колонтитулами (Items)
    /// </summary>
    public class UnitextPagesection : UnitextItemsOwner<UnitextPagesectionItem>
    {
        internal override string XmlName
        {
            get { return "pagesection"; }
        }

        public override string ToString()
        {
            return string.Format("Page section ({0})", this.Items.Count);
        }
    }

    /// <summary>
    /// Блок документа из заголовочной части, тела, заключительной части и приложений
    /// </summary>
    public class UnitextDocblock : UnitextItem
    {
        /// <summary>
        /// Any of the four parts may be null.
        /// </summary>
        public UnitextItem Head;
        public UnitextItem Body;
        public UnitextItem Tail;
        public UnitextItem Appendix;

        internal override string XmlName
        {
            get { return "docblock"; }
        }

        internal override bool IsBlock
        {
            get { return true; }
        }

        internal override IEnumerable<UnitextItem> GetChildren()
        {
            // Always yields all four parts in this order, including nulls; AddPlaintext skips the
            // null ones.
            yield return this.Head;
            yield return this.Body;
            yield return this.Tail;
            yield return this.Appendix;
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            foreach (UnitextItem it in this.GetChildren())
            {
                if (it == null)
                    continue;
                // A line break before each present part makes head, body, tail and appendix start
                // on separate lines.
                UnitextItem.BreakLine(res);
                it.GetPlaintext(res, pars);
            }
        }

        protected override void WriteXmlContent(XmlWriter xml)
        {
            // Each part is written inside its own named element, and FromXml reads it back through
            // ReadWrapped using the same names.
            UnitextItem.WriteWrapped(xml, "head", this.Head);
            UnitextItem.WriteWrapped(xml, "body", this.Body);
            UnitextItem.WriteWrapped(xml, "tail", this.Tail);
            UnitextItem.WriteWrapped(xml, "appendix", this.Appendix);
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            this.Head = this.ReadWrapped(xml, "head");
            this.Body = this.ReadWrapped(xml, "body");
            this.Tail = this.ReadWrapped(xml, "tail");
            this.Appendix = this.ReadWrapped(xml, "appendix");
        }

        public override string ToString()
        {
            return "Docblock";
        }
    }
}
