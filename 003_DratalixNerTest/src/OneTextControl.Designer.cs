namespace Dratalix.Ner.Test
{
    partial class OneTextControl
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OneTextControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.bOpen = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripComboBoxTextType = new System.Windows.Forms.ToolStripComboBox();
            this.tsbChooseAnals = new System.Windows.Forms.ToolStripButton();
            this.tsbLang = new System.Windows.Forms.ToolStripComboBox();
            this.tsbCorr = new System.Windows.Forms.ToolStripComboBox();
            this.bRun = new System.Windows.Forms.ToolStripButton();
            this.tsbRunOnServer = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.bSave = new System.Windows.Forms.ToolStripButton();
            this.tsbTransform1251 = new System.Windows.Forms.ToolStripButton();
            this.tsbKladr = new System.Windows.Forms.ToolStripButton();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.tsbStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.comboBoxTreeType = new System.Windows.Forms.ComboBox();
            this.checkBoxSort = new System.Windows.Forms.CheckBox();
            this.folderBrowserDialogKladr = new System.Windows.Forms.FolderBrowserDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.textControl1 = new TextControl1();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.semObjectListControl1 = new SemObjectListControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.semObjectsGraphControl1 = new SemObjectsGraphControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.morphologyControl1 = new MorphologyControl();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.tokensControl1 = new Dratalix.Ner.GUI.TokensControl();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.historyControl1 = new HistoryControl();
            this.tabPageNewSem = new System.Windows.Forms.TabPage();
            this.semanticNewControl1 = new Dratalix.Ner.GUI.SemanticNew.SemanticNewControl();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPageNewSem.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bOpen,
            this.toolStripSeparator1,
            this.toolStripComboBoxTextType,
            this.tsbChooseAnals,
            this.tsbLang,
            this.tsbCorr,
            this.bRun,
            this.tsbRunOnServer,
            this.toolStripSeparator2,
            this.bSave,
            this.tsbTransform1251,
            this.tsbKladr,
            this.toolStripProgressBar1,
            this.tsbStop,
            this.toolStripLabel1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1639, 30);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // bOpen
            // 
            this.bOpen.Image = ((System.Drawing.Image)(resources.GetObject("bOpen.Image")));
            this.bOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bOpen.Name = "bOpen";
            this.bOpen.Size = new System.Drawing.Size(119, 27);
            this.bOpen.Text = "Загрузить";
            this.bOpen.ToolTipText = "Загрузить текст(ы) из файла или файлов";
            this.bOpen.Click += new System.EventHandler(this.bOpen_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // toolStripComboBoxTextType
            // 
            this.toolStripComboBoxTextType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxTextType.Name = "toolStripComboBoxTextType";
            this.toolStripComboBoxTextType.Size = new System.Drawing.Size(227, 30);
            this.toolStripComboBoxTextType.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxTextType_SelectedIndexChanged);
            // 
            // tsbChooseAnals
            // 
            this.tsbChooseAnals.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbChooseAnals.Image = ((System.Drawing.Image)(resources.GetObject("tsbChooseAnals.Image")));
            this.tsbChooseAnals.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbChooseAnals.Name = "tsbChooseAnals";
            this.tsbChooseAnals.Size = new System.Drawing.Size(29, 27);
            this.tsbChooseAnals.Text = "...";
            this.tsbChooseAnals.ToolTipText = "Отключить некоторые анализаторы";
            this.tsbChooseAnals.Click += new System.EventHandler(this.tsbChooseAnals_Click);
            // 
            // tsbLang
            // 
            this.tsbLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsbLang.Items.AddRange(new object[] {
            "",
            "RU",
            "UA",
            "BY",
            "KZ"});
            this.tsbLang.Name = "tsbLang";
            this.tsbLang.Size = new System.Drawing.Size(99, 30);
            this.tsbLang.ToolTipText = "Язык по умолчанию";
            // 
            // tsbCorr
            // 
            this.tsbCorr.Items.AddRange(new object[] {
            "Не корр.",
            "Корр. объед.",
            "Корр. ошибки",
            "Корр. всё"});
            this.tsbCorr.Name = "tsbCorr";
            this.tsbCorr.Size = new System.Drawing.Size(99, 30);
            this.tsbCorr.ToolTipText = "Корректировать ли исходный текст\r\n(ошибки, пробелы внутри слов)";
            // 
            // bRun
            // 
            this.bRun.Image = ((System.Drawing.Image)(resources.GetObject("bRun.Image")));
            this.bRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRun.Name = "bRun";
            this.bRun.Size = new System.Drawing.Size(135, 27);
            this.bRun.Text = "Обработать";
            this.bRun.Click += new System.EventHandler(this.bRun_Click);
            // 
            // tsbRunOnServer
            // 
            this.tsbRunOnServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRunOnServer.Image = ((System.Drawing.Image)(resources.GetObject("tsbRunOnServer.Image")));
            this.tsbRunOnServer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRunOnServer.Name = "tsbRunOnServer";
            this.tsbRunOnServer.Size = new System.Drawing.Size(23, 27);
            this.tsbRunOnServer.Text = "toolStripButton1";
            this.tsbRunOnServer.ToolTipText = "Обработать на сервере ";
            this.tsbRunOnServer.Click += new System.EventHandler(this.tsbRunOnServer_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 30);
            // 
            // bSave
            // 
            this.bSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bSave.Image = ((System.Drawing.Image)(resources.GetObject("bSave.Image")));
            this.bSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(23, 27);
            this.bSave.Text = "Сохранить";
            this.bSave.ToolTipText = "Сохранить текущий текст в файле";
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // tsbTransform1251
            // 
            this.tsbTransform1251.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbTransform1251.Image = ((System.Drawing.Image)(resources.GetObject("tsbTransform1251.Image")));
            this.tsbTransform1251.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTransform1251.Name = "tsbTransform1251";
            this.tsbTransform1251.Size = new System.Drawing.Size(23, 27);
            this.tsbTransform1251.Text = "Transform 1252->1251";
            this.tsbTransform1251.Visible = false;
            this.tsbTransform1251.Click += new System.EventHandler(this.tsbTransform1251_Click);
            // 
            // tsbKladr
            // 
            this.tsbKladr.Image = ((System.Drawing.Image)(resources.GetObject("tsbKladr.Image")));
            this.tsbKladr.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbKladr.Name = "tsbKladr";
            this.tsbKladr.Size = new System.Drawing.Size(91, 27);
            this.tsbKladr.Text = "КЛАДР";
            this.tsbKladr.Visible = false;
            this.tsbKladr.Click += new System.EventHandler(this.tsbKladr_Click);
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(267, 27);
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // tsbStop
            // 
            this.tsbStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbStop.Image = ((System.Drawing.Image)(resources.GetObject("tsbStop.Image")));
            this.tsbStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbStop.Name = "tsbStop";
            this.tsbStop.Size = new System.Drawing.Size(23, 27);
            this.tsbStop.Text = "Прервать";
            this.tsbStop.Click += new System.EventHandler(this.tsbStop_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(121, 27);
            this.toolStripLabel1.Text = "Обработка...";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Multiselect = true;
            this.openFileDialog1.Title = "Выберите файл или несколько файлов";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Title = "Выберите файл для сохранения";
            // 
            // comboBoxTreeType
            // 
            this.comboBoxTreeType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTreeType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTreeType.FormattingEnabled = true;
            this.comboBoxTreeType.Items.AddRange(new object[] {
            "Нет",
            "По \"часть-целое\"",
            "По \"общее-частное\"",
            "По типам"});
            this.comboBoxTreeType.Location = new System.Drawing.Point(1511, 0);
            this.comboBoxTreeType.Margin = new System.Windows.Forms.Padding(4);
            this.comboBoxTreeType.Name = "comboBoxTreeType";
            this.comboBoxTreeType.Size = new System.Drawing.Size(117, 24);
            this.comboBoxTreeType.TabIndex = 5;
            this.toolTip1.SetToolTip(this.comboBoxTreeType, "Как группировать объекты при выводе");
            this.comboBoxTreeType.SelectedIndexChanged += new System.EventHandler(this.comboBoxTreeType_SelectedIndexChanged);
            // 
            // checkBoxSort
            // 
            this.checkBoxSort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxSort.AutoSize = true;
            this.checkBoxSort.Checked = true;
            this.checkBoxSort.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSort.Location = new System.Drawing.Point(1390, 0);
            this.checkBoxSort.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxSort.Name = "checkBoxSort";
            this.checkBoxSort.Size = new System.Drawing.Size(113, 21);
            this.checkBoxSort.TabIndex = 6;
            this.checkBoxSort.Text = "сортировать";
            this.toolTip1.SetToolTip(this.checkBoxSort, "Сортировать ли объекты при выводе");
            this.checkBoxSort.UseVisualStyleBackColor = true;
            this.checkBoxSort.CheckedChanged += new System.EventHandler(this.checkBoxSort_CheckedChanged);
            // 
            // folderBrowserDialogKladr
            // 
            this.folderBrowserDialogKladr.Description = "Выберите директорию с dbf-файлами КЛАДРа";
            this.folderBrowserDialogKladr.RootFolder = System.Environment.SpecialFolder.MyComputer;
            this.folderBrowserDialogKladr.ShowNewFolderButton = false;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 30);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(4);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.textControl1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Size = new System.Drawing.Size(1639, 611);
            this.splitContainer1.SplitterDistance = 540;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 1;
            // 
            // textControl1
            // 
            this.textControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.textControl1.Location = new System.Drawing.Point(0, 0);
            this.textControl1.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.textControl1.Name = "textControl1";
            this.textControl1.Size = new System.Drawing.Size(540, 611);
            this.textControl1.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage6);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPageNewSem);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1094, 611);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.semObjectListControl1);
            this.tabPage6.Location = new System.Drawing.Point(4, 29);
            this.tabPage6.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage6.Size = new System.Drawing.Size(1086, 578);
            this.tabPage6.TabIndex = 5;
            this.tabPage6.Text = "Сущности";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // semObjectListControl1
            // 
            this.semObjectListControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.semObjectListControl1.GroupByTypes = true;
            this.semObjectListControl1.Location = new System.Drawing.Point(4, 4);
            this.semObjectListControl1.Margin = new System.Windows.Forms.Padding(5);
            this.semObjectListControl1.Name = "semObjectListControl1";
            this.semObjectListControl1.Size = new System.Drawing.Size(1078, 570);
            this.semObjectListControl1.TabIndex = 0;
            this.semObjectListControl1.TargetList2 = null;
            this.semObjectListControl1.CurrentChanged += new System.EventHandler(this.semObjectListControl1_CurrentChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.semObjectsGraphControl1);
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage1.Size = new System.Drawing.Size(1086, 578);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Сущности (граф)";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // semObjectsGraphControl1
            // 
            this.semObjectsGraphControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.semObjectsGraphControl1.Location = new System.Drawing.Point(4, 4);
            this.semObjectsGraphControl1.Margin = new System.Windows.Forms.Padding(5);
            this.semObjectsGraphControl1.Name = "semObjectsGraphControl1";
            this.semObjectsGraphControl1.Size = new System.Drawing.Size(1078, 570);
            this.semObjectsGraphControl1.TabIndex = 0;
            this.semObjectsGraphControl1.CurrentChanged += new System.EventHandler(this.semObjectsGraphControl1_CurrentChanged);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.morphologyControl1);
            this.tabPage3.Location = new System.Drawing.Point(4, 29);
            this.tabPage3.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage3.Size = new System.Drawing.Size(1086, 578);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Морфология";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // morphologyControl1
            // 
            this.morphologyControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.morphologyControl1.Location = new System.Drawing.Point(4, 4);
            this.morphologyControl1.Margin = new System.Windows.Forms.Padding(5);
            this.morphologyControl1.Name = "morphologyControl1";
            this.morphologyControl1.Size = new System.Drawing.Size(1078, 570);
            this.morphologyControl1.TabIndex = 0;
            this.morphologyControl1.CurrentSelectionChanged += new System.EventHandler(this.morphologyControl1_CurrentSelectionChanged);
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.tokensControl1);
            this.tabPage5.Location = new System.Drawing.Point(4, 29);
            this.tabPage5.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage5.Size = new System.Drawing.Size(1086, 578);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Токены";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // tokensControl1
            // 
            this.tokensControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tokensControl1.Location = new System.Drawing.Point(4, 4);
            this.tokensControl1.Margin = new System.Windows.Forms.Padding(5);
            this.tokensControl1.Name = "tokensControl1";
            this.tokensControl1.Size = new System.Drawing.Size(1078, 570);
            this.tokensControl1.TabIndex = 0;
            this.tokensControl1.CurrentChanged += new System.EventHandler(this.tokensControl1_CurrentChanged);
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.historyControl1);
            this.tabPage4.Location = new System.Drawing.Point(4, 29);
            this.tabPage4.Margin = new System.Windows.Forms.Padding(4);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(4);
            this.tabPage4.Size = new System.Drawing.Size(1086, 578);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "История применений";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // historyControl1
            // 
            this.historyControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.historyControl1.Location = new System.Drawing.Point(4, 4);
            this.historyControl1.Margin = new System.Windows.Forms.Padding(5);
            this.historyControl1.Name = "historyControl1";
            this.historyControl1.Size = new System.Drawing.Size(1078, 570);
            this.historyControl1.TabIndex = 0;
            this.historyControl1.HighlightItemChanged += new System.EventHandler(this.historyControl1_HighlightItemChanged);
            // 
            // tabPageNewSem
            // 
            this.tabPageNewSem.Controls.Add(this.semanticNewControl1);
            this.tabPageNewSem.Location = new System.Drawing.Point(4, 29);
            this.tabPageNewSem.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageNewSem.Name = "tabPageNewSem";
            this.tabPageNewSem.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageNewSem.Size = new System.Drawing.Size(1086, 578);
            this.tabPageNewSem.TabIndex = 7;
            this.tabPageNewSem.Text = "Семантика";
            this.tabPageNewSem.UseVisualStyleBackColor = true;
            // 
            // semanticNewControl1
            // 
            this.semanticNewControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.semanticNewControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.semanticNewControl1.Location = new System.Drawing.Point(4, 4);
            this.semanticNewControl1.Margin = new System.Windows.Forms.Padding(5);
            this.semanticNewControl1.Name = "semanticNewControl1";
            this.semanticNewControl1.Size = new System.Drawing.Size(1078, 570);
            this.semanticNewControl1.TabIndex = 0;
            this.semanticNewControl1.CurrentChanged += new System.EventHandler(this.semanticNewControl1_CurrentChanged);
            // 
            // OneTextControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxSort);
            this.Controls.Add(this.comboBoxTreeType);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "OneTextControl";
            this.Size = new System.Drawing.Size(1639, 641);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage6.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage5.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.tabPageNewSem.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private TextControl1 textControl1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private SemObjectsGraphControl semObjectsGraphControl1;
        private MorphologyControl morphologyControl1;
        private HistoryControl historyControl1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripButton bOpen;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton bRun;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton bSave;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.TabPage tabPage6;
        private SemObjectListControl semObjectListControl1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxTextType;
        private System.Windows.Forms.ComboBox comboBoxTreeType;
        private Dratalix.Ner.GUI.TokensControl tokensControl1;
        private System.Windows.Forms.ToolStripButton tsbTransform1251;
        private System.Windows.Forms.CheckBox checkBoxSort;
        private System.Windows.Forms.ToolStripButton tsbKladr;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialogKladr;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripButton tsbStop;
        private System.Windows.Forms.ToolStripComboBox tsbLang;
        private System.Windows.Forms.ToolStripComboBox tsbCorr;
        private System.Windows.Forms.TabPage tabPageNewSem;
        private Dratalix.Ner.GUI.SemanticNew.SemanticNewControl semanticNewControl1;
        private System.Windows.Forms.ToolStripButton tsbChooseAnals;
        private System.Windows.Forms.ToolStripButton tsbRunOnServer;
    }
}
