using System;

namespace ITS
{
    /// <summary>
    /// Источник значимости (термин, биграмма)
    /// </summary>
    public class DataItem : IComparable<DataItem>
    {
        /// <summary>
        /// Текст
        /// </summary>
        public string Spelling;
        /// <summary>
        /// Значимость
        /// </summary>
        public float Signific;
        /// <summary>
        /// Общее число употреблений
        /// </summary>
        public int TotalCount;
        /// <summary>
        /// Число персон, употреблявших
        /// </summary>
        public int PersonsCount;
        /// <summary>
        /// Коэффициент (в выдаче)
        /// </summary>
        public float Coef;
        /// <summary>
        /// Идентификатор в виде строки
        /// </summary>
        public string Identity;

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Spelling ?? "?", this.Signific);
        }

        /// <summary>
        /// Сортировка по убыванию коэффициента, затем значимости
        /// </summary>
        public int CompareTo(DataItem other)
        {
            int i = other.Coef.CompareTo(this.Coef);
            if (i == 0) i = other.Signific.CompareTo(this.Signific);
            return i != 0 ? i : string.Compare(this.Spelling ?? "", other.Spelling ?? "");
        }
    }

    /// <summary>
    /// Термин
    /// </summary>
    public class Term : DataItem
    {
        /// <summary>
        /// Внутренний идентификатор
        /// </summary>
        public int Id;
        /// <summary>
        /// Примеры употребления (через перевод строки)
        /// </summary>
        public string Samples;
        /// <summary>
        /// Нецензурный
        /// </summary>
        public bool IsCurse;

        const int MaxSamples = 5;

        /// <summary>
        /// Добавить пример употребления (не более 5, без повторов)
        /// </summary>
        public void AddSample(string sample)
        {
            if (string.IsNullOrEmpty(sample)) return;
            sample = sample.Replace('\r', ' ').Replace('\n', ' ').Trim();
            if (sample.Length == 0) return;
            if (string.IsNullOrEmpty(this.Samples))
            {
                this.Samples = sample;
                return;
            }
            string[] old = this.Samples.Split('\n');
            if (old.Length >= MaxSamples || Array.IndexOf(old, sample) >= 0) return;
            this.Samples += "\n" + sample;
        }

        /// <summary>
        /// Добавить примеры из другой строки примеров
        /// </summary>
        /// <returns>true - примеры изменились</returns>
        public bool MergeSamples(string samples)
        {
            if (string.IsNullOrEmpty(samples)) return false;
            string old = this.Samples;
            foreach (string s in samples.Split('\n'))
                this.AddSample(s);
            return old != this.Samples;
        }
    }
}
