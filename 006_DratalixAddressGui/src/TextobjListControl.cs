/*
 * Shows one or more parsed addresses side by side in a read-only grid and reports which address
 * object the user selects. Assigning Target rebuilds all columns and rows: several addresses get
 * one column each and one row per address level. A single address, or OneRegime, gets one row per
 * item, then rows for its parameters, and under OneRegime a third column of matched GAR objects
 * plus rows for a second address. m_Ignore mutes SelectionChanged during the rebuild, so
 * CurrentChanged reports only later selections, and Current reads the AddrObject kept in the
 * selected cell's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dratalix.Address;

namespace Dratalix.Address.Gui
{
    /// <summary>
    /// Контрол для визуального демонстрирования адреса
    /// </summary>
    public class TextobjListControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Addresses last assigned through Target; never null after an assignment, since null is
        /// replaced by an empty list.
        /// </summary>
        List<TextAddress> m_Target;

        /// <summary>
        /// Italic form of the control font for level labels, built in the constructor after
        /// InitializeComponent has set this.Font.
        /// </summary>
        Font m_Italic;
        /// <summary>
        /// Selects the one-address layout with a GAR column; it must be set before Target is
        /// assigned, because only the setter reads it.
        /// </summary>
        public bool OneRegime = false;

        public TextobjListControl()
        {
            InitializeComponent();
            this.m_Italic = new Font(this.Font, FontStyle.Italic);
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<TextAddress> Target
        {
            get { return m_Target; }
            set
            {
                m_Target = value ?? new List<TextAddress>();
                m_Ignore = 1;
                dataGridView1.Rows.Clear();
                if (OneRegime)
                {
                    // Drops every column but the level column and adds the element and GAR
                    // columns, giving the three columns that _setRow and _setRowParam write to
                    // under OneRegime.
                    while (dataGridView1.ColumnCount > 1)
                        dataGridView1.Columns.RemoveAt(dataGridView1.Columns.Count - 1);
                    DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                    col.ReadOnly = true;
                    col.HeaderText = string.Format("Элемент", dataGridView1.Columns.Count);
                    dataGridView1.Columns.Add(col);
                    col = new DataGridViewTextBoxColumn();
                    col.ReadOnly = true;
                    col.HeaderText = string.Format("ГАР-объект(ы)", dataGridView1.Columns.Count);
                    dataGridView1.Columns.Add(col);
                }
                else if (dataGridView1.ColumnCount != m_Target.Count + 1)
                {
                    // Columns are matched to one per address plus the level column; surplus ones
                    // are removed from the end.
                    if (dataGridView1.ColumnCount > m_Target.Count + 1)
                    {
                        while (dataGridView1.ColumnCount > m_Target.Count + 1)
                            dataGridView1.Columns.RemoveAt(dataGridView1.Columns.Count - 1);
                    }
                    else
                    {
                        while (dataGridView1.ColumnCount < m_Target.Count + 1)
                        {
                            // Growth stops once there are more than 10 columns: with 15 addresses
                            // columns are added up to 11, then a warning says 10 of 15 are shown,
                            // and the row loops below read only the first 10 addresses.
                            if (dataGridView1.ColumnCount > 10)
                            {
                                MessageBox.Show(string.Format("Из {0} выделенных адресов в таблице отобразили {1} адресов", m_Target.Count, dataGridView1.ColumnCount - 1), "Ограничение");
                                break;
                            }
                            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                            col.ReadOnly = true;
                            col.HeaderText = string.Format("Адрес {0}", dataGridView1.Columns.Count);
                            dataGridView1.Columns.Add(col);
                        }
                    }
                }
                // Rows follow this array's order, with Level3 before Level2 and default(AddrLevel)
                // last; a level gets rows only if at least one address has an item at it.
                foreach (AddrLevel lev in new AddrLevel[] { AddrLevel.Level1, AddrLevel.Level3, AddrLevel.Level2, AddrLevel.Level4, AddrLevel.Level5, AddrLevel.Level6, AddrLevel.Level7, 
                    AddrLevel.Level8, AddrLevel.Level9, AddrLevel.Level10, AddrLevel.Level11, AddrLevel.Level12, AddrLevel.Level13, AddrLevel.Level14, default(AddrLevel) })
                {
                    bool wasf = false;
                    foreach (TextAddress ta in m_Target)
                    {
                        if (ta.FindItemByLevel(lev) != null)
                            wasf = true;
                    }
                    if (wasf)
                    {
                        // Single-address layout: every item at this level gets its own row, and
                        // when the first additional item has this level, all additional items
                        // follow it; continue then skips the shared row below.
                        if (dataGridView1.ColumnCount == 2 || OneRegime)
                        {
                            if (m_Target.Count == 1)
                            {
                                foreach (AddrObject it in m_Target[0].Items)
                                {
                                    if (it.Level == lev)
                                    {
                                        DataGridViewRow r = dataGridView1.Rows[dataGridView1.Rows.Add()];
                                        _setRow(r, it, lev, m_Target[0].Alpha2);
                                        if (m_Target[0].AdditionalItems != null && m_Target[0].AdditionalItems.Count > 0 && m_Target[0].AdditionalItems[0].Level == lev)
                                        {
                                            foreach (AddrObject ai in m_Target[0].AdditionalItems)
                                            {
                                                r = dataGridView1.Rows[dataGridView1.Rows.Add()];
                                                _setRow(r, ai, lev, m_Target[0].Alpha2);
                                            }
                                        }
                                    }
                                }
                                continue;
                            }
                        }
                        // Shared row: the level name, then each shown address's item at that level
                        // in that address's column.
                        DataGridViewRow row = dataGridView1.Rows[dataGridView1.Rows.Add()];
                        row.Cells[0].Value = Dratalix.Address.AddressHelper.GetAddrLevelString(lev);
                        row.Cells[0].Style.Font = this.m_Italic;
                        for (int i = 0; i < dataGridView1.ColumnCount - 1; i++)
                        {
                            AddrObject it = m_Target[i].FindItemByLevel(lev);
                            row.Cells[i + 1].Value = it == null ? null : (object)it.ToString();
                            row.Cells[i + 1].Tag = it;
                            // Gray means no GAR match, light yellow more than one, white exactly
                            // one.
                            row.Cells[i + 1].Style.BackColor = (it == null || it.Gars.Count == 0 ? Color.LightGray : (it.Gars.Count > 1 ? Color.LightYellow : Color.White));
                            // With one address column the level cell carries the same item, so
                            // selecting it also sets Current.
                            if (dataGridView1.ColumnCount == 2)
                                row.Cells[0].Tag = (object)it;
                        }
                    }
                }
                // Parameters of a single address are listed after all level rows.
                if (dataGridView1.ColumnCount == 2 || OneRegime)
                {
                    if (m_Target.Count == 1)
                    {
                        foreach (KeyValuePair<ParamType, string> kp in m_Target[0].Params)
                        {
                            DataGridViewRow r = dataGridView1.Rows[dataGridView1.Rows.Add()];
                            this._setRowParam(r, kp.Key, kp.Value);
                        }
                    }
                }
                // Under OneRegime the second address is appended the same way, but its level list
                // leaves out default(AddrLevel).
                if (OneRegime && m_Target.Count == 1 && m_Target[0].SecondAddress != null)
                {
                    TextAddress ta = m_Target[0].SecondAddress;
                    foreach (AddrLevel lev in new AddrLevel[] { AddrLevel.Level1, AddrLevel.Level3, AddrLevel.Level2, AddrLevel.Level4, AddrLevel.Level5, AddrLevel.Level6, 
                        AddrLevel.Level7, AddrLevel.Level8, AddrLevel.Level9, AddrLevel.Level10, AddrLevel.Level11, AddrLevel.Level12, AddrLevel.Level13, AddrLevel.Level14 })
                    {
                        if (ta.FindItemByLevel(lev) != null)
                        {
                            foreach (AddrObject it in ta.Items)
                            {
                                if (it.Level == lev)
                                {
                                    DataGridViewRow r = dataGridView1.Rows[dataGridView1.Rows.Add()];
                                    _setRow(r, it, lev, ta.Alpha2);
                                    if (ta.AdditionalItems != null && ta.AdditionalItems.Count > 0 && ta.AdditionalItems[0].Level == lev)
                                    {
                                        foreach (AddrObject ai in ta.AdditionalItems)
                                        {
                                            r = dataGridView1.Rows[dataGridView1.Rows.Add()];
                                            _setRow(r, ai, lev, ta.Alpha2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (KeyValuePair<ParamType, string> kp in ta.Params)
                    {
                        DataGridViewRow r = dataGridView1.Rows[dataGridView1.Rows.Add()];
                        _setRowParam(r, kp.Key, kp.Value);
                    }
                }
                // Rebuild finished; selection changes from here on raise CurrentChanged.
                m_Ignore = 0;
            }
        }

        /// <summary>
        /// Fills a single-address row: level label in column 0, the item in column 1 and, under
        /// OneRegime, its GAR objects in column 2; the Tags of column 0 (and column 2 under
        /// OneRegime) also hold the item for Current.
        /// </summary>
        void _setRow(DataGridViewRow r, AddrObject it, AddrLevel lev, string alpha2)
        {
            r.Cells[0].Value = Dratalix.Address.AddressHelper.GetAddrLevelString(lev);
            r.Cells[0].Style.Font = this.m_Italic;
            r.Cells[1].Value = it == null ? null : (object)it.ToString();
            // A Level1 item with a non-null alpha2 shows as "item (alpha2)" and stays white
            // whatever its GAR matches.
            if (lev == AddrLevel.Level1 && alpha2 != null && it != null)
                r.Cells[1].Value = string.Format("{0} ({1})", it.ToString(), alpha2);
            r.Cells[1].Tag = it;
            r.Cells[1].Style.BackColor = (it != null && lev == AddrLevel.Level1 && alpha2 != null ? Color.White : (it == null || it.Gars.Count == 0 ? Color.LightGray : (it.Gars.Count > 1 ? Color.LightYellow : Color.White)));
            r.Cells[0].Tag = it;
            if (OneRegime)
            {
                r.Cells[2].Tag = it;
                r.Cells[2].Style.BackColor = r.Cells[1].Style.BackColor;
                if (it != null)
                {
                    if (it.Gars.Count > 0)
                    {
                        GarObject g = it.Gars[0];
                        r.Cells[2].Value = g.ToString();
                        // Yellow marks a first GAR object that CanBeEqualsGLevel rejects for this
                        // item.
                        if (!it.CanBeEqualsGLevel(g))
                            r.Cells[2].Style.BackColor = Color.Yellow;
                        // A second GAR object is added only when its text differs from the first;
                        // the cross object's first GAR object follows after " / ".
                        if (it.Gars.Count > 1 && it.Gars[1].ToString() != g.ToString())
                            r.Cells[2].Value = string.Format("{0}, {1}", r.Cells[2].Value, it.Gars[1].ToString());
                        if (it.CrossObject != null && it.CrossObject.Gars.Count > 0)
                            r.Cells[2].Value = string.Format("{0} / {1}", r.Cells[2].Value, it.CrossObject.Gars[0].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Parameter rows get no Tag, so selecting one makes Current null.
        /// </summary>
        void _setRowParam(DataGridViewRow r, ParamType typ, string val)
        {
            r.Cells[0].Value = string.Format("дополнительно ({0})", Dratalix.Address.AddressHelper.GetParamTypeString(typ));
            r.Cells[0].Style.Font = this.m_Italic;
            r.Cells[1].Value = val;
            r.Cells[0].Style.BackColor = r.Cells[1].Style.BackColor = Color.LightGoldenrodYellow;
            if (OneRegime)
                r.Cells[2].Style.BackColor = r.Cells[1].Style.BackColor;
        }

        /// <summary>
        /// Backing delegate for CurrentChanged, changed only through the compare-exchange loops
        /// below.
        /// </summary>
        EventHandler s;
        /// <summary>
        /// Сигнал, возникающий при выборе элемента списка
        /// </summary>
        public event EventHandler CurrentChanged
        {
            // Retries Delegate.Combine until no other thread has replaced s between the read and
            // CompareExchange, so concurrent subscriptions are not lost; remove does the same with
            // Delegate.Remove.
            add
            {
                EventHandler h;
                EventHandler h2;
                do
                {
                    h = this.s;
                    h2 = (EventHandler)Delegate.Combine(h, value);

                } while (h != System.Threading.Interlocked.CompareExchange<EventHandler>(ref s, h2, h));
            }
            remove
            {
                EventHandler h;
                EventHandler h2;
                do
                {
                    h = this.s;
                    h2 = (EventHandler)Delegate.Remove(h, value);

                } while (h != System.Threading.Interlocked.CompareExchange<EventHandler>(ref s, h2, h));
            }
        }

        int m_Ignore = 0;

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            // Skips notifications while Target rebuilds the rows, as Rows.Clear and Rows.Add also
            // change the selection.
            if (m_Ignore > 0)
                return;
            if (s != null)
                s(this, EventArgs.Empty);
        }
        /// <summary>
        /// Текущий объект
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AddrObject Current
        {
            get
            {
                // MultiSelect is off and selection is per cell, so this is the single selected
                // cell; no selection, or a Tag that is not an AddrObject, yields null.
                foreach (DataGridViewCell cell in dataGridView1.SelectedCells)
                {
                    AddrObject it = cell.Tag as AddrObject;
                    return it;
                }
                return null;
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColumnLevel;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid starts with two columns, level and element, which is the count the Target
        /// setter's column checks begin from.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ColumnLevel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnLevel,
            this.Column2});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.DefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 24;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridView1.Size = new System.Drawing.Size(465, 319);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.SelectionChanged += new System.EventHandler(this.dataGridView1_SelectionChanged);
            // 
            // ColumnLevel
            // 
            this.ColumnLevel.HeaderText = "Уровень";
            this.ColumnLevel.Name = "ColumnLevel";
            this.ColumnLevel.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "Элемент";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // TextobjListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "TextobjListControl";
            this.Size = new System.Drawing.Size(465, 319);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
