/*
 * Runs a window whose 1200×800 client area is filled by a single OneTextMinControl. Main calls
 * Dratalix.Ner.Test.Program.Initialize before the form is created and run on the STA thread.
 */
using System;
using System.Windows.Forms;

namespace Dratalix.Ner
{
    /// <summary>
    /// Пример: окно с одним OneTextMinControl
    /// </summary>
    public class ExampleForm : Form
    {
        public ExampleForm()
        {
            this.Text = "Dratalix.Ner: анализ текста";
            this.ClientSize = new System.Drawing.Size(1200, 800);
            this.Controls.Add(new OneTextMinControl() { Dock = DockStyle.Fill });
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Dratalix.Ner.Test.Program.Initialize();
            Application.Run(new ExampleForm());
        }
    }
}
