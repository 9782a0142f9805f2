/*
 * Builds the control's layout: a flowing toolbar across the top, and a split container filling the
 * rest with the test tree on the left and the test editor on the right. It wires toolbar clicks
 * and child-control events to handlers defined in the other part of this class. The tree's own add
 * and remove requests go to the same handlers as the toolbar buttons, so both paths behave the
 * same way.
 */
namespace Dratalix.Ner.Test
{
    partial class MainTestsControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases the components container only when disposing explicitly, then lets the base
        /// class release the child controls.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainTestsControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.bOpen = new System.Windows.Forms.ToolStripButton();
            this.bRun = new System.Windows.Forms.ToolStripButton();
            this.bRunCurrent = new System.Windows.Forms.ToolStripButton();
            this.tsbProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.tsbStop = new System.Windows.Forms.ToolStripButton();
            this.bSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.bAddTest = new System.Windows.Forms.ToolStripButton();
            this.bRemoveTest = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.bNew = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.testTreeControl1 = new TestTreeControl();
            this.testControl1 = new TestControl();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog2 = new System.Windows.Forms.OpenFileDialog();
            this.tsbUpdateDerivates = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bOpen,
            this.bRun,
            this.bRunCurrent,
            this.tsbProgress,
            this.tsbStop,
            this.bSave,
            this.toolStripSeparator1,
            this.bAddTest,
            this.bRemoveTest,
            this.toolStripSeparator2,
            this.toolStripSeparator3,
            this.bNew,
            this.tsbUpdateDerivates});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(767, 48);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // bOpen
            // 
            this.bOpen.Image = ((System.Drawing.Image)(resources.GetObject("bOpen.Image")));
            this.bOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bOpen.Name = "bOpen";
            this.bOpen.Size = new System.Drawing.Size(162, 21);
            this.bOpen.Text = "Открыть из файла";
            this.bOpen.ToolTipText = "Открыть коллекцию тестов из файла";
            this.bOpen.Click += new System.EventHandler(this.bOpen_Click);
            // 
            // bRun
            // 
            this.bRun.Image = ((System.Drawing.Image)(resources.GetObject("bRun.Image")));
            this.bRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRun.Name = "bRun";
            this.bRun.Size = new System.Drawing.Size(184, 21);
            this.bRun.Text = "Выполнить все тесты";
            this.bRun.Click += new System.EventHandler(this.bRun_Click);
            // 
            // bRunCurrent
            // 
            this.bRunCurrent.Image = ((System.Drawing.Image)(resources.GetObject("bRunCurrent.Image")));
            this.bRunCurrent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRunCurrent.Name = "bRunCurrent";
            this.bRunCurrent.Size = new System.Drawing.Size(175, 21);
            this.bRunCurrent.Text = "Выполнить тек. тест";
            this.bRunCurrent.Click += new System.EventHandler(this.bRunCurrent_Click);
            // 
            // tsbProgress
            // 
            this.tsbProgress.Name = "tsbProgress";
            this.tsbProgress.Size = new System.Drawing.Size(150, 15);
            // 
            // tsbStop
            // 
            this.tsbStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbStop.Image = ((System.Drawing.Image)(resources.GetObject("tsbStop.Image")));
            this.tsbStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbStop.Name = "tsbStop";
            this.tsbStop.Size = new System.Drawing.Size(23, 20);
            this.tsbStop.Text = "Остановить";
            this.tsbStop.Click += new System.EventHandler(this.tsbStop_Click);
            // 
            // bSave
            // 
            this.bSave.Image = ((System.Drawing.Image)(resources.GetObject("bSave.Image")));
            this.bSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(105, 21);
            this.bSave.Text = "Сохранить";
            this.bSave.ToolTipText = "Сохранить изменения локально на компьютере";
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
            // 
            // bAddTest
            // 
            this.bAddTest.Image = ((System.Drawing.Image)(resources.GetObject("bAddTest.Image")));
            this.bAddTest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bAddTest.Name = "bAddTest";
            this.bAddTest.Size = new System.Drawing.Size(131, 21);
            this.bAddTest.Text = "Добавить тест";
            this.bAddTest.Click += new System.EventHandler(this.bAddTest_Click);
            // 
            // bRemoveTest
            // 
            this.bRemoveTest.Image = ((System.Drawing.Image)(resources.GetObject("bRemoveTest.Image")));
            this.bRemoveTest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRemoveTest.Name = "bRemoveTest";
            this.bRemoveTest.Size = new System.Drawing.Size(124, 21);
            this.bRemoveTest.Text = "Удалить тест";
            this.bRemoveTest.Click += new System.EventHandler(this.bRemoveTest_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 23);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 23);
            // 
            // bNew
            // 
            this.bNew.Image = ((System.Drawing.Image)(resources.GetObject("bNew.Image")));
            this.bNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bNew.Name = "bNew";
            this.bNew.Size = new System.Drawing.Size(159, 21);
            this.bNew.Text = "Новая коллекция";
            this.bNew.ToolTipText = "Создать новую коллекцию тестов";
            this.bNew.Click += new System.EventHandler(this.bNew_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 48);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.testTreeControl1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.testControl1);
            this.splitContainer1.Size = new System.Drawing.Size(767, 434);
            this.splitContainer1.SplitterDistance = 218;
            this.splitContainer1.TabIndex = 1;
            // 
            // testTreeControl1
            // 
            this.testTreeControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.testTreeControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.testTreeControl1.Location = new System.Drawing.Point(0, 0);
            this.testTreeControl1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.testTreeControl1.Name = "testTreeControl1";
            this.testTreeControl1.Size = new System.Drawing.Size(218, 434);
            this.testTreeControl1.TabIndex = 0;
            this.testTreeControl1.CurrentChanged += new System.EventHandler(this.testTreeControl1_CurrentChanged);
            this.testTreeControl1.ContentChanged += new System.EventHandler(this.testTreeControl1_ContentChanged);
            this.testTreeControl1.AddTestClicked += new System.EventHandler(this.bAddTest_Click);
            this.testTreeControl1.RemoveTestClicked += new System.EventHandler(this.bRemoveTest_Click);
            // 
            // testControl1
            // 
            this.testControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.testControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.testControl1.Location = new System.Drawing.Point(0, 0);
            this.testControl1.Margin = new System.Windows.Forms.Padding(4);
            this.testControl1.Name = "testControl1";
            this.testControl1.Size = new System.Drawing.Size(545, 434);
            this.testControl1.TabIndex = 0;
            this.testControl1.ContentChanged += new System.EventHandler(this.testControl1_ContentChanged);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "XML|*.xml";
            this.openFileDialog1.Multiselect = true;
            this.openFileDialog1.Title = "Выберите файлы с коллекциями (можно несколько)";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "xml";
            this.saveFileDialog1.Filter = "XML|*.xml";
            this.saveFileDialog1.Title = "Задайте файл для сохранения";
            // 
            // openFileDialog2
            // 
            this.openFileDialog2.Title = "Внешний файл документации";
            // 
            // tsbUpdateDerivates
            // 
            this.tsbUpdateDerivates.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbUpdateDerivates.Image = ((System.Drawing.Image)(resources.GetObject("tsbUpdateDerivates.Image")));
            this.tsbUpdateDerivates.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUpdateDerivates.Name = "tsbUpdateDerivates";
            this.tsbUpdateDerivates.Size = new System.Drawing.Size(93, 21);
            this.tsbUpdateDerivates.Text = "Обн.дер.";
            this.tsbUpdateDerivates.ToolTipText = "Обновить ресурсный файл дериватов";
            this.tsbUpdateDerivates.Click += new System.EventHandler(this.tsbUpdateDerivates_Click);
            // 
            // MainTestsControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "MainTestsControl";
            this.Size = new System.Drawing.Size(767, 482);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripButton bOpen;
        private System.Windows.Forms.ToolStripButton bNew;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private TestTreeControl testTreeControl1;
        private TestControl testControl1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton bAddTest;
        private System.Windows.Forms.ToolStripButton bSave;
        private System.Windows.Forms.ToolStripButton bRun;
        private System.Windows.Forms.ToolStripButton bRemoveTest;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripButton bRunCurrent;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.OpenFileDialog openFileDialog2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripProgressBar tsbProgress;
        private System.Windows.Forms.ToolStripButton tsbStop;
        private System.Windows.Forms.ToolStripButton tsbUpdateDerivates;
    }
}
