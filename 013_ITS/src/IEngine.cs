using System;
using System.Collections.Generic;
using ITS.Load;

namespace ITS
{
    /// <summary>
    /// Машина для оперирования с данными
    /// </summary>
    public interface IEngine : ILoading, IDisposable
    {
        /// <summary>
        /// Получить версию
        /// </summary>
        /// <returns>Версия</returns>
        string GetVersion();
        /// <summary>
        /// Получить текущее состояние дел
        /// </summary>
        /// <returns>Состояние</returns>
        Info GetInfo();
        /// <summary>
        /// Поиск экспертов по тексту
        /// </summary>
        /// <param name="text">Текст для поиска</param>
        /// <returns>Сиоски экспертов (кол-во определяется в конфигурации)</returns>
        List<Person> SearchExperts(string text);
        /// <summary>
        /// Поиск экспертов по документу
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="content">Контент файла</param>
        /// <returns>Список экспертов (кол-во определяется в конфигурации)</returns>
        List<Person> SearchFileExperts(string fileName, byte[] content);
        /// <summary>
        /// Поиск экспертов по списку документов
        /// </summary>
        /// <param name="fileNames">Список имен файлов</param>
        /// <param name="contents">Список контентов файлов</param>
        /// <returns>Список экспертов (кол-во определяется в конфигурации)</returns>
        List<Person> SearchFilesExperts(List<string> fileNames, List<byte[]> contents);
        /// <summary>
        /// Получить все персоны
        /// </summary>
        /// <returns>Список всех персон</returns>
        List<Person> GetPersons();
        /// <summary>
        /// Найти фотографию пользователя
        /// </summary>
        /// <param name="personId">Ид. пользователя</param>
        /// <param name="thumbnail">true - получить маленькую версию (напр. для 44х64 формата)</param>
        /// <returns>Данные фотографии</returns>
        byte[] GetPersonPhoto(int personId, bool thumbnail);
        /// <summary>
        /// Вернуть все департаменты
        /// </summary>
        /// <returns>Список всех департаментов</returns>
        List<Department> GetDepartments();
        /// <summary>
        /// Найти персону по определенному идентификатору
        /// </summary>
        /// <param name="value">Значени идентификатора</param>
        /// <param name="innerId">Вместо value можно поставить Ид.</param>
        /// <returns>Определитель персоны или null</returns>
        Person FindPerson(string value, int innerId = 0);
        /// <summary>
        /// Знать значимые источники для персоны
        /// </summary>
        /// <param name="personId">Ид. персоны</param>
        /// <param name="typ">Тип</param>
        /// <param name="maxCount">Максимальное кол-во</param>
        /// <param name="minSigma">Минимальная значимость</param>
        /// <returns>Список источников значимости</returns>
        List<DataItem> GetPersonSignificItems(int personId, int typ = 0, int maxCount = 0, float? minSigma = null);
        /// <summary>
        /// Получить для персоны все взаимосвязи персон
        /// </summary>
        /// <param name="personId">Ид. персоны</param>
        /// <returns>Список взаимосвязей</returns>
        List<PersonsLink> GetPersonLinks(int personId);
        /// <summary>
        /// Получить для текста (ключевые слова, биграммы, эксперты) 
        /// </summary>
        List<DataItem> GetTextItems(string text, List<string> fileNames, List<byte[]> fileContents, int maxCount);
    }
}
