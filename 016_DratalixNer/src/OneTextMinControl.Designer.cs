namespace Dratalix.Ner
{
    partial class OneTextMinControl 
    {
        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OneTextMinControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.bOpen = new System.Windows.Forms.ToolStripButton();
            this.bRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripComboBoxTextType = new System.Windows.Forms.ToolStripComboBox();
            this.tsbLang = new System.Windows.Forms.ToolStripComboBox();
            this.tsbCorr = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.tsbStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.checkBoxSort = new System.Windows.Forms.CheckBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.textControl1 = new Dratalix.Ner.TextControl1();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageObjList = new System.Windows.Forms.TabPage();
            this.semObjectListControl1 = new Dratalix.Ner.Test.SemObjectListControl();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.tsbObjTreeType = new System.Windows.Forms.ToolStripComboBox();
            this.tabPageObjGraph = new System.Windows.Forms.TabPage();
            this.semObjectsGraphControl1 = new Dratalix.Ner.Test.SemObjectsGraphControl();
            this.tabPageMorph = new System.Windows.Forms.TabPage();
            this.morphologyControl1 = new Dratalix.Ner.Test.MorphologyControl();
            this.tabPageTokens = new System.Windows.Forms.TabPage();
            this.tokensControl1 = new Dratalix.Ner.GUI.TokensControl();
            this.tabPageHist = new System.Windows.Forms.TabPage();
            this.historyControl1 = new Dratalix.Ner.Test.HistoryControl();
            this.tabPageSem = new System.Windows.Forms.TabPage();
            this.semanticNewControl1 = new Dratalix.Ner.GUI.SemanticNew.SemanticNewControl();
            this.folderBrowserDialogKladr = new System.Windows.Forms.FolderBrowserDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tsbRunOnServer = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageObjList.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.tabPageObjGraph.SuspendLayout();
            this.tabPageMorph.SuspendLayout();
            this.tabPageTokens.SuspendLayout();
            this.tabPageHist.SuspendLayout();
            this.tabPageSem.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bOpen,
            this.bRun,
            this.tsbRunOnServer,
            this.toolStripSeparator1,
            this.toolStripComboBoxTextType,
            this.tsbLang,
            this.tsbCorr,
            this.toolStripSeparator2,
            this.toolStripProgressBar1,
            this.tsbStop,
            this.toolStripLabel1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1041, 28);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // bOpen
            // 
            this.bOpen.Image = ((System.Drawing.Image)(resources.GetObject("bOpen.Image")));
            this.bOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bOpen.Name = "bOpen";
            this.bOpen.Size = new System.Drawing.Size(119, 25);
            this.bOpen.Text = "Загрузить";
            this.bOpen.ToolTipText = "Загрузить текст(ы) из файла или файлов.\r\nФорматы файлов - любые.";
            this.bOpen.Click += new System.EventHandler(this.bOpen_Click);
            // 
            // bRun
            // 
            this.bRun.Image = ((System.Drawing.Image)(resources.GetObject("bRun.Image")));
            this.bRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRun.Name = "bRun";
            this.bRun.Size = new System.Drawing.Size(135, 25);
            this.bRun.Text = "Обработать";
            this.bRun.ToolTipText = "Обработать текущий текст";
            this.bRun.Click += new System.EventHandler(this.bRun_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripComboBoxTextType
            // 
            this.toolStripComboBoxTextType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxTextType.Name = "toolStripComboBoxTextType";
            this.toolStripComboBoxTextType.Size = new System.Drawing.Size(227, 28);
            this.toolStripComboBoxTextType.ToolTipText = "Специфический анализатор";
            this.toolStripComboBoxTextType.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxTextType_SelectedIndexChanged);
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
            this.tsbLang.Size = new System.Drawing.Size(99, 28);
            this.tsbLang.ToolTipText = "Язык по умолчанию,\r\nесли не задан, то определяется автоматом.";
            // 
            // tsbCorr
            // 
            this.tsbCorr.Items.AddRange(new object[] {
            "Не корр.",
            "Корр. объед.",
            "Корр. ошибки",
            "Корр. всё"});
            this.tsbCorr.Name = "tsbCorr";
            this.tsbCorr.Size = new System.Drawing.Size(99, 28);
            this.tsbCorr.ToolTipText = "Корректировать ли исходный текст\r\n(ошибки, пробелы внутри слов)";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(200, 25);
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // tsbStop
            // 
            this.tsbStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbStop.Image = ((System.Drawing.Image)(resources.GetObject("tsbStop.Image")));
            this.tsbStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbStop.Name = "tsbStop";
            this.tsbStop.Size = new System.Drawing.Size(23, 25);
            this.tsbStop.Text = "Прервать";
            this.tsbStop.Click += new System.EventHandler(this.tsbStop_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(121, 21);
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
            // checkBoxSort
            // 
            this.checkBoxSort.AutoSize = true;
            this.checkBoxSort.Checked = true;
            this.checkBoxSort.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSort.Location = new System.Drawing.Point(213, 7);
            this.checkBoxSort.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxSort.Name = "checkBoxSort";
            this.checkBoxSort.Size = new System.Drawing.Size(140, 24);
            this.checkBoxSort.TabIndex = 6;
            this.checkBoxSort.Text = "сортировать";
            this.toolTip1.SetToolTip(this.checkBoxSort, "Сортировать ли объекты при выводе\r\n(на вкладке \"Объекты\")");
            this.checkBoxSort.UseVisualStyleBackColor = true;
            this.checkBoxSort.CheckedChanged += new System.EventHandler(this.checkBoxSort_CheckedChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 28);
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
            this.splitContainer1.Size = new System.Drawing.Size(1041, 552);
            this.splitContainer1.SplitterDistance = 342;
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
            this.textControl1.Size = new System.Drawing.Size(342, 552);
            this.textControl1.TabIndex = 0;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageObjList);
            this.tabControl1.Controls.Add(this.tabPageObjGraph);
            this.tabControl1.Controls.Add(this.tabPageMorph);
            this.tabControl1.Controls.Add(this.tabPageTokens);
            this.tabControl1.Controls.Add(this.tabPageHist);
            this.tabControl1.Controls.Add(this.tabPageSem);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(694, 552);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPageObjList
            // 
            this.tabPageObjList.Controls.Add(this.semObjectListControl1);
            this.tabPageObjList.Controls.Add(this.checkBoxSort);
            this.tabPageObjList.Controls.Add(this.toolStrip2);
            this.tabPageObjList.Location = new System.Drawing.Point(4, 29);
            this.tabPageObjList.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageObjList.Name = "tabPageObjList";
            this.tabPageObjList.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageObjList.Size = new System.Drawing.Size(686, 519);
            this.tabPageObjList.TabIndex = 5;
            this.tabPageObjList.Text = "Сущности (список)";
            this.tabPageObjList.UseVisualStyleBackColor = true;
            // 
            // semObjectListControl1
            // 
            this.semObjectListControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.semObjectListControl1.GroupByTypes = true;
            this.semObjectListControl1.Location = new System.Drawing.Point(4, 35);
            this.semObjectListControl1.Margin = new System.Windows.Forms.Padding(5);
            this.semObjectListControl1.Name = "semObjectListControl1";
            this.semObjectListControl1.ShowXml = true;
            this.semObjectListControl1.Size = new System.Drawing.Size(678, 480);
            this.semObjectListControl1.TabIndex = 0;
            this.semObjectListControl1.TargetList2 = null;
            this.semObjectListControl1.CurrentChanged += new System.EventHandler(this.semObjectListControl1_CurrentChanged);
            this.semObjectListControl1.Load += new System.EventHandler(this.semObjectListControl1_Load);
            // 
            // toolStrip2
            // 
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbObjTreeType});
            this.toolStrip2.Location = new System.Drawing.Point(4, 4);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(678, 31);
            this.toolStrip2.TabIndex = 1;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // tsbObjTreeType
            // 
            this.tsbObjTreeType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsbObjTreeType.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.tsbObjTreeType.Items.AddRange(new object[] {
            "Нет",
            "По \"часть-целое\"",
            "По \"общее-частное\"",
            "По типам"});
            this.tsbObjTreeType.Name = "tsbObjTreeType";
            this.tsbObjTreeType.Size = new System.Drawing.Size(160, 31);
            this.tsbObjTreeType.ToolTipText = "Как группировать объекты";
            this.tsbObjTreeType.SelectedIndexChanged += new System.EventHandler(this.comboBoxTreeType_SelectedIndexChanged);
            // 
            // tabPageObjGraph
            // 
            this.tabPageObjGraph.Controls.Add(this.semObjectsGraphControl1);
            this.tabPageObjGraph.Location = new System.Drawing.Point(4, 29);
            this.tabPageObjGraph.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageObjGraph.Name = "tabPageObjGraph";
            this.tabPageObjGraph.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageObjGraph.Size = new System.Drawing.Size(686, 519);
            this.tabPageObjGraph.TabIndex = 0;
            this.tabPageObjGraph.Text = "Сущности (граф)";
            this.tabPageObjGraph.UseVisualStyleBackColor = true;
            // 
            // semObjectsGraphControl1
            // 
            this.semObjectsGraphControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.semObjectsGraphControl1.Location = new System.Drawing.Point(4, 4);
            this.semObjectsGraphControl1.Margin = new System.Windows.Forms.Padding(5);
            this.semObjectsGraphControl1.Name = "semObjectsGraphControl1";
            this.semObjectsGraphControl1.Size = new System.Drawing.Size(678, 511);
            this.semObjectsGraphControl1.TabIndex = 0;
            this.semObjectsGraphControl1.CurrentChanged += new System.EventHandler(this.semObjectsGraphControl1_CurrentChanged);
            // 
            // tabPageMorph
            // 
            this.tabPageMorph.Controls.Add(this.morphologyControl1);
            this.tabPageMorph.Location = new System.Drawing.Point(4, 29);
            this.tabPageMorph.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageMorph.Name = "tabPageMorph";
            this.tabPageMorph.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageMorph.Size = new System.Drawing.Size(686, 519);
            this.tabPageMorph.TabIndex = 2;
            this.tabPageMorph.Text = "Морфология";
            this.tabPageMorph.UseVisualStyleBackColor = true;
            // 
            // morphologyControl1
            // 
            this.morphologyControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.morphologyControl1.Location = new System.Drawing.Point(4, 4);
            this.morphologyControl1.Margin = new System.Windows.Forms.Padding(5);
            this.morphologyControl1.Name = "morphologyControl1";
            this.morphologyControl1.Size = new System.Drawing.Size(678, 511);
            this.morphologyControl1.TabIndex = 0;
            this.morphologyControl1.CurrentSelectionChanged += new System.EventHandler(this.morphologyControl1_CurrentSelectionChanged);
            // 
            // tabPageTokens
            // 
            this.tabPageTokens.Controls.Add(this.tokensControl1);
            this.tabPageTokens.Location = new System.Drawing.Point(4, 29);
            this.tabPageTokens.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageTokens.Name = "tabPageTokens";
            this.tabPageTokens.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageTokens.Size = new System.Drawing.Size(686, 519);
            this.tabPageTokens.TabIndex = 4;
            this.tabPageTokens.Text = "Токены";
            this.tabPageTokens.UseVisualStyleBackColor = true;
            // 
            // tokensControl1
            // 
            this.tokensControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tokensControl1.Location = new System.Drawing.Point(4, 4);
            this.tokensControl1.Margin = new System.Windows.Forms.Padding(5);
            this.tokensControl1.Name = "tokensControl1";
            this.tokensControl1.Size = new System.Drawing.Size(678, 511);
            this.tokensControl1.TabIndex = 0;
            this.tokensControl1.CurrentChanged += new System.EventHandler(this.tokensControl1_CurrentChanged);
            // 
            // tabPageHist
            // 
            this.tabPageHist.Controls.Add(this.historyControl1);
            this.tabPageHist.Location = new System.Drawing.Point(4, 29);
            this.tabPageHist.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageHist.Name = "tabPageHist";
            this.tabPageHist.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageHist.Size = new System.Drawing.Size(686, 519);
            this.tabPageHist.TabIndex = 3;
            this.tabPageHist.Text = "Протокол обработки";
            this.tabPageHist.UseVisualStyleBackColor = true;
            // 
            // historyControl1
            // 
            this.historyControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.historyControl1.Location = new System.Drawing.Point(4, 4);
            this.historyControl1.Margin = new System.Windows.Forms.Padding(5);
            this.historyControl1.Name = "historyControl1";
            this.historyControl1.Size = new System.Drawing.Size(678, 511);
            this.historyControl1.TabIndex = 0;
            this.historyControl1.HighlightItemChanged += new System.EventHandler(this.historyControl1_HighlightItemChanged);
            // 
            // tabPageSem
            // 
            this.tabPageSem.Controls.Add(this.semanticNewControl1);
            this.tabPageSem.Location = new System.Drawing.Point(4, 29);
            this.tabPageSem.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageSem.Name = "tabPageSem";
            this.tabPageSem.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageSem.Size = new System.Drawing.Size(686, 519);
            this.tabPageSem.TabIndex = 6;
            this.tabPageSem.Text = "Семантика";
            this.tabPageSem.UseVisualStyleBackColor = true;
            // 
            // semanticNewControl1
            // 
            this.semanticNewControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.semanticNewControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.semanticNewControl1.Location = new System.Drawing.Point(4, 4);
            this.semanticNewControl1.Margin = new System.Windows.Forms.Padding(5);
            this.semanticNewControl1.Name = "semanticNewControl1";
            this.semanticNewControl1.Size = new System.Drawing.Size(678, 511);
            this.semanticNewControl1.TabIndex = 0;
            this.semanticNewControl1.CurrentChanged += new System.EventHandler(this.semanticNewControl1_CurrentChanged);
            // 
            // folderBrowserDialogKladr
            // 
            this.folderBrowserDialogKladr.Description = "Выберите директорию с dbf-файлами КЛАДРа";
            this.folderBrowserDialogKladr.RootFolder = System.Environment.SpecialFolder.MyComputer;
            this.folderBrowserDialogKladr.ShowNewFolderButton = false;
            // 
            // tsbRunOnServer
            // 
            this.tsbRunOnServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRunOnServer.Image = ((System.Drawing.Image)(resources.GetObject("tsbRunOnServer.Image")));
            this.tsbRunOnServer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRunOnServer.Name = "tsbRunOnServer";
            this.tsbRunOnServer.Size = new System.Drawing.Size(23, 25);
            this.tsbRunOnServer.Text = "toolStripButton1";
            this.tsbRunOnServer.ToolTipText = "Обработать на сервере \r\n(по адресу http://localhost:1111)";
            this.tsbRunOnServer.Click += new System.EventHandler(this.tsbRunOnServer_Click);
            // 
            // OneTextMinControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "OneTextMinControl";
            this.Size = new System.Drawing.Size(1041, 580);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPageObjList.ResumeLayout(false);
            this.tabPageObjList.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPageObjGraph.ResumeLayout(false);
            this.tabPageMorph.ResumeLayout(false);
            this.tabPageTokens.ResumeLayout(false);
            this.tabPageHist.ResumeLayout(false);
            this.tabPageSem.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private TextControl1 textControl1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageObjGraph;
        private System.Windows.Forms.TabPage tabPageMorph;
        private System.Windows.Forms.TabPage tabPageHist;
        private System.Windows.Forms.ToolStripButton bOpen;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton bRun;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private Dratalix.Ner.Test.SemObjectsGraphControl semObjectsGraphControl1;
        private Dratalix.Ner.Test.MorphologyControl morphologyControl1;
        private Dratalix.Ner.Test.HistoryControl historyControl1;
        private System.Windows.Forms.TabPage tabPageTokens;
        private Dratalix.Ner.GUI.TokensControl tokensControl1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxTextType;
        private System.Windows.Forms.TabPage tabPageObjList;
        private Dratalix.Ner.Test.SemObjectListControl semObjectListControl1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.CheckBox checkBoxSort;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialogKladr;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripButton tsbStop;
        private System.Windows.Forms.ToolStripComboBox tsbLang;
        private System.Windows.Forms.ToolStripComboBox tsbCorr;
        private System.Windows.Forms.TabPage tabPageSem;
        private Dratalix.Ner.GUI.SemanticNew.SemanticNewControl semanticNewControl1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripComboBox tsbObjTreeType;
        private System.Windows.Forms.ToolStripButton tsbRunOnServer;
    }
}
