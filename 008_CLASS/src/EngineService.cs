using System;
using Dratalix.Ner;
using Dratalix.Ner.Money;
using Dratalix.Ner.Uri;
using Dratalix.Ner.Phone;
using Dratalix.Ner.Date;
using Dratalix.Ner.Bank;
using Dratalix.Ner.Keyword;
using Dratalix.Ner.Denomination;
using Dratalix.Ner.Geo;
using Dratalix.Ner.Address;
using Dratalix.Ner.Org;
using Dratalix.Ner.Person;
using ITS;
using Dratalix.Util;
using CLASS.Internal;
using Dratalix.Morph;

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
                return Dratalix.Util.TextHelper.ExtractText(fileName, content, true);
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
