using System;
using System.Xml;

namespace ITS.Internal
{
    /// <summary>
    /// Загрузка объектов в базовый класс
    /// </summary>
    public interface ILoadObject
    {
        /// <summary>
        /// Имя файла с данными
        /// </summary>
        /// <returns>Имя файла</returns>
        String GetDatFileName();

        /// <summary>
        /// Запись объекта в XML
        /// </summary>
        /// <param name="xml">куда записывать</param>
        void Serialize(XmlWriter xml);

        /// <summary>
        /// чтение объекта из XML
        /// </summary>
        /// <param name="xml">откуда читать</param>
        void Deserialize(XmlNode xml);
    }

    /// <summary>
    /// Фабрика объектов циклической загрузки
    /// </summary>
    public interface ILoadObjectFactory
    {
        /// <summary>
        /// Создание объекта
        /// </summary>
        /// <param name="name">имя файла</param>
        ILoadObject CreateObject(string name);
    }
}
