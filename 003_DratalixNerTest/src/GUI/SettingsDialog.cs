/*
 * A settings form holding one checkbox, whose checked state is exposed as a boolean property and
 * shared through one static instance.
 */
using System.Windows.Forms;

namespace Dratalix.Ner.Test.GUI
{
    public class SettingsDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private CheckBox bOneBlock;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsDialog));
            this.bOneBlock = new CheckBox();
            this.SuspendLayout();
            // 
            // bOneBlock
            // 
            this.bOneBlock.AutoSize = true;
            this.bOneBlock.Location = new System.Drawing.Point(16, 16);
            this.bOneBlock.Name = "bOneBlock";
            this.bOneBlock.Size = new System.Drawing.Size(270, 17);
            this.bOneBlock.TabIndex = 0;
            this.bOneBlock.Text = " анализируемый текст состоит из одного блока";
            this.bOneBlock.UseVisualStyleBackColor = true;
            // 
            // SettingsDialog
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(356, 164);
            this.Controls.Add(this.bOneBlock);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "SettingsDialog";
            this.Text = "Настройки";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public SettingsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the checkbox directly, so the setting is stored only in that control.
        /// </summary>
        public bool OneBlockText
        {
            get { return bOneBlock.Checked; }
            set { bOneBlock.Checked = value; }
        }

        /// <summary>
        /// Created once with the type and reused, so the setting lasts across openings of the
        /// dialog.
        /// </summary>
        public static SettingsDialog GlobalInstance = new SettingsDialog();
    }
}
