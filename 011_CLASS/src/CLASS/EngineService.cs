/*
 * Sets up the static text-processing machinery the classifier depends on and hands out classifier
 * objects. Console and log output are silenced as soon as the class is first touched. Initialize
 * then brings up the processor service and each listed analyzer once. CreateClassificator builds
 * classifiers, while GetInternalEngine and ToText expose the inner engine and plain-text
 * extraction.
 */
using EP.Util;
using CLASS.Internal;
using EP.Ner;

namespace CLASS
{
    /// <summary>
    /// Сервис машины
    /// </summary>
    public static class EngineService
    {
        /// <summary>
        /// Runs before any member is used, so output stays hidden until ShowConsoleDebugInfo is set
        /// to true.
        /// </summary>
        static EngineService()
        {
            ConsoleHelper.HideConsoleOutput = true;
            ConsoleHelper.HideLogOutput = true;
        }
        /// <summary>
        /// Инициализировать машину
        /// </summary>
        public static void Initialize()
        {
            if (m_Inited)
                return;
            // The flag is set before any analyzer starts, so a later call returns at once even
            // when this one threw.
            m_Inited = true;
            try
            {
                EP.Ner.ProcessorService.Initialize();
                EP.Ner.Money.MoneyAnalyzer.Initialize();
                EP.Ner.Uri.UriAnalyzer.Initialize();
                EP.Ner.Phone.PhoneAnalyzer.Initialize();
                EP.Ner.Date.DateAnalyzer.Initialize();
                EP.Ner.Bank.BankAnalyzer.Initialize();
                EP.Ner.Keyword.KeywordAnalyzer.Initialize();
                EP.Ner.Denomination.DenominationAnalyzer.Initialize();
                EP.Ner.Geo.GeoAnalyzer.Initialize();
                EP.Ner.Address.AddressAnalyzer.Initialize();
                EP.Ner.Org.OrganizationAnalyzer.Initialize();
                EP.Ner.Person.PersonAnalyzer.Initialize();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inverts the hide flag for console output only; log output stays hidden.
        /// </summary>
        public static bool ShowConsoleDebugInfo
        {
            get { return !ConsoleHelper.HideConsoleOutput; }
            set { ConsoleHelper.HideConsoleOutput = !value; }
        }

        /// <summary>
        /// Версия
        /// </summary>
        public static string Version = "1.2";

        /// <summary>
        /// Деинициализация машины
        /// </summary>
        public static void Deinitialize()
        {
        }

        /// <summary>
        /// Создание категоризатора
        /// </summary>
        /// <returns>Категоризатор</returns>
        public static IClassificator CreateClassificator()
        {
            // Each call makes a new, separate instance.
            return new EngineImpl();
        }


        /// <summary>
        /// Получить машину
        /// </summary>
        /// <param name="engine">Интерфейс машины</param>
        /// <returns>Внутренний интерфейс машины</returns>
        public static ITS.Ex.IEngineEx GetInternalEngine(IClassificator engine)
        {
            // Expects an object made by CreateClassificator and returns the engine it wraps.
            EngineImpl e = engine as EngineImpl;
            return (ITS.Ex.IEngineEx)e.m_Engine;
        }

        /// <summary>
        /// Преобразование текстового файла в простой текст
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="content">Содержимое файла</param>
        /// <returns>Полученный текст</returns>
        public static string ToText(string fileName, byte[] content = null)
        {
            try
            {
                // Any failure during extraction yields null instead of an exception, so callers
                // must test the result.
                return EP.Util.TextHelper.ExtractText(fileName, content, true);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private static bool m_Inited = false;


    }

}
