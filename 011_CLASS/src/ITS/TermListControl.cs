/*
 * Shows terms fetched from an IEngineEx target in a grid, lets the user sort, filter and page
 * through them, and edits per-term significance corrections. Assigning Target copies
 * ShowTextSamples and MaxTermsCount into m_Params and loads through _loadParams, which asks the
 * target for terms. When a full MaxCount portion comes back, a combo box of Id-range parts
 * appears, and its handler fetches later portions. _drawTable adds one empty row per term with the
 * Term in its Tag, and CellPainting fills the cell values lazily from that Tag. m_Ignore is raised
 * around programmatic grid and combo changes so that their handlers do nothing, and CurrentChanged
 * is raised once after each redraw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ITS.Ex;

namespace ITS {
    /// <summary>
    /// Элемент управления для отображения и отбора терминов
    /// </summary>
    public partial class TermListControl : System.Windows.Forms.UserControl {

        /// <summary>
        /// Конструктор
        /// </summary>
        public TermListControl()
        {
            this.InitializeComponent();
            // The parts combo stays hidden until a load returns a full portion.
            toolStripComboBoxParts.Visible = false;
        }

        /// <summary>
        /// Безразмерный коэффициент корректировки значимости терминов
        /// </summary>
        public CoefCorrection Correction;

        /// <summary>
        /// Установить рубрикационный режим работы
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool RubricRegime {
            get { return m_RubricRegime; }
            set {
                m_RubricRegime = value;

                // Only the header text changes; the column still shows PersonsCount.
                columnPersons.HeaderText = value ? "Рубрики" : "Персоны";
            }
        }

        bool m_RubricRegime;


        /// <summary>
        /// A load that returns exactly this many terms is treated as one portion of a longer list
        /// and enables paging. A value of zero or less never enables paging.
        /// </summary>
        int m_MaxTermsCount = 200000;
        /// <summary>
        /// Использовать пометку о порционном визуальном отображении списка
        /// </summary>
        [DefaultValue(200000)]
        public int MaxTermsCount {
            get { return m_MaxTermsCount; }
            set { m_MaxTermsCount = value; }
        }

        /// <summary>
        /// Загружать ли исходные фрагменты
        /// </summary>
        public bool ShowTextSamples { get; set; }

        /// <summary>
        /// Таргет
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ITS.Ex.IEngineEx Target {
            get { return m_Target; }
            set {
                m_Target = value;

                // Correction must be set before Target. The significance column is editable only
                // if a correction object exists at this moment, and CellEndEdit also ignores edits
                // while it is null.
                columnSign.ReadOnly = (Correction == null);

                // ShowTextSamples and MaxTermsCount are copied here, so changing them later has no
                // effect until Target is assigned again. Filter settings held in the previous
                // m_Params are discarded.
                m_Params = new GetItemsParameters {
                    LoadSamples = ShowTextSamples,
                    MaxCount = MaxTermsCount
                };

                // A null target clears the grid without running a query.
                if (m_Target == null)
                {
                    m_Terms = new List<Term>();
                    _drawTable();
                    return;
                }

                _loadParams();
            }
        }

        ITS.Ex.IEngineEx m_Target;
        GetItemsParameters m_Params;
        List<Part> m_Parts;
        List<Term> m_Terms;
        /// <summary>
        /// Non-zero while code itself changes the grid or the parts combo; SelectionChanged and the
        /// combo handler return early while it is set.
        /// </summary>
        int m_Ignore;


        void tsbUpdate_Click(object sender, EventArgs e)
        {
            // Reloads from the first portion using the current filter parameters.
            _loadParams();
        }

        /// <summary>
        /// Загрузить список терминов
        /// </summary>
        void _loadParams()
        {
            this.Cursor = Cursors.WaitCursor;
            toolStripLabelMsg.Text = @"Идёт загрузка термов ...";
            this.Enabled = false;
            // The control is disabled, and DoEvents lets the wait cursor and the message paint
            // before the possibly long GetTerms call.
            Application.DoEvents();

            toolStripComboBoxParts.Visible = false;
            try
            {
                // A full load always starts from index 0; paging later moves FirstIndex by term
                // Id.
                m_Params.FirstIndex = 0;
                m_Terms = m_Target.GetTerms(m_Params);
            }
            catch (Exception e)
            {
                // On failure, the previous m_Terms and rows stay in place and the grid is not
                // redrawn.
                this.Enabled = true;
                this.Cursor = Cursors.Default;
                MessageBox.Show(e.Message);
                return;
            }
            if (m_Terms == null)
                m_Terms = new List<Term>();

            // A result exactly as long as MaxCount may have been cut short, so paging is set up.
            // The list is non-empty here, so the first and last Ids exist. Example: MaxCount
            // 200000 with 200000 terms returned yields the items "С {first Id} по {last Id}..."
            // and "Следующая порция ...".
            if (m_Terms.Count == m_Params.MaxCount && m_Params.MaxCount>0)
            {
                // Raised so that setting SelectedIndex below does not run the combo handler and
                // trigger a second load.
                m_Ignore = 1;
                toolStripComboBoxParts.Visible = true;
                toolStripComboBoxParts.Items.Clear();

                Part p1 = new Part {
                    MinId = m_Terms[0].Id,
                    MaxId = m_Terms[m_Terms.Count - 1].Id
                };

                m_Parts = new List<Part>();
                m_Parts.Add(p1);
                toolStripComboBoxParts.Items.Add(p1.ToString());
                toolStripComboBoxParts.SelectedIndex = 0;

                // This trailing entry has index m_Parts.Count; selecting it fetches the next
                // portion.
                toolStripComboBoxParts.Items.Add(@"Следующая порция ...");
                m_Ignore = 0;
            }

            _drawTable();
            this.Enabled = true;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Отобразить термины в табличке
        /// </summary>
        void _drawTable()
        {
            // Suppresses SelectionChanged while rows are cleared, added and sorted; CurrentChanged
            // is raised once at the end instead.
            m_Ignore = 1;
            dataGridView1.Rows.Clear();
            dataGridView1.SuspendLayout();

            if (m_Terms == null)
                m_Terms = new List<Term>();

            bool anyCurse = false;
            foreach (Term tt in m_Terms)
            {
                if (tt.IsCurse)
                {
                    anyCurse = true;
                    break;
                }
            }

            bool anySamples = false;
            foreach (Term tt in m_Terms)
            {
                if (tt.Samples != null)
                {
                    anySamples = true;
                    break;
                }
            }

            columnCurse.Visible = anyCurse;
            columnSamples.Visible = anySamples;

            if (m_Terms.Count > 0)
            {
                // Rows are created empty and only tagged with their Term. Values appear when
                // CellPainting runs for a cell, so no values are written for rows that are never
                // painted.
                dataGridView1.Rows.Add(m_Terms.Count);
                for (int i = 0; i < m_Terms.Count; i++)
                {
                    dataGridView1.Rows[i].Tag = m_Terms[i];
                }
            }
            toolStripLabelMsg.Text = string.Format("{0} термов", m_Terms.Count);

            int sortIndex = 0; // по спеллингу
            // New data is always shown sorted ascending by spelling, which replaces any sort the
            // user had chosen.
            _sort(sortIndex, SortOrder.Ascending, false);

            dataGridView1.ResumeLayout();
            m_Ignore = 0;

            if (this.CurrentChanged != null)
            {
                CurrentChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Происходит при выборе термина
        /// </summary>
        public event EventHandler CurrentChanged;

        /// <summary>
        /// Возвращает текущий термин
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Term Current {
            get {
                // MultiSelect is off, so the first selected cell is the only one; with no
                // selection the result is null.
                foreach (DataGridViewCell cell in dataGridView1.SelectedCells)
                {
                    return dataGridView1.Rows[cell.RowIndex].Tag as Term;
                }
                return null;
            }
        }

        void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            // Forwards selection changes made by the user; the sender passed on is the grid, not
            // this control.
            if (CurrentChanged != null && m_Ignore == 0)
            {
                CurrentChanged(sender, e);
            }
        }


        /// <summary>
        /// Фильтровать термы
        /// </summary>
        void toolStripButtonFilter_Click(object sender, EventArgs e)
        {
            // дать возможность пользователю определить параметры 
            //  фильтрации терминов
            if (!ITS.GUI.GetTermsParametersForm.Process(m_Params))
                return;

            // The list is reloaded only when the parameters form returns true, and the reload
            // restarts from index 0.
            _loadParams();
        }

        void toolStripComboBoxParts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips index changes made by code, and any change before paging has been set up.
            if (m_Ignore > 0 || m_Parts == null)
                return;

            this.Cursor = Cursors.WaitCursor;
            toolStripLabelMsg.Text = @"Идёт загрузка термов ...";
            this.Enabled = false;
            Application.DoEvents();
            int i = toolStripComboBoxParts.SelectedIndex;
            Part p = null;
            // Indexes below m_Parts.Count are parts already known and are reloaded from their
            // MinId; the one remaining index is the "Следующая порция ..." entry.
            if (i < m_Parts.Count)
            {
                try
                {
                    p = m_Parts[i];
                    m_Params.FirstIndex = p.MinId;
                    m_Terms = m_Target.GetTerms(m_Params);
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                }
            }
            else
            {
                try
                {
                    // The next portion starts just past the last known part. Example: if that part
                    // ends at Id 480, FirstIndex is 481.
                    m_Params.FirstIndex = m_Parts[m_Parts.Count - 1].MaxId + 1;
                    m_Terms = m_Target.GetTerms(m_Params);

                    if (m_Terms != null && m_Terms.Count == 0)
                    {
                        // Nothing follows the last part: the "next portion" entry is dropped and
                        // the last part is shown again.
                        m_Ignore = 1;
                        toolStripComboBoxParts.Items.RemoveAt(i);
                        toolStripComboBoxParts.SelectedIndex = i - 1;
                        m_Ignore = 0;
                        m_Params.FirstIndex = m_Parts[i - 1].MinId;
                        m_Terms = m_Target.GetTerms(m_Params);
                    }
                    else if (m_Terms != null)
                    {
                        // A non-empty result becomes a new part. Fewer terms than MaxCount means
                        // nothing follows, so the part is marked last and no new "next" entry is
                        // added. Example: MaxCount 200000 with 1500 terms returned gives a label
                        // ending in " (последняя)".
                        p = new Part
                        {
                            MinId = m_Terms[0].Id,
                            MaxId = m_Terms[m_Terms.Count - 1].Id
                        };
                        if (m_Terms.Count < m_Params.MaxCount)
                        {
                            p.IsLast = true;
                        }
                        m_Parts.Add(p);
                        m_Ignore = 1;
                        // The "next" entry at index i is replaced by the new part's label, which
                        // keeps combo indices aligned with m_Parts.
                        toolStripComboBoxParts.Items.RemoveAt(i);
                        toolStripComboBoxParts.Items.Add(p.ToString());
                        toolStripComboBoxParts.SelectedIndex = i;
                        if (!p.IsLast)
                        {
                            toolStripComboBoxParts.Items.Add(@"Следующая порция ...");
                        }

                        m_Ignore = 0;
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.ToString());
                }
            }

            // Redraws whatever m_Terms holds, including the previous list if the query failed.
            _drawTable();
            this.Enabled = true;
            this.Cursor = Cursors.Default;
        }

        void dataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // A negative row index means a header cell.
            if (e.RowIndex < 0)
                return;

            if (m_Terms == null || e.RowIndex >= m_Terms.Count)
                return;

            DataGridViewRow row = dataGridView1.Rows[e.RowIndex];
            Term term = row.Tag as Term;
            if (term == null)
                return;

            if (e.ColumnIndex == columnSpel.Index)
            {
                _setValue(row.Cells[columnSpel.Name], term.Spelling);
            }
            else if (e.ColumnIndex == columnCurse.Index)
            {
                _setValue(row.Cells[columnCurse.Name], term.IsCurse);
            }
            else if (e.ColumnIndex == columnTotalCount.Index)
            {
                _setValue(row.Cells[columnTotalCount.Name], term.TotalCount);
            }
            else if (e.ColumnIndex == columnPersons.Index)
            {
                _setValue(row.Cells[columnPersons.Name], term.PersonsCount);
            }
            else if (e.ColumnIndex == columnSign.Index)
            {
                Single coef = term.Signific;

                // Without a correction object, the raw Signific is shown. With one, a corrected
                // value stored under the term Id replaces it and the cell turns light green;
                // otherwise the raw value is shown with the default back color.
                if (Correction == null)
                {
                    _setValue(row.Cells[columnSign.Name], coef);
                }
                else
                {
                    if (Correction.TermsCoef.ContainsKey(term.Id))
                    {
                        _setValue(row.Cells[columnSign.Name], Correction.TermsCoef[term.Id]);
                        row.Cells[columnSign.Name].Style.BackColor = System.Drawing.Color.LightGreen;
                    }
                    else
                    {
                        _setValue(row.Cells[columnSign.Name], term.Signific);
                        row.Cells[columnSign.Name].Style.BackColor = dataGridView1.DefaultCellStyle.BackColor;
                    }
                }
            }
            else if (e.ColumnIndex == columnSamples.Index)
            {
                _setValue(row.Cells[columnSamples.Name], term.Samples);
            }

        }

        /// <summary>
        /// A cell's value is set only when it differs: setting it repaints the cell, which would paint again
        /// </summary>
        static void _setValue(DataGridViewCell cell, object value)
        {
            // object.Equals compares the boxed values, so an unchanged number or string is not
            // written again.
            if (!object.Equals(cell.Value, value))
                cell.Value = value;
        }

        void _sort(int columnIndex, SortOrder sort, bool doWait)
        {
            DataGridViewColumn ck = dataGridView1.Columns[columnIndex];
            // Only header clicks pass true; _drawTable sorts without touching the cursor.
            if (doWait)
            {
                this.Cursor = Cursors.WaitCursor;
                Application.DoEvents();
            }
            // The comparer reads the Term Tags, so sorting works even for rows whose cell values
            // have not been painted yet.
            dataGridView1.Sort(new RowComparer(sort, columnIndex));
            ck.HeaderCell.SortGlyphDirection = sort;
            // The columns use programmatic sort mode, so the glyphs are set here by hand. The
            // glyph of the sorted column is what the header click handler reads to choose the next
            // direction.
            foreach (DataGridViewColumn c in dataGridView1.Columns)
            {
                if (c != ck)
                {
                    c.HeaderCell.SortGlyphDirection = SortOrder.None;
                }
            }
            if (doWait)
            {
                this.Cursor = Cursors.Default;
            }
            if (dataGridView1.Rows.Count > 0)
            {
                // Selecting the first cell raises SelectionChanged, which reaches CurrentChanged
                // unless m_Ignore is set.
                dataGridView1.Rows[0].Cells[0].Selected = true;
            }
        }

        void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridViewColumn ck = dataGridView1.Columns[e.ColumnIndex];
            SortOrder s = SortOrder.Ascending;
            // A second click on a sorted column flips its direction. An unsorted numeric or flag
            // column starts descending, while the spelling and samples columns start ascending.
            if (ck.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
            {
                s = SortOrder.Descending;
            }
            else if (ck.HeaderCell.SortGlyphDirection == SortOrder.Descending)
            {
                s = SortOrder.Ascending;
            }
            else if (ck != columnSpel && ck != columnSamples)
            {
                s = SortOrder.Descending;
            }
            _sort(e.ColumnIndex, s, true);
        }


        /// <summary>
        /// Обработать событие изменения текущей ячейки.
        /// Если ячейка из колонки с коэффициентом, то сохранить изменение
        /// и перерисовать грид
        /// </summary>
        void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            // Only edits to the significance column matter, and only when a correction object
            // exists.
            if ((e.ColumnIndex != this.columnSign.Index) || (Correction == null))
                return;

            DataGridViewRow row = dataGridView1.Rows[e.RowIndex];
            Term term = row.Tag as Term;
            if (term == null)
                return;

            string value = row.Cells[e.ColumnIndex].Value == null ? "" : row.Cells[e.ColumnIndex].Value.ToString();
            // An empty cell removes the term's correction, so CellPainting falls back to the raw
            // Signific. Modified is raised only if a correction was actually removed.
            if (string.IsNullOrEmpty(value))
            {
                // сбросили значенире в пустоту 
                if (Correction.TermsCoef.ContainsKey(term.Id))
                {
                    Correction.TermsCoef.Remove(term.Id);
                    if (this.Modified != null)
                    {
                        this.Modified(this, EventArgs.Empty);
                    }
                }
                dataGridView1.Refresh();
                return;
            }

            // ввели обычное значение
            float val = 0;
            // Text that TryParseFloat rejects leaves TermsCoef untouched; the Refresh below then
            // repaints the cell from the stored or raw value.
            if (Dratalix.Util.MiscHelper.TryParseFloat(value, ref val))
            {
                // Adds or overwrites the correction for this Id, and raises Modified even when the
                // value is unchanged.
                if (Correction.TermsCoef.ContainsKey(term.Id))
                    Correction.TermsCoef[term.Id] = val;
                else
                    Correction.TermsCoef.Add(term.Id, val);
                
                if (this.Modified != null)
                {
                    this.Modified(this, EventArgs.Empty);
                }
            }
            dataGridView1.Refresh();
        }

        /// <summary>
        /// Произошло изменение скорректированного значения
        /// </summary>
        public event EventHandler Modified;



       
    }
}
