using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ITS.Ex;

namespace ITS
{
    /// <summary>
    /// Список биграмм движка с корректировкой значимости
    /// </summary>
    public class BigramsControl : UserControl
    {
        DataGridView m_Grid = new DataGridView();
        DataGridViewTextBoxColumn m_Persons;
        DataGridViewTextBoxColumn m_Sign;

        public BigramsControl()
        {
            this.m_Grid.Dock = DockStyle.Fill;
            this.m_Grid.AllowUserToAddRows = false;
            this.m_Grid.AllowUserToDeleteRows = false;
            this.m_Grid.RowHeadersVisible = false;
            this.m_Grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.m_Grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Биграмма", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, ReadOnly = true });
            this.m_Grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Вхождений", ReadOnly = true, ValueType = typeof(int) });
            this.m_Grid.Columns.Add(this.m_Persons = new DataGridViewTextBoxColumn { HeaderText = "Персоны", ReadOnly = true, ValueType = typeof(int) });
            this.m_Grid.Columns.Add(this.m_Sign = new DataGridViewTextBoxColumn { HeaderText = "Значимость" });
            this.m_Grid.CellEndEdit += this._cellEndEdit;
            this.Controls.Add(this.m_Grid);
        }

        /// <summary>
        /// Корректирующие коэффициенты значимости
        /// </summary>
        public CoefCorrection Correction;

        /// <summary>
        /// Рубрикационный режим работы
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool RubricRegime
        {
            set { this.m_Persons.HeaderText = value ? "Рубрики" : "Персоны"; }
        }

        /// <summary>
        /// Движок, биграммы которого показываются
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ITS.Ex.IEngineEx Target
        {
            set
            {
                this.m_Sign.ReadOnly = this.Correction == null;
                this.m_Grid.Rows.Clear();
                List<Bigram> bigrs = value == null ? null : value.GetBigrams(new GetItemsParameters { MaxCount = 200000 });
                if (bigrs == null)
                    return;
                foreach (Bigram b in bigrs)
                {
                    float coef = b.Signific;
                    SortedDictionary<int, float> dic;
                    bool corr = this.Correction != null && this.Correction.BigrsCoef.TryGetValue(b.Id1, out dic) && dic.TryGetValue(b.Id2, out coef);
                    int i = this.m_Grid.Rows.Add(b.Spelling, b.TotalCount, b.PersonsCount, coef);
                    this.m_Grid.Rows[i].Tag = b;
                    if (corr)
                        this.m_Grid.Rows[i].Cells[this.m_Sign.Index].Style.BackColor = System.Drawing.Color.LightGreen;
                }
            }
        }

        /// <summary>
        /// Изменилось скорректированное значение
        /// </summary>
        public event EventHandler Modified;

        void _cellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            Bigram b = e.RowIndex < 0 ? null : this.m_Grid.Rows[e.RowIndex].Tag as Bigram;
            if (b == null || e.ColumnIndex != this.m_Sign.Index || this.Correction == null)
                return;
            DataGridViewCell cell = this.m_Grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
            SortedDictionary<int, float> dic;
            if (!this.Correction.BigrsCoef.TryGetValue(b.Id1, out dic))
                this.Correction.BigrsCoef.Add(b.Id1, dic = new SortedDictionary<int, float>());
            float val = 0;
            string txt = cell.Value == null ? "" : cell.Value.ToString();
            // Пустое значение снимает корректировку
            if (string.IsNullOrEmpty(txt))
            {
                dic.Remove(b.Id2);
                cell.Value = b.Signific;
                cell.Style.BackColor = this.m_Grid.DefaultCellStyle.BackColor;
            }
            else if (Dratalix.Util.MiscHelper.TryParseFloat(txt, ref val))
            {
                dic[b.Id2] = val;
                cell.Style.BackColor = System.Drawing.Color.LightGreen;
            }
            else
                return;
            if (this.Modified != null)
                this.Modified(this, EventArgs.Empty);
        }
    }
}
