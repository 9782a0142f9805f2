using Dratalix.Util;

namespace ITS.Ex
{
    /// <summary>
    /// Тип источника значимости
    /// </summary>
    public enum SearchItemType
    {
        /// <summary>
        /// Термин
        /// </summary>
        Term,
        /// <summary>
        /// Биграмма
        /// </summary>
        Bigram,
        /// <summary>
        /// Внешний термин
        /// </summary>
        TermTerm,
    };
}
