namespace ITS {
    partial class TermListControl {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный konstruktorom компонентов

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent() {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TermListControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbUpdate = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelMsg = new System.Windows.Forms.ToolStripLabel();
            this.toolStripButtonParams = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripComboBoxParts = new System.Windows.Forms.ToolStripComboBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.columnSpel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnCurse = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnTotalCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnPersons = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSign = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSamples = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Tahoma", 10F);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbUpdate,
            this.toolStripLabelMsg,
            this.toolStripButtonParams,
            this.toolStripSeparator1,
            this.toolStripComboBoxParts});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(532, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbUpdate
            // 
            this.tsbUpdate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbUpdate.Image = ((System.Drawing.Image)(resources.GetObject("tsbUpdate.Image")));
            this.tsbUpdate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUpdate.Name = "tsbUpdate";
            this.tsbUpdate.Size = new System.Drawing.Size(23, 22);
            this.tsbUpdate.Text = "toolStripButton1";
            this.tsbUpdate.ToolTipText = "Обновить таблицу";
            this.tsbUpdate.Click += new System.EventHandler(this.tsbUpdate_Click);
            // 
            // toolStripLabelMsg
            // 
            this.toolStripLabelMsg.Name = "toolStripLabelMsg";
            this.toolStripLabelMsg.Size = new System.Drawing.Size(67, 22);
            this.toolStripLabelMsg.Text = "0 термов";
            // 
            // toolStripButtonParams
            // 
            this.toolStripButtonParams.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonParams.Image")));
            this.toolStripButtonParams.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonParams.Name = "toolStripButtonParams";
            this.toolStripButtonParams.Size = new System.Drawing.Size(107, 22);
            this.toolStripButtonParams.Text = "Фильтрация";
            this.toolStripButtonParams.ToolTipText = "Фильтрация списка термов";
            this.toolStripButtonParams.Click += new System.EventHandler(this.toolStripButtonFilter_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripComboBoxParts
            // 
            this.toolStripComboBoxParts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxParts.Name = "toolStripComboBoxParts";
            this.toolStripComboBoxParts.Size = new System.Drawing.Size(171, 25);
            this.toolStripComboBoxParts.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxParts_SelectedIndexChanged);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnSpel,
            this.columnCurse,
            this.columnTotalCount,
            this.columnPersons,
            this.columnSign,
            this.columnSamples});
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 25);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridView1.Size = new System.Drawing.Size(532, 411);
            this.dataGridView1.TabIndex = 1;
            this.dataGridView1.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellEndEdit);
            this.dataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView1_CellPainting);
            this.dataGridView1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_ColumnHeaderMouseClick);
            this.dataGridView1.SelectionChanged += new System.EventHandler(this.dataGridView1_SelectionChanged);
            // 
            // columnSpel
            // 
            this.columnSpel.HeaderText = "Терм";
            this.columnSpel.Name = "ColumnSpel";
            this.columnSpel.ReadOnly = true;
            this.columnSpel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // columnCurse
            // 
            this.columnCurse.FillWeight = 10F;
            this.columnCurse.HeaderText = "Ненорм.";
            this.columnCurse.Name = "ColumnCurse";
            this.columnCurse.ReadOnly = true;
            this.columnCurse.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // columnTotalCount
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.columnTotalCount.DefaultCellStyle = dataGridViewCellStyle1;
            this.columnTotalCount.FillWeight = 20F;
            this.columnTotalCount.HeaderText = "Употреблений";
            this.columnTotalCount.Name = "ColumnTotalCount";
            this.columnTotalCount.ReadOnly = true;
            this.columnTotalCount.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnTotalCount.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // columnPersons
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.columnPersons.DefaultCellStyle = dataGridViewCellStyle2;
            this.columnPersons.FillWeight = 15F;
            this.columnPersons.HeaderText = "Персон";
            this.columnPersons.Name = "ColumnPersons";
            this.columnPersons.ReadOnly = true;
            this.columnPersons.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnPersons.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // columnSign
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.columnSign.DefaultCellStyle = dataGridViewCellStyle3;
            this.columnSign.FillWeight = 20F;
            this.columnSign.HeaderText = "Значимость";
            this.columnSign.Name = "ColumnSign";
            this.columnSign.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnSign.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // columnSamples
            // 
            this.columnSamples.HeaderText = "Исходные фрагменты";
            this.columnSamples.Name = "ColumnSamples";
            this.columnSamples.ReadOnly = true;
            this.columnSamples.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // TermListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "TermListControl";
            this.Size = new System.Drawing.Size(532, 436);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.ToolStripLabel toolStripLabelMsg;
        private System.Windows.Forms.ToolStripButton toolStripButtonParams;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxParts;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSpel;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnCurse;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnTotalCount;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnPersons;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSign;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSamples;
        private System.Windows.Forms.ToolStripButton tsbUpdate;
    }

}
