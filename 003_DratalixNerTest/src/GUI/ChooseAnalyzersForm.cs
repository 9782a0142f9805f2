/*
 * Dialog that lists every analyzer of a processor, with a check box that is on when the analyzer
 * is not ignored. Process shows it modally and writes the check states back to IgnoreThisAnalyzer
 * only on OK. Cancelling, or a null processor, changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dratalix.Ner.Test.GUI
{
    /// <summary>
    /// Выбор анализаторов процессора: снятые флажки отключают анализатор (IgnoreThisAnalyzer)
    /// </summary>
    public class ChooseAnalyzersForm : Form
    {
        CheckedListBox m_List;
        /// <summary>
        /// Kept in the same order as the list items, so index i refers to the same analyzer in
        /// both. Process relies on this.
        /// </summary>
        List<Analyzer> m_Analyzers = new List<Analyzer>();

        ChooseAnalyzersForm(Processor proc)
        {
            this.Text = "Анализаторы";
            this.ClientSize = new System.Drawing.Size(360, 400);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.StartPosition = FormStartPosition.CenterParent;
            m_List = new CheckedListBox() { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            foreach (Analyzer a in proc.Analyzers)
            {
                m_Analyzers.Add(a);
                // Checked means "in use", which is the inverse of IgnoreThisAnalyzer.
                m_List.Items.Add(a.Caption, !a.IgnoreThisAnalyzer);
            }
            FlowLayoutPanel bp = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button() { Text = "Отмена", DialogResult = DialogResult.Cancel };
            Button ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            bp.Controls.Add(cancel);
            bp.Controls.Add(ok);
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            // The fill list is added before the bottom panel, so the panel docks first and the
            // list takes the rest of the space.
            this.Controls.Add(m_List);
            this.Controls.Add(bp);
        }

        /// <summary>
        /// Показать выбор; true, если изменения приняты
        /// </summary>
        public static bool Process(Processor proc)
        {
            if (proc == null)
                return false;
            using (ChooseAnalyzersForm frm = new ChooseAnalyzersForm(proc))
            {
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
                // Every analyzer is reassigned, including ones whose box was not touched.
                for (int i = 0; i < frm.m_Analyzers.Count; i++)
                    frm.m_Analyzers[i].IgnoreThisAnalyzer = !frm.m_List.GetItemChecked(i);
                return true;
            }
        }
    }
}
