/*
 * Lists and their items: each item has an optional prefix, content and nested list. In plain text
 * an item becomes its prefix, a space, then its content, with any nested list on its own line. In
 * XML the prefix and content sit in wrapper elements and the nested list is written directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Список (Items - его элементы)
    /// </summary>
    public class UnitextList : UnitextItemsOwner<UnitextListitem>
    {
        internal override string XmlName
        {
            get { return "list"; }
        }

        /// <summary>
        /// As a block the list starts on a new line in GetPlaintext.
        /// </summary>
        internal override bool IsBlock
        {
            get { return true; }
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            base.AddPlaintext(res, pars);
            // Also ends the line after the last item, so text after the list begins on a new line.
            UnitextItem.BreakLine(res);
        }

        public override string ToString()
        {
            return string.Format("List ({0})", this.Items.Count);
        }
    }

    /// <summary>
    /// Элемент списка
    /// </summary>
    public class UnitextListitem : UnitextItem
    {
        /// <summary>
        /// Префикс (номер, маркер)
        /// </summary>
        public UnitextItem Prefix;
        /// <summary>
        /// Содержимое
        /// </summary>
        public UnitextItem Content;
        /// <summary>
        /// Вложенный список
        /// </summary>
        public UnitextList Sublist;

        internal override string XmlName
        {
            get { return "listitem"; }
        }

        /// <summary>
        /// Each item starts on a new line, so consecutive items do not run together.
        /// </summary>
        internal override bool IsBlock
        {
            get { return true; }
        }

        internal override IEnumerable<UnitextItem> GetChildren()
        {
            yield return this.Prefix;
            yield return this.Content;
            yield return this.Sublist;
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            // The space is added only with a prefix: prefix "1." and content "Text" give "1.
            // Text".
            if (this.Prefix != null)
            {
                this.Prefix.GetPlaintext(res, pars);
                res.Append(' ');
            }
            if (this.Content != null)
                this.Content.GetPlaintext(res, pars);
            // The nested list is a block too, so GetPlaintext breaks the line before it.
            if (this.Sublist != null)
                this.Sublist.GetPlaintext(res, pars);
        }

        protected override void WriteXmlContent(XmlWriter xml)
        {
            UnitextItem.WriteWrapped(xml, "prefix", this.Prefix);
            UnitextItem.WriteWrapped(xml, "content", this.Content);
            // The nested list is written unwrapped as a "list" element, which FromXml looks for
            // among the direct children.
            if (this.Sublist != null)
                this.Sublist.GetXml(xml);
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            this.Prefix = this.ReadWrapped(xml, "prefix");
            this.Content = this.ReadWrapped(xml, "content");
            foreach (XmlNode x in xml.ChildNodes)
            {
                // If several "list" children are present, the last one becomes the nested list.
                if (x.LocalName == "list")
                    this.Sublist = UnitextItem.CreateFromXml(x, this) as UnitextList;
            }
        }

        public override string ToString()
        {
            return string.Format("Item {0}", this.Prefix == null ? "" : this.Prefix.GetPlaintextString());
        }
    }
}
