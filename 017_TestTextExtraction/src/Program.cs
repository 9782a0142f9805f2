using System;
using System.Windows.Forms;

namespace TestTextExtraction
{
    static class Program
    {
        /// <summary>
        /// Точка входа: главное окно тестового стенда Unitext
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
