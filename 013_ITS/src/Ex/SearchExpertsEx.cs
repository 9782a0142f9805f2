using System;
using System.Collections.Generic;
using Dratalix.Util;
using ITS.Internal;

namespace ITS.Ex
{
    /// <summary>
    /// Расширенный результат поиска экспертов
    /// </summary>
    public class SearchExpertsResultEx
    {
        /// <summary>
        /// Эксперты
        /// </summary>
        public List<SearchExpert> Experts = new List<SearchExpert>();
        /// <summary>
        /// Источники значимости
        /// </summary>
        public List<SearchItem> Items = new List<SearchItem>();
    }

    /// <summary>
    /// Эксперт 
    /// </summary>
    public class SearchExpert : Person, IComparable<SearchExpert>
    {
        /// <summary>
        /// Значимость по терминам для персоны
        /// </summary>
        public float RankTP;
        /// <summary>
        /// Значимость по терминам для текста
        /// </summary>
        public float RankTT;
        /// <summary>
        /// Значимость по биграммам для персоны
        /// </summary>
        public float RankBP;
        /// <summary>
        /// Значимость по внешним терминам для персоны
        /// </summary>
        public float RankTE;
        /// <summary>
        /// Абсолютна значимость
        /// </summary>
        public float AbsRank;
        /// <summary>
        /// Конвертация в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            // The rank is printed before the base text, so a listing reads as score then person.
            return string.Format("{0}: {1}", Rank, base.ToString());
        }
        /// <summary>
        /// Компраяции
        /// </summary>
        /// <param name="other">Другая персона</param>
        /// <returns>Результат</returns>
        public int CompareTo(SearchExpert other)
        {
            // Sorts experts by descending Rank, so List.Sort puts the strongest expert first.
            if (this.Rank > other.Rank)
            {
                return -1;
            }
            if (this.Rank < other.Rank)
            {
                return 1;
            }
            // Equal ranks fall back to Spelling order; a null Spelling compares as an empty
            // string, so sorting never fails on it.
            return string.Compare(this.Spelling ?? "", other.Spelling ?? "");
        }

        /// <summary>
        /// Источники значимости для персоны
        /// </summary>
        public List<SearchItemPerson> Items = new List<SearchItemPerson>();
    }

    /// <summary>
    /// Источник значимости
    /// </summary>
    public class SearchItem : IComparable<SearchItem>
    {
        /// <summary>
        /// Тип
        /// </summary>
        public SearchItemType Typ;
        /// <summary>
        /// Информация
        /// </summary>
        public string Spelling;
        /// <summary>
        /// Код
        /// </summary>
        public int Id;
        /// <summary>
        /// Код 2
        /// </summary>
        public int Id2;
        /// <summary>
        /// Значимость
        /// </summary>
        public float Signific;
        /// <summary>
        /// Начальный символ
        /// </summary>
        public int BeginChar;
        /// <summary>
        /// Финал
        /// </summary>
        public int EndChar;
        /// <summary>
        /// Конвертация в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            return string.Format("{0}: {1}", Typ, Spelling ?? "?");
        }

        /// <summary>
        /// Компраяции двух объектов (для сортировки)
        /// </summary>
        /// <param name="other">Другой объкет</param>
        /// <returns>Результат</returns>
        public int CompareTo(SearchItem other)
        {
            // Items are grouped by type first, in the declaration order of SearchItemType: terms,
            // then bigrams, then external terms.
            if (Typ != other.Typ)
            {
                if (this.Typ < other.Typ)
                {
                    return -1;
                }
                return 1;
            }
            // Within one type, higher significance comes first.
            if (this.Signific > other.Signific)
            {
                return -1;
            }
            if (this.Signific < other.Signific)
            {
                return 1;
            }
            // Ties on type and significance are broken by Spelling, with null treated as empty, so
            // the order stays stable between runs.
            return string.Compare(this.Spelling ?? "", other.Spelling ?? "");
        }
    }

    /// <summary>
    /// Влияния источника значимости у той или иной персоны
    /// </summary>
    public class SearchItemPerson
    {
        /// <summary>
        /// Определитель источника значимости
        /// </summary>
        public SearchItem Item;
        /// <summary>
        /// Коэффициент значимости
        /// </summary>
        public float Coef;

        /// <summary>
        /// Конвертация в строку
        /// </summary>
        /// <returns>Строка</returns>
        public override string ToString()
        {
            // A missing Item prints as "?" instead of throwing, so a partly built entry can still
            // be logged.
            return string.Format("{0}: {1}", Coef, Item == null ? "?" : Item.ToString());
        }

    }
}
