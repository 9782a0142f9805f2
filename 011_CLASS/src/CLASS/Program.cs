using System;
using System.Windows.Forms;

namespace CLASS
{
    /// <summary>
    /// Программа демонстрации классификации
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Классификатор над открытым индексом (null, пока индекс не открыт)
        /// </summary>
        internal static IClassificator Engine;

        /// <summary>
        /// Запуск: Classify.Demo.exe [папка индекса]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            EngineService.Initialize();
            Application.Run(new MainForm(args.Length > 0 ? args[0] : Properties.Settings.Default.LastIndex));
            if (Engine != null)
                Engine.Dispose();
        }
    }
}
