namespace TestTextExtraction
{
    partial class MainForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.tsbProcess = new System.Windows.Forms.ToolStripButton();
            this.tsbSerialize = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSaveXml = new System.Windows.Forms.ToolStripButton();
            this.tsbLoadXml = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsnTestCreateFromText = new System.Windows.Forms.ToolStripButton();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.таблицуВБуферToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cbNoCorr = new System.Windows.Forms.CheckBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPageHtml = new System.Windows.Forms.TabPage();
            this.uniTextHtmlControl1 = new Dratalix.Unitext.Gui.UnitextHtmlControl();
            this.tabPagePages = new System.Windows.Forms.TabPage();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.unilayPageListControl1 = new Dratalix.Unitext.Gui.UnilayPageListControl();
            this.unilayPageControl1 = new Dratalix.Unitext.Gui.UnilayPageControl();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.tabPageTree = new System.Windows.Forms.TabPage();
            this.uniTextTreeControl1 = new Dratalix.Unitext.Gui.UnitextTreeControl();
            this.tabPageUnilays = new System.Windows.Forms.TabPage();
            this.unitextTreeControl2 = new Dratalix.Unitext.Gui.UnitextTreeControl();
            this.tabPageXml = new System.Windows.Forms.TabPage();
            this.webBrowserXml = new System.Windows.Forms.WebBrowser();
            this.tabPageInfo = new System.Windows.Forms.TabPage();
            this.richTextBoxInfo = new System.Windows.Forms.RichTextBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog2 = new System.Windows.Forms.OpenFileDialog();
            this.checkBoxLoadStruct = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxOutStyle = new System.Windows.Forms.CheckBox();
            this.toolStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPageHtml.SuspendLayout();
            this.tabPagePages.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPageTree.SuspendLayout();
            this.tabPageUnilays.SuspendLayout();
            this.tabPageXml.SuspendLayout();
            this.tabPageInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Tahoma", 10F);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.tsbProcess,
            this.tsbSerialize,
            this.toolStripSeparator1,
            this.tsbSaveXml,
            this.tsbLoadXml,
            this.toolStripSeparator2,
            this.tsnTestCreateFromText});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1148, 28);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(96, 25);
            this.toolStripButton1.Text = "Open file";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // tsbProcess
            // 
            this.tsbProcess.Image = ((System.Drawing.Image)(resources.GetObject("tsbProcess.Image")));
            this.tsbProcess.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbProcess.Name = "tsbProcess";
            this.tsbProcess.Size = new System.Drawing.Size(121, 25);
            this.tsbProcess.Text = "Обработать";
            this.tsbProcess.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // tsbSerialize
            // 
            this.tsbSerialize.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSerialize.Image = ((System.Drawing.Image)(resources.GetObject("tsbSerialize.Image")));
            this.tsbSerialize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSerialize.Name = "tsbSerialize";
            this.tsbSerialize.Size = new System.Drawing.Size(23, 25);
            this.tsbSerialize.Text = "toolStripButton3";
            this.tsbSerialize.ToolTipText = "Прогнать через сериализацию";
            this.tsbSerialize.Click += new System.EventHandler(this.tsbSerialize_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // tsbSaveXml
            // 
            this.tsbSaveXml.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveXml.Image")));
            this.tsbSaveXml.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveXml.Name = "tsbSaveXml";
            this.tsbSaveXml.Size = new System.Drawing.Size(81, 25);
            this.tsbSaveXml.Text = "to XML";
            this.tsbSaveXml.ToolTipText = "Сохранить Unitext в XML";
            this.tsbSaveXml.Click += new System.EventHandler(this.tsbSaveXml_Click);
            // 
            // tsbLoadXml
            // 
            this.tsbLoadXml.Image = ((System.Drawing.Image)(resources.GetObject("tsbLoadXml.Image")));
            this.tsbLoadXml.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbLoadXml.Name = "tsbLoadXml";
            this.tsbLoadXml.Size = new System.Drawing.Size(100, 25);
            this.tsbLoadXml.Text = "from XML";
            this.tsbLoadXml.ToolTipText = "Загрузить Unitext из ренее сохранённого XML";
            this.tsbLoadXml.Click += new System.EventHandler(this.tsbLoadXml_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // tsnTestCreateFromText
            // 
            this.tsnTestCreateFromText.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsnTestCreateFromText.Image = ((System.Drawing.Image)(resources.GetObject("tsnTestCreateFromText.Image")));
            this.tsnTestCreateFromText.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsnTestCreateFromText.Name = "tsnTestCreateFromText";
            this.tsnTestCreateFromText.Size = new System.Drawing.Size(23, 25);
            this.tsnTestCreateFromText.Text = "toolStripButton3";
            this.tsnTestCreateFromText.ToolTipText = "Тест функции CreateFromText:\r\nсоздаётся из текущего PlainText";
            this.tsnTestCreateFromText.Click += new System.EventHandler(this.tsnTestCreateFromText_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Font = new System.Drawing.Font("Tahoma", 10F);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.таблицуВБуферToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(213, 30);
            // 
            // таблицуВБуферToolStripMenuItem
            // 
            this.таблицуВБуферToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("таблицуВБуферToolStripMenuItem.Image")));
            this.таблицуВБуферToolStripMenuItem.Name = "таблицуВБуферToolStripMenuItem";
            this.таблицуВБуферToolStripMenuItem.Size = new System.Drawing.Size(212, 26);
            this.таблицуВБуферToolStripMenuItem.Text = "Таблицу в буфер";
            this.таблицуВБуферToolStripMenuItem.ToolTipText = "Выделенный фрагмент текста\r\nпреобразуется в таблицу для вставки в MS Excel";
            this.таблицуВБуферToolStripMenuItem.Click += new System.EventHandler(this.таблицуВБуферToolStripMenuItem_Click);
            // 
            // cbNoCorr
            // 
            this.cbNoCorr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbNoCorr.AutoSize = true;
            this.cbNoCorr.Location = new System.Drawing.Point(942, 4);
            this.cbNoCorr.Name = "cbNoCorr";
            this.cbNoCorr.Size = new System.Drawing.Size(194, 24);
            this.cbNoCorr.TabIndex = 3;
            this.cbNoCorr.Text = "не корректировать";
            this.toolTip1.SetToolTip(this.cbNoCorr, "Не производить никакой корректировки\r\nэлементов структурно-текстового представления.");
            this.cbNoCorr.UseVisualStyleBackColor = true;
            this.cbNoCorr.CheckedChanged += new System.EventHandler(this.cbNoCorr_CheckedChanged);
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
            this.splitContainer1.Panel1.Controls.Add(this.tabControl2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Size = new System.Drawing.Size(1148, 475);
            this.splitContainer1.SplitterDistance = 588;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 1;
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPageHtml);
            this.tabControl2.Controls.Add(this.tabPagePages);
            this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl2.Location = new System.Drawing.Point(0, 0);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(588, 475);
            this.tabControl2.TabIndex = 1;
            this.tabControl2.SelectedIndexChanged += new System.EventHandler(this.tabControl2_SelectedIndexChanged);
            // 
            // tabPageHtml
            // 
            this.tabPageHtml.Controls.Add(this.uniTextHtmlControl1);
            this.tabPageHtml.Location = new System.Drawing.Point(4, 29);
            this.tabPageHtml.Name = "tabPageHtml";
            this.tabPageHtml.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageHtml.Size = new System.Drawing.Size(580, 442);
            this.tabPageHtml.TabIndex = 0;
            this.tabPageHtml.Text = "Html";
            this.tabPageHtml.UseVisualStyleBackColor = true;
            // 
            // uniTextHtmlControl1
            // 
            this.uniTextHtmlControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uniTextHtmlControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.uniTextHtmlControl1.Location = new System.Drawing.Point(3, 3);
            this.uniTextHtmlControl1.Margin = new System.Windows.Forms.Padding(4);
            this.uniTextHtmlControl1.Name = "uniTextHtmlControl1";
            this.uniTextHtmlControl1.Size = new System.Drawing.Size(574, 436);
            this.uniTextHtmlControl1.TabIndex = 0;
            // 
            // tabPagePages
            // 
            this.tabPagePages.Controls.Add(this.splitContainer2);
            this.tabPagePages.Location = new System.Drawing.Point(4, 25);
            this.tabPagePages.Name = "tabPagePages";
            this.tabPagePages.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePages.Size = new System.Drawing.Size(580, 446);
            this.tabPagePages.TabIndex = 2;
            this.tabPagePages.Text = "Pages";
            this.tabPagePages.UseVisualStyleBackColor = true;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(3, 3);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.unilayPageListControl1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.unilayPageControl1);
            this.splitContainer2.Size = new System.Drawing.Size(574, 440);
            this.splitContainer2.SplitterDistance = 133;
            this.splitContainer2.TabIndex = 0;
            // 
            // unilayPageListControl1
            // 
            this.unilayPageListControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unilayPageListControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.unilayPageListControl1.Location = new System.Drawing.Point(0, 0);
            this.unilayPageListControl1.Margin = new System.Windows.Forms.Padding(4);
            this.unilayPageListControl1.Name = "unilayPageListControl1";
            this.unilayPageListControl1.Size = new System.Drawing.Size(574, 133);
            this.unilayPageListControl1.TabIndex = 0;
            this.unilayPageListControl1.CurrentChanged += new System.EventHandler(this.unilayPageListControl1_CurrentChanged);
            // 
            // unilayPageControl1
            // 
            this.unilayPageControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unilayPageControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.unilayPageControl1.Location = new System.Drawing.Point(0, 0);
            this.unilayPageControl1.Margin = new System.Windows.Forms.Padding(4);
            this.unilayPageControl1.Name = "unilayPageControl1";
            this.unilayPageControl1.Size = new System.Drawing.Size(574, 303);
            this.unilayPageControl1.TabIndex = 0;
            this.unilayPageControl1.CurrentChanged += new System.EventHandler(this.unilayPageControl1_CurrentChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPageTree);
            this.tabControl1.Controls.Add(this.tabPageUnilays);
            this.tabControl1.Controls.Add(this.tabPageXml);
            this.tabControl1.Controls.Add(this.tabPageInfo);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(555, 475);
            this.tabControl1.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.textBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(547, 442);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Text";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Location = new System.Drawing.Point(3, 3);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(541, 436);
            this.textBox1.TabIndex = 0;
            // 
            // tabPageTree
            // 
            this.tabPageTree.Controls.Add(this.uniTextTreeControl1);
            this.tabPageTree.Location = new System.Drawing.Point(4, 25);
            this.tabPageTree.Name = "tabPageTree";
            this.tabPageTree.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageTree.Size = new System.Drawing.Size(547, 446);
            this.tabPageTree.TabIndex = 1;
            this.tabPageTree.Text = "Unitext Tree";
            this.tabPageTree.UseVisualStyleBackColor = true;
            // 
            // uniTextTreeControl1
            // 
            this.uniTextTreeControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uniTextTreeControl1.Location = new System.Drawing.Point(3, 3);
            this.uniTextTreeControl1.Margin = new System.Windows.Forms.Padding(4);
            this.uniTextTreeControl1.Name = "uniTextTreeControl1";
            this.uniTextTreeControl1.Size = new System.Drawing.Size(541, 440);
            this.uniTextTreeControl1.TabIndex = 0;
            this.uniTextTreeControl1.CurrentChanged += new System.EventHandler(this.uniTextTreeControl1_CurrentChanged);
            // 
            // tabPageUnilays
            // 
            this.tabPageUnilays.Controls.Add(this.unitextTreeControl2);
            this.tabPageUnilays.Location = new System.Drawing.Point(4, 25);
            this.tabPageUnilays.Name = "tabPageUnilays";
            this.tabPageUnilays.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageUnilays.Size = new System.Drawing.Size(547, 446);
            this.tabPageUnilays.TabIndex = 4;
            this.tabPageUnilays.Text = "Pages Tree";
            this.tabPageUnilays.UseVisualStyleBackColor = true;
            // 
            // unitextTreeControl2
            // 
            this.unitextTreeControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unitextTreeControl2.Location = new System.Drawing.Point(3, 3);
            this.unitextTreeControl2.Margin = new System.Windows.Forms.Padding(4);
            this.unitextTreeControl2.Name = "unitextTreeControl2";
            this.unitextTreeControl2.Size = new System.Drawing.Size(541, 440);
            this.unitextTreeControl2.TabIndex = 0;
            this.unitextTreeControl2.CurrentChanged += new System.EventHandler(this.unitextTreeControl2_CurrentChanged);
            // 
            // tabPageXml
            // 
            this.tabPageXml.Controls.Add(this.webBrowserXml);
            this.tabPageXml.Location = new System.Drawing.Point(4, 25);
            this.tabPageXml.Name = "tabPageXml";
            this.tabPageXml.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageXml.Size = new System.Drawing.Size(547, 446);
            this.tabPageXml.TabIndex = 5;
            this.tabPageXml.Text = "XML";
            this.tabPageXml.UseVisualStyleBackColor = true;
            // 
            // webBrowserXml
            // 
            this.webBrowserXml.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserXml.Location = new System.Drawing.Point(3, 3);
            this.webBrowserXml.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserXml.Name = "webBrowserXml";
            this.webBrowserXml.Size = new System.Drawing.Size(541, 440);
            this.webBrowserXml.TabIndex = 0;
            // 
            // tabPageInfo
            // 
            this.tabPageInfo.Controls.Add(this.richTextBoxInfo);
            this.tabPageInfo.Location = new System.Drawing.Point(4, 25);
            this.tabPageInfo.Name = "tabPageInfo";
            this.tabPageInfo.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageInfo.Size = new System.Drawing.Size(547, 446);
            this.tabPageInfo.TabIndex = 3;
            this.tabPageInfo.Text = "Info";
            this.tabPageInfo.UseVisualStyleBackColor = true;
            // 
            // richTextBoxInfo
            // 
            this.richTextBoxInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxInfo.Location = new System.Drawing.Point(3, 3);
            this.richTextBoxInfo.Name = "richTextBoxInfo";
            this.richTextBoxInfo.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTextBoxInfo.Size = new System.Drawing.Size(541, 440);
            this.richTextBoxInfo.TabIndex = 0;
            this.richTextBoxInfo.Text = "";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "xml";
            this.saveFileDialog1.Filter = "XML|*.xml";
            this.saveFileDialog1.Title = "XML (Unitext)";
            // 
            // openFileDialog2
            // 
            this.openFileDialog2.DefaultExt = "xml";
            this.openFileDialog2.Filter = "XML|*.xml";
            this.openFileDialog2.Title = "XML (Unitext)";
            // 
            // checkBoxLoadStruct
            // 
            this.checkBoxLoadStruct.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxLoadStruct.AutoSize = true;
            this.checkBoxLoadStruct.Checked = true;
            this.checkBoxLoadStruct.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLoadStruct.Location = new System.Drawing.Point(642, 4);
            this.checkBoxLoadStruct.Name = "checkBoxLoadStruct";
            this.checkBoxLoadStruct.Size = new System.Drawing.Size(115, 24);
            this.checkBoxLoadStruct.TabIndex = 4;
            this.checkBoxLoadStruct.Text = "структура";
            this.toolTip1.SetToolTip(this.checkBoxLoadStruct, "Если в документе выделились стили,\r\nто в Html использовать эти стили.\r\nИначе стили игнорируются при генерации Html.");
            this.checkBoxLoadStruct.UseVisualStyleBackColor = true;
            // 
            // checkBoxOutStyle
            // 
            this.checkBoxOutStyle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxOutStyle.AutoSize = true;
            this.checkBoxOutStyle.Checked = true;
            this.checkBoxOutStyle.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxOutStyle.Location = new System.Drawing.Point(776, 4);
            this.checkBoxOutStyle.Name = "checkBoxOutStyle";
            this.checkBoxOutStyle.Size = new System.Drawing.Size(149, 24);
            this.checkBoxOutStyle.TabIndex = 5;
            this.checkBoxOutStyle.Text = "вывод стилей";
            this.toolTip1.SetToolTip(this.checkBoxOutStyle, "Выделять стили,\r\nесли их выделение поддержано\r\nдля формата файла.");
            this.checkBoxOutStyle.UseVisualStyleBackColor = true;
            this.checkBoxOutStyle.CheckedChanged += new System.EventHandler(this.checkBoxOutStyle_CheckedChanged);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1148, 503);
            this.Controls.Add(this.checkBoxOutStyle);
            this.Controls.Add(this.checkBoxLoadStruct);
            this.Controls.Add(this.cbNoCorr);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "MainForm";
            this.Text = "Тестирование структурно-текстового представления Unitext";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tabControl2.ResumeLayout(false);
            this.tabPageHtml.ResumeLayout(false);
            this.tabPagePages.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPageTree.ResumeLayout(false);
            this.tabPageUnilays.ResumeLayout(false);
            this.tabPageXml.ResumeLayout(false);
            this.tabPageInfo.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton tsbProcess;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPageTree;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.TextBox textBox1;
        private Dratalix.Unitext.Gui.UnitextTreeControl uniTextTreeControl1;
        private System.Windows.Forms.CheckBox cbNoCorr;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem таблицуВБуферToolStripMenuItem;
        private System.Windows.Forms.TabPage tabPageInfo;
        private System.Windows.Forms.RichTextBox richTextBoxInfo;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPageHtml;
        private Dratalix.Unitext.Gui.UnitextHtmlControl uniTextHtmlControl1;
        private System.Windows.Forms.ToolStripButton tsbSerialize;
        private System.Windows.Forms.TabPage tabPagePages;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private Dratalix.Unitext.Gui.UnilayPageListControl unilayPageListControl1;
        private Dratalix.Unitext.Gui.UnilayPageControl unilayPageControl1;
        private System.Windows.Forms.TabPage tabPageUnilays;
        private Dratalix.Unitext.Gui.UnitextTreeControl unitextTreeControl2;
        private System.Windows.Forms.ToolStripButton tsbSaveXml;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripButton tsbLoadXml;
        private System.Windows.Forms.OpenFileDialog openFileDialog2;
        private System.Windows.Forms.TabPage tabPageXml;
        private System.Windows.Forms.WebBrowser webBrowserXml;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsnTestCreateFromText;
        private System.Windows.Forms.CheckBox checkBoxLoadStruct;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox checkBoxOutStyle;
    }
}
