/*
 * The entry point: it points ProcessControl at the system temp directory, then runs the main form
 * on an STA thread with visual styles enabled.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Dratalix.Address.Gui
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ProcessControl.TempPath = Path.GetTempPath();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
