using System.ComponentModel;
using System.Windows.Forms;

namespace Dratalix.Unitext.Gui
{
    public partial class UnilayPageControl : UserControl
    {
        private IContainer components;
        
        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if( disposing && (components != null) )
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary> Required method for Designer support - do not modify
        /// the contents of this method with the code editor.</summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.imageViewerControl1 = new Dratalix.Unitext.Gui.ImageViewerControl();
            this.layoutTextsControl1 = new Dratalix.Unitext.Gui.Internal.LayoutTextsControl();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.imageViewerControl1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.layoutTextsControl1);
            this.splitContainer1.Size = new System.Drawing.Size(560, 391);
            this.splitContainer1.SplitterDistance = 340;
            this.splitContainer1.TabIndex = 0;
            // 
            // imageViewerControl1
            // 
            this.imageViewerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageViewerControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.imageViewerControl1.Location = new System.Drawing.Point(0, 0);
            this.imageViewerControl1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.imageViewerControl1.Name = "imageViewerControl1";
            this.imageViewerControl1.Size = new System.Drawing.Size(340, 391);
            this.imageViewerControl1.TabIndex = 0;
            this.imageViewerControl1.CurrentRectChanged += new System.EventHandler(this.imageViewerControl1_CurrentRectChanged);
            // 
            // layoutTextsControl1
            // 
            this.layoutTextsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutTextsControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.layoutTextsControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutTextsControl1.Name = "layoutTextsControl1";
            this.layoutTextsControl1.Size = new System.Drawing.Size(216, 391);
            this.layoutTextsControl1.TabIndex = 0;
            this.layoutTextsControl1.SelectionChanged += new System.EventHandler(this.layoutTextsControl1_SelectionChanged);
            // 
            // UnilayPageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "UnilayPageControl";
            this.Size = new System.Drawing.Size(560, 391);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private ImageViewerControl imageViewerControl1;
        private Internal.LayoutTextsControl layoutTextsControl1;
        private SplitContainer splitContainer1;

        #endregion
    }
}
