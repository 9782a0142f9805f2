/*
 * Lists every token of an analysis result as a row: its character range, token class name, source
 * text, morphology and referent. Rows are built by walking the linked list from FirstToken through
 * Next. Each row's Tag holds its token so Current can return it, and each selection change raises
 * CurrentChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dratalix.Ner.GUI
{
    /// <summary>
    /// Список токенов результата анализа
    /// </summary>
    public class TokensControl : UserControl
    {
        public TokensControl()
        {
            m_List = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
            m_List.Columns.Add("Позиция", 80);
            m_List.Columns.Add("Тип", 110);
            m_List.Columns.Add("Текст", 200);
            m_List.Columns.Add("Морфология", 250);
            m_List.Columns.Add("Сущность", 300);
            // Also fires when the selection is cleared, in which case Current is null.
            m_List.SelectedIndexChanged += (s, e) => { if (CurrentChanged != null) CurrentChanged(this, EventArgs.Empty); };
            this.Controls.Add(m_List);
        }

        ListView m_List;
        AnalysisResult m_Target;

        /// <summary>
        /// Результат анализа, токены которого выводятся
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AnalysisResult Target
        {
            get { return m_Target; }
            set
            {
                m_Target = value;
                m_List.BeginUpdate();
                m_List.Items.Clear();
                // A null Target leaves the list empty.
                for (Token t = value == null ? null : value.FirstToken; t != null; t = t.Next)
                {
                    Referent r = t.GetReferent();
                    // A token with BeginChar 10 and EndChar 14 shows "10..14". A null Morph or a
                    // missing referent leaves its cell empty.
                    ListViewItem it = new ListViewItem(new string[] { string.Format("{0}..{1}", t.BeginChar, t.EndChar), t.GetType().Name,
                        t.GetSourceText(), t.Morph == null ? "" : t.Morph.ToString(), r == null ? "" : r.ToString() }) { Tag = t };
                    m_List.Items.Add(it);
                }
                m_List.EndUpdate();
            }
        }

        /// <summary>
        /// Текущий (выбранный) токен
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Token Current
        {
            // With MultiSelect off, at most one row is selected. The result is null when none is
            // selected or when a Tag is not a Token.
            get { return m_List.SelectedItems.Count == 1 ? m_List.SelectedItems[0].Tag as Token : null; }
        }

        /// <summary>
        /// Смена текущего токена
        /// </summary>
        public event EventHandler CurrentChanged;
    }
}
