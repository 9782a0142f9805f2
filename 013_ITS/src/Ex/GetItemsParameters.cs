using System;

namespace ITS.Ex
{
    /// <summary>
    /// Параметры получения терминов и биграмм
    /// </summary>
    public class GetItemsParameters
    {
        /// <summary>
        /// С какого индекса (идентификатора) начинать
        /// </summary>
        public int FirstIndex;
        /// <summary>
        /// Максимальное количество (0 - все)
        /// </summary>
        public int MaxCount;
        public int MinTotalCount;
        public int MinPersonsCount;
        public float MinSignific;
        /// <summary>
        /// Подстрока в тексте
        /// </summary>
        public string Substring;
        /// <summary>
        /// Загружать примеры употребления
        /// </summary>
        public bool LoadSamples;
    }

    /// <summary>
    /// Параметры получения контактов
    /// </summary>
    public class GetContactsParameters
    {
        /// <summary>
        /// С какого идентификатора (после выборки - следующий за последним просмотренным)
        /// </summary>
        public int FirstId;
        public int MaxCount;
        /// <summary>
        /// От кого и кому (0 - любой)
        /// </summary>
        public int FromId;
        public int ToId;
        public DateTime? MinDate;
        public DateTime? MaxDate;
    }
}
