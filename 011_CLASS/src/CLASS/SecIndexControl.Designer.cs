namespace CLASS
{
    partial class SecIndexControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SecIndexControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbAddCsv = new System.Windows.Forms.ToolStripButton();
            this.tsbAddFolders = new System.Windows.Forms.ToolStripButton();
            this.openFileDialogCsv = new System.Windows.Forms.OpenFileDialog();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.rubricListControl1 = new CLASS.GUI.RubricListControl();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.itemListControl1 = new ITS.GUI.ItemListControl();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.itemListControl2 = new ITS.GUI.ItemListControl();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Tahoma", 10F);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddCsv,
            this.tsbAddFolders,
            this.toolStripSeparator1,
            this.tsbSave});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(639, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbAddCsv
            // 
            this.tsbAddCsv.Image = ((System.Drawing.Image)(resources.GetObject("tsbAddCsv.Image")));
            this.tsbAddCsv.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddCsv.Name = "tsbAddCsv";
            this.tsbAddCsv.Size = new System.Drawing.Size(138, 22);
            this.tsbAddCsv.Text = "Добавить из CSV";
            this.tsbAddCsv.ToolTipText = "Добавить из CSV-файла - это прото текстовой файл,\r\nв котором строки содержат имя рубрики, затем\r\nточка с запятой, затем текст в одну строку.\r\nРубрики могут повторяться.";
            this.tsbAddCsv.Click += new System.EventHandler(this.tsbAddCsv_Click);
            // 
            // tsbAddFolders
            // 
            this.tsbAddFolders.Image = ((System.Drawing.Image)(resources.GetObject("tsbAddFolders.Image")));
            this.tsbAddFolders.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddFolders.Name = "tsbAddFolders";
            this.tsbAddFolders.Size = new System.Drawing.Size(151, 22);
            this.tsbAddFolders.Text = "Добавить из папок";
            this.tsbAddFolders.ToolTipText = resources.GetString("tsbAddFolders.ToolTipText");
            this.tsbAddFolders.Click += new System.EventHandler(this.tsbAddFolders_Click);
            // 
            // openFileDialogCsv
            // 
            this.openFileDialogCsv.Filter = "CSV|*.csv|TXT|*.txt";
            this.openFileDialogCsv.Title = "Загрузка CSV-файла";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.rubricListControl1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(625, 369);
            this.splitContainer1.SplitterDistance = 328;
            this.splitContainer1.TabIndex = 1;
            // 
            // rubricListControl1
            // 
            this.rubricListControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rubricListControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rubricListControl1.Location = new System.Drawing.Point(0, 0);
            this.rubricListControl1.Margin = new System.Windows.Forms.Padding(4);
            this.rubricListControl1.Name = "rubricListControl1";
            this.rubricListControl1.Size = new System.Drawing.Size(328, 369);
            this.rubricListControl1.TabIndex = 0;
            this.rubricListControl1.CurrentChanged += new System.EventHandler(this.rubricListControl1_CurrentChanged);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.groupBox1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.groupBox2);
            this.splitContainer2.Size = new System.Drawing.Size(293, 369);
            this.splitContainer2.SplitterDistance = 184;
            this.splitContainer2.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.itemListControl1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(293, 184);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Термы";
            // 
            // itemListControl1
            // 
            this.itemListControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.itemListControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.itemListControl1.Location = new System.Drawing.Point(3, 19);
            this.itemListControl1.Margin = new System.Windows.Forms.Padding(4);
            this.itemListControl1.Name = "itemListControl1";
            this.itemListControl1.Size = new System.Drawing.Size(287, 162);
            this.itemListControl1.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.itemListControl2);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(293, 181);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Биграммы";
            // 
            // itemListControl2
            // 
            this.itemListControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.itemListControl2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.itemListControl2.Location = new System.Drawing.Point(3, 19);
            this.itemListControl2.Margin = new System.Windows.Forms.Padding(4);
            this.itemListControl2.Name = "itemListControl2";
            this.itemListControl2.Size = new System.Drawing.Size(287, 159);
            this.itemListControl2.TabIndex = 1;
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.Description = "Папка с подпапками";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 25);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(639, 404);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.splitContainer1);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(631, 375);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Рубрики";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "CSV|*.csv";
            this.saveFileDialog1.Title = "Выгрузка вторичного индекса";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbSave
            // 
            this.tsbSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSave.Image = ((System.Drawing.Image)(resources.GetObject("tsbSave.Image")));
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(23, 22);
            this.tsbSave.Text = "toolStripButton1";
            this.tsbSave.ToolTipText = "Выгрузить индекс в Excel";
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            // 
            // SecIndexControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "SecIndexControl";
            this.Size = new System.Drawing.Size(639, 429);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbAddCsv;
        private System.Windows.Forms.OpenFileDialog openFileDialogCsv;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private CLASS.GUI.RubricListControl rubricListControl1;
        private System.Windows.Forms.ToolStripButton tsbAddFolders;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private ITS.GUI.ItemListControl itemListControl1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private ITS.GUI.ItemListControl itemListControl2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbSave;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    }
}
