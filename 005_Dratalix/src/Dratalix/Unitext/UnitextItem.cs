using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Базовый элемент модели Unitext
    /// </summary>
    public abstract class UnitextItem
    {
        /// <summary>
        /// Уникальный идентификатор элемента в документе (используется, например, в HTML)
        /// </summary>
        public string Id;
        /// <summary>
        /// Элемент-владелец
        /// </summary>
        public UnitextItem Parent;
        /// <summary>
        /// Начальная позиция в плоском тексте (устанавливается GetPlaintext с SetPositions)
        /// </summary>
        public int BeginChar;
        /// <summary>
        /// Конечная позиция в плоском тексте (включительно)
        /// </summary>
        public int EndChar;
        /// <summary>
        /// Информация об источнике (для таблицы из Excel: XLS_SHEET:имя листа)
        /// </summary>
        public string SourceInfo;
        /// <summary>
        /// Стилевой фрагмент, соответствующий элементу
        /// </summary>
        internal UnitextStyledFragment StyledFrag;

        /// <summary>
        /// Элемент состоит только из пробельных символов
        /// </summary>
        public virtual bool IsWhitespaces
        {
            get { return false; }
        }

        /// <summary>
        /// Элемент начинается с новой строки
        /// </summary>
        internal virtual bool IsBlock
        {
            get { return false; }
        }

        /// <summary>
        /// Имя элемента в XML
        /// </summary>
        internal abstract string XmlName { get; }

        /// <summary>
        /// Получить плоский текст
        /// </summary>
        /// <param name="res">куда добавлять</param>
        /// <param name="pars">параметры (может быть null)</param>
        public void GetPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            if (pars != null && pars.MaxTextLength > 0 && res.Length > pars.MaxTextLength)
                return;
            if (this.IsBlock)
                UnitextItem.BreakLine(res);
            int begin = res.Length;
            this.AddPlaintext(res, pars);
            if (pars != null && pars.SetPositions)
            {
                this.BeginChar = begin;
                this.EndChar = res.Length - 1;
            }
        }

        /// <summary>
        /// Плоский текст элемента
        /// </summary>
        public string GetPlaintextString(GetPlaintextParam pars = null)
        {
            StringBuilder res = new StringBuilder();
            this.GetPlaintext(res, pars);
            return res.ToString();
        }

        /// <summary>
        /// Добавить текст элемента (по умолчанию - тексты вложенных элементов)
        /// </summary>
        protected virtual void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            foreach (UnitextItem ch in this.GetChildren())
            {
                ch?.GetPlaintext(res, pars);
            }
        }

        /// <summary>
        /// Начать новую строку, если текст не заканчивается переходом на новую строку или табуляцией
        /// </summary>
        internal static void BreakLine(StringBuilder res)
        {
            if (res.Length > 0 && res[res.Length - 1] != '\n' && res[res.Length - 1] != '\t')
                res.Append("\r\n");
        }

        /// <summary>
        /// Непосредственно вложенные элементы
        /// </summary>
        internal virtual IEnumerable<UnitextItem> GetChildren()
        {
            yield break;
        }

        /// <summary>
        /// Собрать в список все вложенные элементы (плоский список)
        /// </summary>
        /// <param name="res">куда добавлять</param>
        /// <param name="lev">уровень вложенности</param>
        public void GetAllItems(List<UnitextItem> res, int lev)
        {
            if (lev > 100)
                return;
            if (res != null)
                res.Add(this);
            foreach (UnitextItem ch in this.GetChildren())
            {
                if (ch != null)
                    ch.GetAllItems(res, lev + 1);
            }
        }

        /// <summary>
        /// Стилевой фрагмент, содержащий позицию pos (-1 - корневой фрагмент документа)
        /// </summary>
        public UnitextStyledFragment GetStyledFragment(int pos)
        {
            UnitextItem it = this;
            while (it != null && !(it is UnitextDocument))
                it = it.Parent;
            UnitextStyledFragment fr = (it as UnitextDocument)?.StyledFragment;
            if (fr == null || pos < 0)
                return fr;
            if (pos < fr.BeginChar || pos > fr.EndChar)
                return null;
            for (bool found = true; found; )
            {
                found = false;
                foreach (UnitextStyledFragment ch in fr.Children)
                {
                    if (ch.BeginChar <= pos && pos <= ch.EndChar)
                    {
                        fr = ch;
                        found = true;
                        break;
                    }
                }
            }
            return fr;
        }

        /// <summary>
        /// Сериализовать в XML
        /// </summary>
        public virtual void GetXml(XmlWriter xml)
        {
            xml.WriteStartElement(this.XmlName);
            if (this.Id != null)
                xml.WriteAttributeString("id", this.Id);
            if (this.SourceInfo != null)
                xml.WriteAttributeString("sourceinfo", this.SourceInfo);
            this.WriteXmlAttrs(xml);
            this.WriteXmlContent(xml);
            xml.WriteEndElement();
        }

        protected virtual void WriteXmlAttrs(XmlWriter xml)
        {
        }

        /// <summary>
        /// Записать содержимое элемента (по умолчанию - вложенные элементы)
        /// </summary>
        protected virtual void WriteXmlContent(XmlWriter xml)
        {
            foreach (UnitextItem ch in this.GetChildren())
            {
                ch?.GetXml(xml);
            }
        }

        /// <summary>
        /// Восстановить из XML (элемент, сформированный GetXml)
        /// </summary>
        public virtual void FromXml(XmlNode xml)
        {
            this.Id = UnitextItem.GetAttr(xml, "id");
            this.SourceInfo = UnitextItem.GetAttr(xml, "sourceinfo");
        }

        internal static string GetAttr(XmlNode xml, string name)
        {
            return xml.Attributes?[name]?.Value;
        }

        internal static int GetIntAttr(XmlNode xml, string name)
        {
            int res;
            int.TryParse(UnitextItem.GetAttr(xml, name), out res);
            return res;
        }

        /// <summary>
        /// Записать вложенный элемент внутри элемента-обёртки name
        /// </summary>
        internal static void WriteWrapped(XmlWriter xml, string name, UnitextItem it)
        {
            if (it == null)
                return;
            xml.WriteStartElement(name);
            it.GetXml(xml);
            xml.WriteEndElement();
        }

        /// <summary>
        /// Прочитать элемент, вложенный в элемент-обёртку name
        /// </summary>
        internal UnitextItem ReadWrapped(XmlNode xml, string name)
        {
            foreach (XmlNode x in xml.ChildNodes)
            {
                if (x.LocalName == name)
                {
                    foreach (XmlNode xx in x.ChildNodes)
                    {
                        UnitextItem it = UnitextItem.CreateFromXml(xx, this);
                        if (it != null)
                            return it;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Создать элемент по XML-узлу
        /// </summary>
        internal static UnitextItem CreateFromXml(XmlNode xml, UnitextItem parent)
        {
            if (xml.NodeType != XmlNodeType.Element)
                return null;
            UnitextItem res;
            switch (xml.LocalName)
            {
                case "text": res = new UnitextPlaintext(); break;
                case "container": res = new UnitextContainer(); break;
                case "newline": res = new UnitextNewline(); break;
                case "pagebreak": res = new UnitextPagebreak(); break;
                case "table": res = new UnitextTable(); break;
                case "cell": res = new UnitextTablecell(); break;
                case "list": res = new UnitextList(); break;
                case "listitem": res = new UnitextListitem(); break;
                case "footnote": res = new UnitextFootnote(); break;
                case "hyperlink": res = new UnitextHyperlink(); break;
                case "comment": res = new UnitextComment(); break;
                case "misc": res = new UnitextMisc(); break;
                case "image": res = new UnitextImage(); break;
                case "pagesection": res = new UnitextPagesection(); break;
                case "pagesectionitem": res = new UnitextPagesectionItem(); break;
                case "docblock": res = new UnitextDocblock(); break;
                case "doc": res = new UnitextDocument(); break;
                default: return null;
            }
            res.Parent = parent;
            res.FromXml(xml);
            return res;
        }
    }
}
