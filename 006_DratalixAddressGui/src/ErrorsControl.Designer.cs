using System.Windows.Forms;

namespace Dratalix.Address.Gui
{
	partial class ErrorsControl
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
		/// Требуемый метод для поддержки конструктора — не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorsControl));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripSplitButton1 = new System.Windows.Forms.ToolStripSplitButton();
			this.городаТерриторииУлицыToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.домаИУчасткиToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.помещенияToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tsbRecalc = new System.Windows.Forms.ToolStripButton();
			this.tsbTyps = new System.Windows.Forms.ToolStripComboBox();
			this.tsbLevel = new System.Windows.Forms.ToolStripComboBox();
			this.tsbProgress = new System.Windows.Forms.ToolStripProgressBar();
			this.tsbStop = new System.Windows.Forms.ToolStripButton();
			this.tsbGoto = new System.Windows.Forms.ToolStripButton();
			this.tsbMsg = new System.Windows.Forms.ToolStripLabel();
			this.tsbProcess = new System.Windows.Forms.ToolStripButton();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.errorListControl1 = new Dratalix.Address.Gui.Gui.ErrorListControl();
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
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
            this.toolStripSplitButton1,
            this.tsbRecalc,
            this.tsbTyps,
            this.tsbLevel,
            this.tsbProgress,
            this.tsbStop,
            this.tsbGoto,
            this.tsbMsg,
            this.tsbProcess});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(1134, 31);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripSplitButton1
			// 
			this.toolStripSplitButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.городаТерриторииУлицыToolStripMenuItem,
            this.домаИУчасткиToolStripMenuItem,
            this.помещенияToolStripMenuItem});
			this.toolStripSplitButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButton1.Image")));
			this.toolStripSplitButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripSplitButton1.Name = "toolStripSplitButton1";
			this.toolStripSplitButton1.Size = new System.Drawing.Size(186, 28);
			this.toolStripSplitButton1.Text = "Загрузить ошибки";
			// 
			// городаТерриторииУлицыToolStripMenuItem
			// 
			this.городаТерриторииУлицыToolStripMenuItem.Name = "городаТерриторииУлицыToolStripMenuItem";
			this.городаТерриторииУлицыToolStripMenuItem.Size = new System.Drawing.Size(296, 28);
			this.городаТерриторииУлицыToolStripMenuItem.Text = "Города, территории, улицы";
			this.городаТерриторииУлицыToolStripMenuItem.Click += new System.EventHandler(this.городаТерриторииУлицыToolStripMenuItem_Click);
			// 
			// домаИУчасткиToolStripMenuItem
			// 
			this.домаИУчасткиToolStripMenuItem.Name = "домаИУчасткиToolStripMenuItem";
			this.домаИУчасткиToolStripMenuItem.Size = new System.Drawing.Size(296, 28);
			this.домаИУчасткиToolStripMenuItem.Text = "Дома и участки";
			this.домаИУчасткиToolStripMenuItem.Click += new System.EventHandler(this.домаИУчасткиToolStripMenuItem_Click);
			// 
			// помещенияToolStripMenuItem
			// 
			this.помещенияToolStripMenuItem.Name = "помещенияToolStripMenuItem";
			this.помещенияToolStripMenuItem.Size = new System.Drawing.Size(296, 28);
			this.помещенияToolStripMenuItem.Text = "Помещения";
			this.помещенияToolStripMenuItem.Click += new System.EventHandler(this.помещенияToolStripMenuItem_Click);
			// 
			// tsbRecalc
			// 
			this.tsbRecalc.Image = ((System.Drawing.Image)(resources.GetObject("tsbRecalc.Image")));
			this.tsbRecalc.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbRecalc.Name = "tsbRecalc";
			this.tsbRecalc.Size = new System.Drawing.Size(107, 28);
			this.tsbRecalc.Text = "Загрузить";
			// 
			// tsbTyps
			// 
			this.tsbTyps.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tsbTyps.Items.AddRange(new object[] {
            "Все",
            "Ошибки",
            "Неточности",
            "Двойные"});
			this.tsbTyps.Name = "tsbTyps";
			this.tsbTyps.Size = new System.Drawing.Size(121, 31);
			this.tsbTyps.SelectedIndexChanged += new System.EventHandler(this.tsbTyps_SelectedIndexChanged);
			// 
			// tsbLevel
			// 
			this.tsbLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tsbLevel.Items.AddRange(new object[] {
            "Все",
            "Районы",
            "Нас.пункты",
            "Территории",
            "Улицы",
            "Участки",
            "Дома"});
			this.tsbLevel.Name = "tsbLevel";
			this.tsbLevel.Size = new System.Drawing.Size(121, 31);
			this.tsbLevel.SelectedIndexChanged += new System.EventHandler(this.tsbLevel_SelectedIndexChanged);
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
			this.tsbStop.Size = new System.Drawing.Size(23, 28);
			this.tsbStop.Text = "toolStripButton1";
			this.tsbStop.Click += new System.EventHandler(this.tsbStop_Click);
			// 
			// tsbGoto
			// 
			this.tsbGoto.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.tsbGoto.Image = ((System.Drawing.Image)(resources.GetObject("tsbGoto.Image")));
			this.tsbGoto.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbGoto.Name = "tsbGoto";
			this.tsbGoto.Size = new System.Drawing.Size(97, 28);
			this.tsbGoto.Text = "Перейти";
			this.tsbGoto.ToolTipText = "Перейти к текущему объекту \r\nв основном дереве ГАР";
			this.tsbGoto.Click += new System.EventHandler(this.tsbGoto_Click);
			// 
			// tsbMsg
			// 
			this.tsbMsg.Name = "tsbMsg";
			this.tsbMsg.Size = new System.Drawing.Size(33, 28);
			this.tsbMsg.Text = "OK";
			this.tsbMsg.Click += new System.EventHandler(this.tsbMsg_Click);
			// 
			// tsbProcess
			// 
			this.tsbProcess.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.tsbProcess.Image = ((System.Drawing.Image)(resources.GetObject("tsbProcess.Image")));
			this.tsbProcess.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbProcess.Name = "tsbProcess";
			this.tsbProcess.Size = new System.Drawing.Size(130, 28);
			this.tsbProcess.Text = "Пересчитать";
			this.tsbProcess.ToolTipText = "Пересчитать все значения с сохранением результата";
			this.tsbProcess.Click += new System.EventHandler(this.tsbProcess_Click);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 31);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.errorListControl1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.richTextBox1);
			this.splitContainer1.Size = new System.Drawing.Size(1134, 401);
			this.splitContainer1.SplitterDistance = 545;
			this.splitContainer1.TabIndex = 1;
			// 
			// errorListControl1
			// 
			this.errorListControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.errorListControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.errorListControl1.Location = new System.Drawing.Point(0, 0);
			this.errorListControl1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.errorListControl1.Name = "errorListControl1";
			this.errorListControl1.Size = new System.Drawing.Size(545, 401);
			this.errorListControl1.TabIndex = 0;
			this.errorListControl1.CurrentChanged += new System.EventHandler(this.errorListControl1_CurrentChanged);
			// 
			// richTextBox1
			// 
			this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.richTextBox1.Location = new System.Drawing.Point(0, 0);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.richTextBox1.Size = new System.Drawing.Size(585, 401);
			this.richTextBox1.TabIndex = 1;
			this.richTextBox1.Text = "";
			// 
			// ErrorsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.toolStrip1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.Name = "ErrorsControl";
			this.Size = new System.Drawing.Size(1134, 432);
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
		private System.Windows.Forms.ToolStripButton tsbRecalc;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private Dratalix.Address.Gui.Gui.ErrorListControl errorListControl1;
		private System.Windows.Forms.RichTextBox richTextBox1;
		private System.Windows.Forms.ToolStripProgressBar tsbProgress;
		private System.Windows.Forms.ToolStripButton tsbStop;
		private System.Windows.Forms.ToolStripButton tsbGoto;
		private System.Windows.Forms.ToolStripLabel tsbMsg;
		private System.Windows.Forms.ToolStripButton tsbProcess;
		private System.Windows.Forms.ToolStripComboBox tsbTyps;
		private System.Windows.Forms.ToolStripComboBox tsbLevel;
		private ToolStripSplitButton toolStripSplitButton1;
		private ToolStripMenuItem городаТерриторииУлицыToolStripMenuItem;
		private ToolStripMenuItem домаИУчасткиToolStripMenuItem;
		private ToolStripMenuItem помещенияToolStripMenuItem;


	}
}
