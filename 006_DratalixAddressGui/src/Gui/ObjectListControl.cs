/*
 * A base class for a virtual ListView that holds no rows of its own. For each row index the list
 * asks RetrieveVirtualItem, which builds the row from GetTexts of the element at that index in
 * Target, so subclasses only supply the column texts. Assigning Target swaps the backing list,
 * sets the row count and raises CurrentChanged. Selection changes raise the same event, and
 * Current maps the single selected index back to its object. Two subclasses follow: one shows
 * processed addresses and the other shows GAR objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dratalix.Address.Gui.Gui
{
    /// <summary>
    /// Список объектов (виртуальный ListView): строка на объект, колонки задаёт наследник
    /// </summary>
    public abstract class ObjectListControl<T> : UserControl where T : class
    {
        ListView m_List = new ListView();
        /// <summary>
        /// Never null, because the Target setter replaces null with an empty list.
        /// </summary>
        List<T> m_Target = new List<T>();

        /// <summary>
        /// Сигнал, возникающий при выборе элемента списка
        /// </summary>
        public event EventHandler CurrentChanged;

        protected ObjectListControl(params string[] columns)
        {
            this.m_List.Dock = DockStyle.Fill;
            this.m_List.View = View.Details;
            this.m_List.FullRowSelect = true;
            this.m_List.HideSelection = false;
            this.m_List.MultiSelect = false;
            this.m_List.VirtualMode = true;
            foreach (string col in columns)
                this.m_List.Columns.Add(col, this.m_List.Columns.Count == 0 ? 70 : 220);
            // the target list may be emptied by its owner before it is set again
            this.m_List.RetrieveVirtualItem += (s, e) => e.Item = new ListViewItem(e.ItemIndex < this.m_Target.Count ? this.GetTexts(this.m_Target[e.ItemIndex]) : new string[] { "" });
            this.m_List.SelectedIndexChanged += (s, e) => this.CurrentChanged?.Invoke(this, EventArgs.Empty);
            this.Controls.Add(this.m_List);
        }

        /// <summary>
        /// Тексты колонок для объекта
        /// </summary>
        protected abstract string[] GetTexts(T obj);

        /// <summary>
        /// Отображаемые объекты (не бывает null)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<T> Target
        {
            get { return this.m_Target; }
            set
            {
                // The selection is cleared before the swap so that an old index does not point
                // into the new list.
                this.m_List.SelectedIndices.Clear();
                this.m_Target = value ?? new List<T>();
                // The row count follows the list: for 5 objects the view requests rows 0 to 4.
                this.m_List.VirtualListSize = this.m_Target.Count;
                // Invalidate makes the view request the rows again even when the count did not
                // change.
                this.m_List.Invalidate();
                // The event is raised even if nothing was selected, so listeners re-read Current,
                // which is now null.
                this.CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Текущий объект
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public T Current
        {
            get
            {
                // The bounds check covers a list that its owner shrank without assigning Target
                // again.
                if (this.m_List.SelectedIndices.Count == 0 || this.m_List.SelectedIndices[0] >= this.m_Target.Count)
                    return null;
                return this.m_Target[this.m_List.SelectedIndices[0]];
            }
            set
            {
                // IndexOf returns -1 for null or for an object that is not in the list, and in
                // that case the selection is only cleared.
                int i = this.m_Target.IndexOf(value);
                this.m_List.SelectedIndices.Clear();
                if (i >= 0)
                {
                    this.m_List.SelectedIndices.Add(i);
                    // Scrolls so that the selected row is on screen.
                    this.m_List.EnsureVisible(i);
                }
            }
        }

        /// <summary>
        /// Перерисовать (значения объектов могли измениться)
        /// </summary>
        public void Repaint()
        {
            // Virtual rows are rebuilt on every redraw, so invalidating is enough to show changed
            // field values.
            this.m_List.Invalidate();
        }
    }

    /// <summary>
    /// Список обрабатываемых адресов
    /// </summary>
    public class ProcitemListControl : ObjectListControl<ProcessItem>
    {
        public ProcitemListControl() : base("Коэф.", "Адрес", "Нормализация", "Объект ГАР", "Повт.")
        {
        }

        protected override string[] GetTexts(ProcessItem it)
        {
            // The coefficient is shown only when a normalized form exists, and the repeat column
            // stays blank when there are no equal items.
            return new string[] { it.Normal == null ? "" : it.Coef.ToString(), it.AddressText ?? "", it.Normal ?? "", it.GarFullpath ?? "", it.EqualItems.Count > 0 ? it.EqualItems.Count.ToString() : "" };
        }
    }

    /// <summary>
    /// Список объектов ГАР с ошибками
    /// </summary>
    public class ErrorListControl : ObjectListControl<GarObject>
    {
        public ErrorListControl() : base("Статус", "Уровень", "Объект", "Id")
        {
        }

        protected override string[] GetTexts(GarObject go)
        {
            // Columns: status, level text from AddressHelper, the object's own text, and its Id.
            return new string[] { go.Status.ToString(), AddressHelper.GetGarLevelString(go.Level), go.ToString(), go.Id };
        }
    }
}
