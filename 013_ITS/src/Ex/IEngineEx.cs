using System;
using System.Collections.Generic;
using Dratalix.Util;

using ITS.Load;

namespace ITS.Ex
{
    /// <summary>
    /// Расширенная машина для оперирования с данными
    /// </summary>
    public interface IEngineEx : IEngine, ILoading, IDisposable
    {
        /// <summary>
        /// Получить все термины
        /// </summary>
        /// <param name="parameters">Параметры получения</param>
        /// <returns>Список терминов</returns>
        List<Term> GetTerms(GetItemsParameters parameters);
        /// <summary>
        /// Получить все биграммы
        /// </summary>
        /// <param name="parameters">Параметры получения</param>
        /// <returns>Список биграмм</returns>
        List<Bigram> GetBigrams(GetItemsParameters parameters);
        /// <summary>
        /// Получить все коммуникации
        /// </summary>
        /// <param name="parameters">Параметры получения</param>
        /// <returns>Список коммуникаций</returns>
        List<Contact> GetContacts(GetContactsParameters parameters);
        /// <summary>
        /// Получить список определителей персон, имеющих отношение к данному термину. 
        /// В списке скрывается Tag, который указывает усредненная значимость термина для подборки данных экспертов.
        /// </summary>
        /// <param name="termId">Термин</param>
        /// <returns>Список определителей персон, отсортированных по убыванию значимости</returns>
        List<Person> GetTermPersons(int termId);

        /// <summary>
        /// Получить список определителей персон,связанных с данным термином средствами коммуникаций   
        /// </summary>
        /// <param name="termId">Термин</param>
        /// <returns>Список определителей персон, отсортированных по убыванию значимости</returns>
        List<Person> GetTermTextPersons(int termId);

        /// <summary>
        /// Получить список близких терминов к данному термину. 
        /// - близость есть совместимая встречаемость терминов в предложении.
        ///   - список отсортирован (Tag содержит весовой коэффициент)
        /// </summary>
        /// <param name="termId">Термин</param>
        /// <returns>Список определителей терминов, отсортированных по убыванию значимости</returns>
        List<Term> GetTermTerms(int termId);

        /// <summary>
        /// Получить список определителей персон, имеющих отношение к данной биграмме. 
        /// В списке скрывается Tag, который указывает усредненная значимость термина для подборки данных экспертов.
        /// </summary>
        /// <param name="termId1">Биграмма, 1-ый термин</param>
        /// <param name="termId2">Биграмма, 2-ой термин</param>
        /// <returns>Список определителей персон, отсортированных по убыванию значимости</returns>
        List<Person> GetBigramPersons(int termId1, int termId2);

        /// <summary>
        /// Расширенный поиск экспертов по тексту
        /// </summary>
        /// <param name="text">Текст</param>
        /// <param name="config">Конфигурация поиска</param>
        /// <returns>Результат поиска</returns>
        SearchExpertsResultEx SearchExpertsEx(string text, SearchConfig config);
    }
}
