using System;
using System.Collections.Generic;

using ITS;
using ITS.Ex;
using ITS.Load;

namespace CLASS
{
    /// <summary>
    /// Описание результата классификации
    /// </summary>
    public class RubricInfo : IComparable<RubricInfo>
    {
        /// <summary>
        /// Ранг. При классификации нейросетью - близость к рубрику
        /// </summary>
        public float Rank;
        /// <summary>
        /// Рубрика
        /// </summary>
        public string Name;
        /// <summary>
        /// Кол-во термов в рубрике
        /// </summary>
        public int Terms;
        /// <summary>
        /// Кол-во биграмм в рубрике
        /// </summary>
        public int Bigrams;
        /// <summary>
        /// Если параметр detailInfo равен true, то здесь хранится кол-во элементов каждого рубрика в тексте
        /// </summary>
        public Dictionary<string, float> Items;
        /// <summary>
        /// Числовой идентификатор рубрики
        /// </summary>
        public int Id;
        /// <summary>
        /// Внутреннее представление. Не использовать
        /// </summary>
        public SearchExpert InternalInfo;
        /// <summary>
        /// Минимально-необходимое значение биграм
        /// </summary>
        public double MinBP;
        /// <summary>
        /// Минимально-необходимое значение термов
        /// </summary>
        public double MinTP;
        /// <summary>
        /// Средняя уникальность термов, которую задает пользователь при обучении 
        /// </summary>
        public double Lev;
        /// <summary>
        /// Рубрика
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The rubric name is what lists and debuggers show.
            return this.Name;
        }

        #region IComparable<RubricInfo> Members

        /// <summary>
        /// Сравнить текущую рубрику с другой рубрикой по алфавиту
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(RubricInfo other)
        {
            // Alphabetical order by name, not by Rank; Rank sorting uses a separate comparer.
            return String.Compare(this.Name, other.Name);
        }

        #endregion
    }

    /// <summary>
    /// Интерфейс классификатора
    /// </summary>
    public interface IClassificator : IDisposable
    {
        /// <summary>
        /// Открыть индекс. В папке могут находиться обучающие и классификаторские настройки.
        /// Также обучающая выборка.
        /// </summary>
        void Open(string indexPath);
        /// <summary>
        /// Перечитать настройки и обучающую выборку
        /// </summary>
        void Reopen();
        /// <summary>
        /// Параметры классификации
        /// </summary>
        ClassConfig Config
        {
            // Null after Dispose until the index is opened again.
            get;
        }
        /// <summary>
        /// Очистить индекс
        /// </summary>
        void ClearAll();
        /// <summary>
        /// Добавить обучающий пример 
        /// </summary>
        /// <param name="rubricName">Рубрика</param>
        /// <param name="text">Выборка</param>
        void AddText(string rubricName, string text);
        /// <summary>
        /// Добавить рубрику
        /// </summary>
        /// <param name="name">Имя рубрики</param>
        /// <param name="minTp">Необходимое кол-во ключевых слов в рубрике для успешной классификации</param>
        /// <param name="minBp">Необходимое кол-во биграм в рубрике для успешной классификации</param>
        /// <param name="lev">Средняя уникальность ключевых слов при обучении</param>
        void AddRubric(string name, double minTp = 0, double minBp = 0, double lev = 0);
        /// <summary>
        /// Применить изменения
        /// </summary>
        void Commit();
        /// <summary>
        /// Получить список рубрик
        /// </summary>
        /// <returns></returns>
        List<RubricInfo> GetRubrics();

        /// <summary>
        /// Классификация текста
        /// </summary>
        /// <param name="text">Текст</param>
        /// <param name="detailInfo"></param>
        /// <returns>Для каждой рубрики получится RubricInfo отсортированный по Rank (больше Rank - лучше рубрика).
        /// Если detailInfo равно true, то также здесь получится полный список по каждому элементу
        /// </returns>
        List<RubricInfo> Classify(string text, bool detailInfo);
    }
}
