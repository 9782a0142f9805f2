namespace Dratalix.Unitext.Gui
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    
    public partial class ImageViewerControl : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.IContainer components;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageViewerControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tbZoomPlus = new System.Windows.Forms.ToolStripButton();
            this.tbZoomMinus = new System.Windows.Forms.ToolStripButton();
            this.tbFitWidth = new System.Windows.Forms.ToolStripButton();
            this.tsbTextOverPict = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbInfo = new System.Windows.Forms.ToolStripLabel();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbZoomPlus,
            this.tbZoomMinus,
            this.tbFitWidth,
            this.tsbTextOverPict,
            this.toolStripSeparator1,
            this.tsbInfo});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(496, 26);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tbZoomPlus
            // 
            this.tbZoomPlus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbZoomPlus.Image = ((System.Drawing.Image)(resources.GetObject("tbZoomPlus.Image")));
            this.tbZoomPlus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbZoomPlus.Name = "tbZoomPlus";
            this.tbZoomPlus.Size = new System.Drawing.Size(23, 23);
            this.tbZoomPlus.Text = "Увеличить масштаб";
            this.tbZoomPlus.Click += new System.EventHandler(this.tbZoomPlus_Click);
            // 
            // tbZoomMinus
            // 
            this.tbZoomMinus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbZoomMinus.Image = ((System.Drawing.Image)(resources.GetObject("tbZoomMinus.Image")));
            this.tbZoomMinus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbZoomMinus.Name = "tbZoomMinus";
            this.tbZoomMinus.Size = new System.Drawing.Size(23, 23);
            this.tbZoomMinus.Text = "Уменьшить масштаб";
            this.tbZoomMinus.Click += new System.EventHandler(this.tbZoomMinus_Click);
            // 
            // tbFitWidth
            // 
            this.tbFitWidth.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbFitWidth.Image = ((System.Drawing.Image)(resources.GetObject("tbFitWidth.Image")));
            this.tbFitWidth.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbFitWidth.Name = "tbFitWidth";
            this.tbFitWidth.Size = new System.Drawing.Size(23, 23);
            this.tbFitWidth.Text = "Уместить по ширине";
            this.tbFitWidth.Click += new System.EventHandler(this.tbFitWidth_Click);
            // 
            // tsbTextOverPict
            // 
            this.tsbTextOverPict.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbTextOverPict.Image = ((System.Drawing.Image)(resources.GetObject("tsbTextOverPict.Image")));
            this.tsbTextOverPict.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTextOverPict.Name = "tsbTextOverPict";
            this.tsbTextOverPict.Size = new System.Drawing.Size(23, 23);
            this.tsbTextOverPict.Text = "Текст поверх картинки";
            this.tsbTextOverPict.ToolTipText = "Выводить текст в прямоугольниках \r\nповерх картинки";
            this.tsbTextOverPict.Click += new System.EventHandler(this.tsbTextOverPict_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 26);
            // 
            // tsbInfo
            // 
            this.tsbInfo.Name = "tsbInfo";
            this.tsbInfo.Size = new System.Drawing.Size(113, 23);
            this.tsbInfo.Text = "нет картинки";
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new System.Drawing.Point(29, 40);
            this.richTextBox1.Margin = new System.Windows.Forms.Padding(4);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(180, 176);
            this.richTextBox1.TabIndex = 1;
            this.richTextBox1.Text = "";
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(230, 40);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(380, 233);
            this.panel1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Location = new System.Drawing.Point(4, 4);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(358, 206);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
            this.pictureBox1.MouseHover += new System.EventHandler(this.pictureBox1_MouseHover);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            // 
            // ImageViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ImageViewerControl";
            this.Size = new System.Drawing.Size(496, 356);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private ToolStrip toolStrip1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ToolStripButton tbZoomPlus;
		private System.Windows.Forms.ToolStripButton tbZoomMinus;
		private System.Windows.Forms.ToolStripButton tbFitWidth;
		private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel tsbInfo;
        private ToolTip toolTip1;
        private ToolStripButton tsbTextOverPict;
    }
}
