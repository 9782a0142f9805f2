namespace Dratalix.Address.Gui
{
    partial class ProcessControl
    {
        /// <summary> 
        /// Требуется переменная конструктора.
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
        /// Метод поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcessControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbOpen = new System.Windows.Forms.ToolStripButton();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.tsbAddressField = new System.Windows.Forms.ToolStripComboBox();
            this.tsbDefRegs = new System.Windows.Forms.ToolStripTextBox();
            this.tsbProcess = new System.Windows.Forms.ToolStripButton();
            this.tsbProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.tsbStop = new System.Windows.Forms.ToolStripButton();
            this.tsbMsg = new System.Windows.Forms.ToolStripLabel();
            this.tsbMax = new System.Windows.Forms.ToolStripTextBox();
            this.tsbAddToRep = new System.Windows.Forms.ToolStripButton();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.procitemListControl1 = new Dratalix.Address.Gui.Gui.ProcitemListControl();
            this.searchControl1 = new SearchControl();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.всеАдресаToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.толькоОшибкиToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.толькоИностранныеToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.наЛатиницеToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbOpen,
            this.tsbSave,
            this.toolStripDropDownButton1,
            this.tsbAddressField,
            this.tsbDefRegs,
            this.tsbProcess,
            this.tsbProgress,
            this.tsbStop,
            this.tsbMsg,
            this.tsbMax,
            this.tsbAddToRep});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1194, 31);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbOpen
            // 
            this.tsbOpen.Image = ((System.Drawing.Image)(resources.GetObject("tsbOpen.Image")));
            this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpen.Name = "tsbOpen";
            this.tsbOpen.Size = new System.Drawing.Size(132, 28);
            this.tsbOpen.Text = "Открыть CSV";
            this.tsbOpen.ToolTipText = "Открыть CSV с адресами \r\nдля массовой обработки";
            this.tsbOpen.Click += new System.EventHandler(this.tsbOpen_Click);
            // 
            // tsbSave
            // 
            this.tsbSave.Image = ((System.Drawing.Image)(resources.GetObject("tsbSave.Image")));
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(114, 28);
            this.tsbSave.Text = "Сохранить";
            this.tsbSave.ToolTipText = "Сохранить результат в CSV с детализацией по\r\nадресным объектам.\r\nВ CSV добавляютс" +
    "я и те поля, которые были \r\nв исходном CSV.";
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            // 
            // tsbAddressField
            // 
            this.tsbAddressField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsbAddressField.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.tsbAddressField.Name = "tsbAddressField";
            this.tsbAddressField.Size = new System.Drawing.Size(200, 31);
            this.tsbAddressField.ToolTipText = "Поле CSV с адресом";
            this.tsbAddressField.SelectedIndexChanged += new System.EventHandler(this.tsbAddressField_SelectedIndexChanged);
            // 
            // tsbDefRegs
            // 
            this.tsbDefRegs.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.tsbDefRegs.Name = "tsbDefRegs";
            this.tsbDefRegs.Size = new System.Drawing.Size(50, 31);
            this.tsbDefRegs.ToolTipText = "Регион по умолчанию (если в тексте не указан).\r\nЗадаётся номерами (77 - Москва).\r" +
    "\nМожно задать несколько через пробел.\r\nИли можно задать дефолтовый город (просто" +
    " имя).";
            this.tsbDefRegs.TextChanged += new System.EventHandler(this.tsbDefRegs_TextChanged);
            // 
            // tsbProcess
            // 
            this.tsbProcess.Image = ((System.Drawing.Image)(resources.GetObject("tsbProcess.Image")));
            this.tsbProcess.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbProcess.Name = "tsbProcess";
            this.tsbProcess.Size = new System.Drawing.Size(124, 28);
            this.tsbProcess.Text = "Обработать";
            this.tsbProcess.Click += new System.EventHandler(this.tsbProcess_Click);
            // 
            // tsbProgress
            // 
            this.tsbProgress.Name = "tsbProgress";
            this.tsbProgress.Size = new System.Drawing.Size(200, 28);
            // 
            // tsbStop
            // 
            this.tsbStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbStop.Image = ((System.Drawing.Image)(resources.GetObject("tsbStop.Image")));
            this.tsbStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbStop.Name = "tsbStop";
            this.tsbStop.Size = new System.Drawing.Size(23, 20);
            this.tsbStop.Text = "toolStripButton1";
            this.tsbStop.Click += new System.EventHandler(this.tsbStop_Click);
            // 
            // tsbMsg
            // 
            this.tsbMsg.Name = "tsbMsg";
            this.tsbMsg.Size = new System.Drawing.Size(33, 23);
            this.tsbMsg.Text = "OK";
            // 
            // tsbMax
            // 
            this.tsbMax.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbMax.Name = "tsbMax";
            this.tsbMax.Size = new System.Drawing.Size(50, 27);
            this.tsbMax.ToolTipText = "Максимально адресов из файла";
            // 
            // tsbAddToRep
            // 
            this.tsbAddToRep.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbAddToRep.Image = ((System.Drawing.Image)(resources.GetObject("tsbAddToRep.Image")));
            this.tsbAddToRep.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddToRep.Name = "tsbAddToRep";
            this.tsbAddToRep.Size = new System.Drawing.Size(106, 27);
            this.tsbAddToRep.Text = "Добавить";
            this.tsbAddToRep.ToolTipText = "Добавить адреса в Адрессарий";
            this.tsbAddToRep.Click += new System.EventHandler(this.tsbAddToRep_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "CSV|*.csv|TXT|*.txt";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 31);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.procitemListControl1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.searchControl1);
            this.splitContainer1.Size = new System.Drawing.Size(1194, 400);
            this.splitContainer1.SplitterDistance = 670;
            this.splitContainer1.TabIndex = 1;
            // 
            // procitemListControl1
            // 
            this.procitemListControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.procitemListControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.procitemListControl1.Location = new System.Drawing.Point(0, 0);
            this.procitemListControl1.Margin = new System.Windows.Forms.Padding(4);
            this.procitemListControl1.Name = "procitemListControl1";
            this.procitemListControl1.Size = new System.Drawing.Size(670, 400);
            this.procitemListControl1.TabIndex = 0;
            this.procitemListControl1.CurrentChanged += new System.EventHandler(this.procitemListControl1_CurrentChanged);
            // 
            // searchControl1
            // 
            this.searchControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.searchControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.searchControl1.Location = new System.Drawing.Point(0, 0);
            this.searchControl1.Margin = new System.Windows.Forms.Padding(4);
            this.searchControl1.Name = "searchControl1";
            this.searchControl1.Size = new System.Drawing.Size(520, 400);
            this.searchControl1.TabIndex = 0;
            this.searchControl1.ProcessClicked += new System.EventHandler(this.searchControl1_ProcessClicked);
            this.searchControl1.GotoObj += new System.EventHandler(this.searchControl1_GotoObj);
            this.searchControl1.RepModified += new System.EventHandler(this.searchControl1_RepModified);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "CSV|*.csv";
            this.saveFileDialog1.Title = "Файл для результата";
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.всеАдресаToolStripMenuItem,
            this.толькоОшибкиToolStripMenuItem,
            this.толькоИностранныеToolStripMenuItem,
            this.наЛатиницеToolStripMenuItem});
            this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
            this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Size = new System.Drawing.Size(95, 28);
            this.toolStripDropDownButton1.Text = "Адреса";
            // 
            // всеАдресаToolStripMenuItem
            // 
            this.всеАдресаToolStripMenuItem.Name = "всеАдресаToolStripMenuItem";
            this.всеАдресаToolStripMenuItem.Size = new System.Drawing.Size(245, 28);
            this.всеАдресаToolStripMenuItem.Text = "Все адреса";
            this.всеАдресаToolStripMenuItem.Click += new System.EventHandler(this.всеАдресаToolStripMenuItem_Click);
            // 
            // толькоОшибкиToolStripMenuItem
            // 
            this.толькоОшибкиToolStripMenuItem.Name = "толькоОшибкиToolStripMenuItem";
            this.толькоОшибкиToolStripMenuItem.Size = new System.Drawing.Size(245, 28);
            this.толькоОшибкиToolStripMenuItem.Text = "Только ошибки";
            this.толькоОшибкиToolStripMenuItem.Click += new System.EventHandler(this.толькоОшибкиToolStripMenuItem_Click);
            // 
            // толькоИностранныеToolStripMenuItem
            // 
            this.толькоИностранныеToolStripMenuItem.Name = "толькоИностранныеToolStripMenuItem";
            this.толькоИностранныеToolStripMenuItem.Size = new System.Drawing.Size(245, 28);
            this.толькоИностранныеToolStripMenuItem.Text = "Только иностранные";
            this.толькоИностранныеToolStripMenuItem.Click += new System.EventHandler(this.толькоИностранныеToolStripMenuItem_Click);
            // 
            // наЛатиницеToolStripMenuItem
            // 
            this.наЛатиницеToolStripMenuItem.Name = "наЛатиницеToolStripMenuItem";
            this.наЛатиницеToolStripMenuItem.Size = new System.Drawing.Size(245, 28);
            this.наЛатиницеToolStripMenuItem.Text = "На латинице";
            this.наЛатиницеToolStripMenuItem.Click += new System.EventHandler(this.наЛатиницеToolStripMenuItem_Click);
            // 
            // ProcessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ProcessControl";
            this.Size = new System.Drawing.Size(1194, 431);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbOpen;
        private System.Windows.Forms.ToolStripComboBox tsbAddressField;
        private System.Windows.Forms.ToolStripButton tsbProcess;
        private System.Windows.Forms.ToolStripProgressBar tsbProgress;
        private System.Windows.Forms.ToolStripButton tsbSave;
        private System.Windows.Forms.ToolStripButton tsbStop;
        private System.Windows.Forms.ToolStripLabel tsbMsg;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private Gui.ProcitemListControl procitemListControl1;
        private System.Windows.Forms.ToolStripTextBox tsbMax;
        private SearchControl searchControl1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripButton tsbAddToRep;
        private System.Windows.Forms.ToolStripTextBox tsbDefRegs;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem всеАдресаToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem толькоОшибкиToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem толькоИностранныеToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem наЛатиницеToolStripMenuItem;
    }
}
