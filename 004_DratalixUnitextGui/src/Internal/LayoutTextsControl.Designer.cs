using System.ComponentModel;
using System.Windows.Forms;

namespace Dratalix.Unitext.Gui.Internal
{
    internal partial class LayoutTextsControl : UserControl
    {
        private IContainer components;

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary> Required method for Designer support - do not modify
        /// the contents of this method with the code editor.</summary>
        private void InitializeComponent()
        {
            this.richText = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // richText
            // 
            this.richText.Dock = DockStyle.Fill;
            this.richText.EnableAutoDragDrop = true;
            this.richText.HideSelection = false;
            this.richText.Location = new System.Drawing.Point(0, 0);
            this.richText.Name = "richText";
            this.richText.ReadOnly = true;
            this.richText.Size = new System.Drawing.Size(150, 150);
            this.richText.TabIndex = 0;
            this.richText.Text = "";
            this.richText.SelectionChanged += new System.EventHandler(this.richText_SelectionChanged);
            this.richText.MouseClick += new MouseEventHandler(this.richText_MouseClick);
            // 
            // LayoutTextsControl
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.richText);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "LayoutTextsControl";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.RichTextBox richText;

        #endregion
    }
}
