using System;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Переход на новую строку
    /// </summary>
    public class UnitextNewline : UnitextItem
    {
        internal override string XmlName
        {
            get { return "newline"; }
        }

        public override bool IsWhitespaces
        {
            get { return true; }
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            res.Append("\r\n");
        }

        public override string ToString()
        {
            return "Newline";
        }
    }

    /// <summary>
    /// Разрыв страницы
    /// </summary>
    public class UnitextPagebreak : UnitextItem
    {
        internal override string XmlName
        {
            get { return "pagebreak"; }
        }

        public override bool IsWhitespaces
        {
            get { return true; }
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            UnitextItem.BreakLine(res);
            res.Append("\r\n");
        }

        public override string ToString()
        {
            return "Pagebreak";
        }
    }

    /// <summary>
    /// Элемент с текстом, который не входит в плоский текст (примечание, картинка и пр.)
    /// </summary>
    public abstract class UnitextTextDataItem : UnitextItem
    {
        /// <summary>
        /// Текст примечания, подпись картинки
        /// </summary>
        public string Text;

        protected override void WriteXmlContent(XmlWriter xml)
        {
            if (this.Text != null)
                xml.WriteString(this.Text);
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            this.Text = string.IsNullOrEmpty(xml.InnerText) ? null : xml.InnerText;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.GetType().Name.Substring(7), this.Text ?? "");
        }
    }

    /// <summary>
    /// Примечание (комментарий рецензента)
    /// </summary>
    public class UnitextComment : UnitextTextDataItem
    {
        internal override string XmlName
        {
            get { return "comment"; }
        }
    }

    /// <summary>
    /// Прочий элемент, не имеющий текста (поле, объект)
    /// </summary>
    public class UnitextMisc : UnitextTextDataItem
    {
        internal override string XmlName
        {
            get { return "misc"; }
        }
    }

    /// <summary>
    /// Картинка (Text - её подпись или альтернативный текст)
    /// </summary>
    public class UnitextImage : UnitextTextDataItem
    {
        internal override string XmlName
        {
            get { return "image"; }
        }
    }
}
