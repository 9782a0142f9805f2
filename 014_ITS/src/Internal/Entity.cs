using System.Collections.Generic;

namespace ITS.Internal
{
    /// <summary>
    /// Результат поиска
    /// </summary>
    public class Entity
    {
        public Entity() { }
        /// <summary>
        /// Тип ГЕО-объекта
        /// </summary>
        public const string GeoType = "GEO";
        /// <summary>
        /// Тип персоны
        /// </summary>
        public const string PersonType = "PERSON";
        /// <summary>
        /// Тип организации
        /// </summary>
        public const string OrgType = "ORGANIZATION";
        /// <summary>
        /// Тип нормативного документа (Приказа)
        /// </summary>
        public const string DecreeType = "DECREE";
        /// <summary>
        /// Тип Должность
        /// </summary>
        public const string PropertyType = "PERSONPROPERTY";

        /// <summary>
        /// XML-сериализация
        /// </summary>
        public string XmlSerialization;
        /// <summary>
        /// Идентификатор
        /// </summary>
        public int Id;
        /// <summary>
        /// Тип найденного - одно из констант <see cref="GeoType"/>, <see cref="OrgType"/>, <see cref="PersonType"/>, <see cref="DecreeType"/>
        /// </summary>
        public string Typ;
        /// <summary>
        /// Полное число вхождений этой сущности в графе запросов
        /// </summary>
        public int TotalCount;
        /// <summary>
        /// Полное число персон, в запросах которых содержится данный объект
        /// </summary>
        public int PersonsCount;
        /// <summary>
        /// Внутренний идентификатор
        /// </summary>
        public int GeneralEntityId;
        /// <summary>
        /// Родитель в иерархии
        /// </summary>
        public int ParentEntityId;
        /// <summary>
        /// Значимость
        /// </summary>
        public float Signific;
        /// <summary>
        /// Разные варианты написания
        /// </summary>
        public string Samples;
        /// <summary>
        /// Вариант написания этой сущности
        /// </summary>
        public string Spelling;
        /// <summary>
        /// Список терминов, связанных с этой отсущностью (для запросов типа персоны)
        /// </summary>
        public List<int> TermIds;
        /// <summary>
        /// Пользовательский объект
        /// </summary>
        public object Tag;

        public override string ToString()
        {
            // Any Id of zero or less is shown as an empty string.
            if (this.Id <= 0)
                return "";
            return this.Id.ToString();
        }
    }
}
