/*
 * Shows protocol entries of any type in a list box, which displays each one by its ToString. Each
 * selection change raises HighlightItemChanged. CurrentItemForHighlighting returns the selected
 * entry only when it is a Referent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dratalix.Ner.Test
{
    /// <summary>
    /// Протокол обработки (история применений анализаторов)
    /// </summary>
    public class HistoryControl : UserControl
    {
        public HistoryControl()
        {
            m_List = new ListBox() { Dock = DockStyle.Fill, IntegralHeight = false };
            m_List.SelectedIndexChanged += (s, e) => { if (HighlightItemChanged != null) HighlightItemChanged(this, EventArgs.Empty); };
            this.Controls.Add(m_List);
        }

        ListBox m_List;
        /// <summary>
        /// Kept by reference. Later changes to the list are not shown until TargetList is assigned
        /// again.
        /// </summary>
        List<object> m_Items;

        /// <summary>
        /// Сообщения протокола
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<object> TargetList
        {
            get { return m_Items; }
            set
            {
                m_Items = value;
                m_List.BeginUpdate();
                m_List.Items.Clear();
                // A null list leaves the box empty.
                if (value != null)
                    m_List.Items.AddRange(value.ToArray());
                m_List.EndUpdate();
            }
        }

        /// <summary>
        /// Сущность выбранной записи (у текстовых сообщений её нет)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Referent CurrentItemForHighlighting
        {
            // Null when nothing is selected or when the selected entry is not a Referent.
            get { return m_List.SelectedItem as Referent; }
        }

        public event EventHandler HighlightItemChanged;
    }
}
