/*
 * Lists document pages in a ListBox whose item indexes mirror the Target list, so the selected
 * index maps straight back to a page. Assigning Target fills the box and makes the first page
 * current. Current reads and sets the selection by that index, and CurrentChanged follows each
 * selection change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dratalix.Unitext.Gui
{
    /// <summary>
    /// Список страниц документа
    /// </summary>
    public class UnilayPageListControl : UserControl
    {
        ListBox m_List;
        List<UnilayPage> m_Target;

        public UnilayPageListControl()
        {
            this.m_List = new ListBox() { Dock = DockStyle.Fill, IntegralHeight = false };
            this.m_List.SelectedIndexChanged += (s, e) => this.CurrentChanged?.Invoke(this, EventArgs.Empty);
            this.Controls.Add(this.m_List);
        }

        /// <summary>
        /// Страницы (первая становится текущей)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(null)]
        public List<UnilayPage> Target
        {
            get { return this.m_Target; }
            set
            {
                this.m_Target = value;
                this.m_List.BeginUpdate();
                this.m_List.Items.Clear();
                if (value != null)
                {
                    foreach (UnilayPage p in value)
                    {
                        // Each line holds the page text, the count of word rectangles and an image
                        // marker; for example, a page with 12 rects and image content ends in ",
                        // words: 12, image".
                        this.m_List.Items.Add(string.Format("{0}, words: {1}{2}", p, p.Rects.Count, p.ImageContent == null ? "" : ", image"));
                    }
                }
                this.m_List.EndUpdate();
                // An empty or null list sets no index, so the event is raised directly and
                // listeners see Current as null.
                if (this.m_List.Items.Count > 0)
                    this.m_List.SelectedIndex = 0;
                else
                    this.CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Текущая страница
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(null)]
        public UnilayPage Current
        {
            get
            {
                int i = this.m_List.SelectedIndex;
                // The range check covers an index that no longer fits the list.
                return this.m_Target != null && i >= 0 && i < this.m_Target.Count ? this.m_Target[i] : null;
            }
            set
            {
                int i = this.m_Target == null || value == null ? -1 : this.m_Target.IndexOf(value);
                // A page not in the list leaves the selection unchanged, while null clears it.
                if (i >= 0 || value == null)
                    this.m_List.SelectedIndex = i;
            }
        }

        /// <summary>
        /// Событие смены текущей страницы
        /// </summary>
        public event EventHandler CurrentChanged;
    }
}
