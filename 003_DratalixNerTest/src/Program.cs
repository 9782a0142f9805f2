/*
 * Entry point of the test stand: it sets up WinForms rendering, initializes the SDK and its
 * analyzers, then runs MainForm until the form closes.
 */
using System;
using System.Windows.Forms;

namespace Dratalix.Ner.Test
{
    public static class Program
    {
        /// <summary>
        /// Тестовый стенд SDK: инициализация SDK и анализаторов, главное окно
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs before MainForm is created, whose constructor already reads
            // ProcessorService.Version for the title.
            Initialize();
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Инициализировать SDK и все анализаторы (специфические попадают в выбор типа текста)
        /// </summary>
        public static void Initialize()
        {
            // The core service is initialized first, then each analyzer in turn, and
            // GuiHelper.ProgramName is set last.
            ProcessorService.Initialize();
            Dratalix.Ner.Money.MoneyAnalyzer.Initialize();
            Dratalix.Ner.Denomination.DenominationAnalyzer.Initialize();
            Dratalix.Ner.Uri.UriAnalyzer.Initialize();
            Dratalix.Ner.Phone.PhoneAnalyzer.Initialize();
            Dratalix.Ner.Date.DateAnalyzer.Initialize();
            Dratalix.Ner.Bank.BankAnalyzer.Initialize();
            Dratalix.Ner.Geo.GeoAnalyzer.Initialize();
            Dratalix.Ner.Address.AddressAnalyzer.Initialize();
            Dratalix.Ner.Org.OrganizationAnalyzer.Initialize();
            Dratalix.Ner.Person.PersonAnalyzer.Initialize();
            Dratalix.Ner.Keyword.KeywordAnalyzer.Initialize();
            Dratalix.Ner.Literature.LiteratureAnalyzer.Initialize();
            GuiHelper.ProgramName = "Dratalix.Ner.Test";
        }
    }
}
