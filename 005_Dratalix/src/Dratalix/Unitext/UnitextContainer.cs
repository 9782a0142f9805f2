using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Контейнер последовательности элементов (абзац, блок и пр.)
    /// </summary>
    public class UnitextContainer : UnitextItem
    {
        /// <summary>
        /// Вложенные элементы
        /// </summary>
        public List<UnitextItem> Children = new List<UnitextItem>();
        /// <summary>
        /// Тип контейнера
        /// </summary>
        public UnitextContainerType Typ = UnitextContainerType.Undefined;
        /// <summary>
        /// Дополнительные данные (для Docprop - имя свойства документа)
        /// </summary>
        public string Data;

        internal override string XmlName
        {
            get { return "container"; }
        }

        internal override bool IsBlock
        {
            get { return this.Typ == UnitextContainerType.Parag || this.Typ == UnitextContainerType.Div; }
        }

        public override bool IsWhitespaces
        {
            get
            {
                foreach (UnitextItem it in this.Children)
                {
                    if (!it.IsWhitespaces)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Добавить элемент
        /// </summary>
        public void Add(UnitextItem it)
        {
            if (it == null)
                return;
            it.Parent = this;
            this.Children.Add(it);
        }

        internal override IEnumerable<UnitextItem> GetChildren()
        {
            return this.Children;
        }

        /// <summary>
        /// Убрать завершающий переход на новую строку; контейнер из одного элемента заменить им (пустой - null)
        /// </summary>
        internal UnitextItem Simplify()
        {
            if (this.Children.Count > 0 && this.Children[this.Children.Count - 1] is UnitextNewline)
                this.Children.RemoveAt(this.Children.Count - 1);
            if (this.Children.Count == 0)
                return null;
            if (this.Children.Count == 1)
                return this.Children[0];
            return this;
        }

        protected override void WriteXmlAttrs(XmlWriter xml)
        {
            if (this.Typ != UnitextContainerType.Undefined)
                xml.WriteAttributeString("typ", this.Typ.ToString().ToLower());
            if (this.Data != null)
                xml.WriteAttributeString("data", this.Data);
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            UnitextContainerType ty;
            if (Enum.TryParse(UnitextItem.GetAttr(xml, "typ") ?? "", true, out ty))
                this.Typ = ty;
            this.Data = UnitextItem.GetAttr(xml, "data");
            foreach (XmlNode x in xml.ChildNodes)
            {
                this.Add(UnitextItem.CreateFromXml(x, this));
            }
        }

        public override string ToString()
        {
            return string.Format("{0}{1} ({2})", this.Typ == UnitextContainerType.Undefined ? "Container" : this.Typ.ToString(), 
                this.Data == null ? "" : " " + this.Data, this.Children.Count);
        }
    }

    /// <summary>
    /// Тип контейнера
    /// </summary>
    public enum UnitextContainerType
    {
        Undefined,
        /// <summary>
        /// Абзац
        /// </summary>
        Parag,
        /// <summary>
        /// Блок (div)
        /// </summary>
        Div,
        /// <summary>
        /// Заголовок
        /// </summary>
        Head,
        /// <summary>
        /// Надстрочный блок
        /// </summary>
        Super,
        /// <summary>
        /// Свойство документа (в Data - его имя)
        /// </summary>
        Docprop,
    }
}
