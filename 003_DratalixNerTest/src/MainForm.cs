/*
 * Builds the main window of the test stand: a tab control filling the form, one tab hosting
 * OneTextControl and another hosting MainTestsControl, with the SDK version shown in the title.
 */
using System;
using System.Windows.Forms;

namespace Dratalix.Ner.Test
{
    /// <summary>
    /// Главное окно стенда: экраны в закладках
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            this.Text = "Dratalix.Ner: тестовый стенд (SDK " + ProcessorService.Version + ")";
            this.ClientSize = new System.Drawing.Size(1260, 860);
            TabControl tabs = new TabControl() { Dock = DockStyle.Fill };
            TabPage one = new TabPage("Один текст");
            one.Controls.Add(this.OneText = new OneTextControl() { Dock = DockStyle.Fill });
            tabs.TabPages.Add(one);
            TabPage tests = new TabPage("Регрессионные тесты");
            tests.Controls.Add(this.Tests = new MainTestsControl() { Dock = DockStyle.Fill });
            tabs.TabPages.Add(tests);
            this.Controls.Add(tabs);
            // Closing is cancelled whenever the tests control's MainFormClosing returns false.
            this.FormClosing += (s, e) => e.Cancel = !this.Tests.MainFormClosing();
        }

        internal OneTextControl OneText;
        internal MainTestsControl Tests;
    }
}
