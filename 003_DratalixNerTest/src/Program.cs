using System;
using System.Windows.Forms;

namespace Dratalix.Ner.Test
{
    static class Program
    {
        /// <summary>
        /// Тестовый стенд SDK: инициализация SDK и анализаторов, главное окно
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Initialize();
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Инициализировать SDK и все анализаторы (специфические попадают в выбор типа текста)
        /// </summary>
        internal static void Initialize()
        {
            ProcessorService.Initialize();
            Dratalix.Ner.Org.OrganizationAnalyzer.Initialize();
            Dratalix.Ner.Literature.LiteratureAnalyzer.Initialize();
            GuiHelper.ProgramName = "Dratalix.Ner.Test";
        }
    }
}
