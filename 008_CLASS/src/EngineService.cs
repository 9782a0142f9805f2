using System;
using EP.Ner;
using EP.Ner.Money;
using EP.Ner.Uri;
using EP.Ner.Phone;
using EP.Ner.Date;
using EP.Ner.Bank;
using EP.Ner.Keyword;
using EP.Ner.Denomination;
using EP.Ner.Geo;
using EP.Ner.Address;
using EP.Ner.Org;
using EP.Ner.Person;
using ITS;
using EP.Util;
using CLASS.Internal;
using EP.Morph;

namespace CLASS
{
    /// <summary>
    /// Класс, предоставляющй статические методы для управления
    /// </summary>
    public static class EngineService
    {
        /// <summary>
        /// Версия
        /// </summary>
        public static string Version = "1.2";

        static bool m_Inited = false;
        /// <summary>
        /// Инициализация библиотеки
        /// </summary>
        public static void Initialize()
        {
            if (m_Inited)
                return;
            m_Inited = true;
            try
            {
                ProcessorService.Initialize(null);
                MoneyAnalyzer.Initialize();
                UriAnalyzer.Initialize();
                PhoneAnalyzer.Initialize();
                DateAnalyzer.Initialize();
                BankAnalyzer.Initialize();
                KeywordAnalyzer.Initialize();
                DenominationAnalyzer.Initialize();
                GeoAnalyzer.Initialize();
                AddressAnalyzer.Initialize();
                OrganizationAnalyzer.Initialize();
                PersonAnalyzer.Initialize();
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Деинициализация библиотеки
        /// </summary>
        public static void Deinitialize()
        {
        }

        /// <summary>
        /// Создать классификатор классификации
        /// </summary>
        public static IClassificator CreateClassificator()
        {
            return new EngineImpl();
        }

        /// <summary>
        /// Получить низкоуровневый движок
        /// </summary>
        /// <param name="e">Классификатор</param>
        /// <returns>Движок</returns>
        public static ITS.Ex.IEngineEx GetInternalEngine(IClassificator e)
        {
            return (e as EngineImpl).m_Engine;
        }

        /// <summary>
        /// Извлечка чистого текста из файла PDF, DOC, HTML etc
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="content">Содержимое файла (если задано, fileName - только для определения типа)</param>
        /// <returns>Текст или null, если он не получен</returns>
        public static string ToText(string fileName, byte[] content = null)
        {
            try
            {
                return EP.Util.TextHelper.ExtractText(fileName, content, true);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Вывод отладочной информации
        /// </summary>
        public static bool ShowConsoleDebugInfo { get { return !ConsoleHelper.HideConsoleOutput; } set { ConsoleHelper.HideConsoleOutput = !value; } }

        static EngineService()
        {
            ConsoleHelper.HideConsoleOutput = true;
            ConsoleHelper.HideLogOutput = true;
        }
    }
}
