/*
 * Modal dialog with a multiline text box. Run returns the edited text on OK and null otherwise,
 * and disposes the dialog in both cases.
 */
using System;
using System.Windows.Forms;

namespace Dratalix.Ner.Test.GUI
{
    /// <summary>
    /// Редактор текста в отдельном окне
    /// </summary>
    public class EditorDialog : Form
    {
        TextBox m_Text;

        EditorDialog(string text, string caption)
        {
            this.Text = caption;
            this.ClientSize = new System.Drawing.Size(700, 500);
            this.StartPosition = FormStartPosition.CenterParent;
            // A null text is shown as empty.
            m_Text = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, Text = text ?? "" };
            FlowLayoutPanel bp = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // Each button only sets a DialogResult, which closes the modal dialog with that
            // result.
            bp.Controls.Add(new Button() { Text = "Отмена", DialogResult = DialogResult.Cancel });
            bp.Controls.Add(new Button() { Text = "OK", DialogResult = DialogResult.OK });
            this.Controls.Add(m_Text);
            this.Controls.Add(bp);
        }

        /// <summary>
        /// Отредактировать текст; null - отказ
        /// </summary>
        public static string Run(string text, string caption)
        {
            using (EditorDialog dlg = new EditorDialog(text, caption))
                return dlg.ShowDialog() == DialogResult.OK ? dlg.m_Text.Text : null;
        }
    }
}
