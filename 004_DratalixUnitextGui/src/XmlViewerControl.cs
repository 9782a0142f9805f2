/*
 * Shows XML text read-only in a rich text box that fills the control without word wrap, and colors
 * the start of each tag brown whenever text is assigned through Target.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dratalix.Unitext.Gui
{
    /// <summary>
    /// Просмотр текста XML
    /// </summary>
    public class XmlViewerControl : UserControl
    {
        RichTextBox m_Text;

        public XmlViewerControl()
        {
            this.m_Text = new RichTextBox() { Dock = DockStyle.Fill, ReadOnly = true, WordWrap = false, BorderStyle = BorderStyle.None, BackColor = SystemColors.Window };
            this.Controls.Add(this.m_Text);
        }

        /// <summary>
        /// Показываемый текст XML (null - пусто)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(null)]
        public string Target
        {
            get { return this.m_Text.Text; }
            set
            {
                this.m_Text.Text = value ?? "";
                // имена элементов выделяются цветом
                string txt = this.m_Text.Text;
                // Each run from a '<' up to the next whitespace or '>' is colored, so "<a x='1'>"
                // colors "<a" and a closing "</a>" colors "</a". Texts of 100000 or more
                // characters are left uncolored because the length test fails before the first
                // pass.
                for (int i = txt.IndexOf('<'); i >= 0 && txt.Length < 100000; i = txt.IndexOf('<', i + 1))
                {
                    int j = i + 1;
                    while (j < txt.Length && !char.IsWhiteSpace(txt[j]) && txt[j] != '>')
                        j++;
                    this.m_Text.Select(i, j - i);
                    this.m_Text.SelectionColor = Color.Brown;
                }
                // Clearing the selection puts the caret at the start so no colored run stays
                // highlighted.
                this.m_Text.Select(0, 0);
            }
        }
    }
}
