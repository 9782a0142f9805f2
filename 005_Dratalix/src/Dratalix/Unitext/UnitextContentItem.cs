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

        internal void SetContent(UnitextItem content)
        {
            this.Content = content;
            if (content != null)
                content.Parent = this;
        }

        public override bool IsWhitespaces
        {
            get { return this.Content == null || this.Content.IsWhitespaces; }
        }

        internal override IEnumerable<UnitextItem> GetChildren()
        {
            yield return this.Content;
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            if (this.Content != null)
                this.Content.GetPlaintext(res, pars);
        }

        protected override void WriteXmlContent(XmlWriter xml)
        {
            if (this.Content != null)
                this.Content.GetXml(xml);
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            foreach (XmlNode x in xml.ChildNodes)
            {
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
            this.IsFooter = UnitextItem.GetAttr(xml, "footer") == "true";
        }

        public override string ToString()
        {
            return this.IsFooter ? "Footer" : "Header";
        }
    }

    /// <summary>
    /// Секция страниц документа с колонтитулами
    /// </summary>
    public class UnitextPagesection : UnitextItem
    {
        /// <summary>
        /// Колонтитулы
        /// </summary>
        public List<UnitextPagesectionItem> Items = new List<UnitextPagesectionItem>();

        internal override string XmlName
        {
            get { return "pagesection"; }
        }

        internal override IEnumerable<UnitextItem> GetChildren()
        {
            return this.Items;
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            foreach (UnitextPagesectionItem it in this.Items)
            {
                it.GetPlaintext(res, pars);
            }
        }

        protected override void WriteXmlContent(XmlWriter xml)
        {
            foreach (UnitextPagesectionItem it in this.Items)
            {
                it.GetXml(xml);
            }
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            foreach (XmlNode x in xml.ChildNodes)
            {
                if (UnitextItem.CreateFromXml(x, this) is UnitextPagesectionItem it)
                    this.Items.Add(it);
            }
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
                UnitextItem.BreakLine(res);
                it.GetPlaintext(res, pars);
            }
        }

        protected override void WriteXmlContent(XmlWriter xml)
        {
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
