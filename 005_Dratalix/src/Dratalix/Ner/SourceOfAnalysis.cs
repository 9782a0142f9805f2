using System;

namespace Dratalix.Ner
{
    /// <summary>
    /// Анализируемый текст
    /// </summary>
    public class SourceOfAnalysis
    {
        public SourceOfAnalysis(string text)
        {
            this.Text = text ?? "";
        }

        /// <summary>
        /// Текст
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Для внутреннего использования
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// Убирать мусор из текста
        /// </summary>
        public bool ClearDust { get; set; }
        /// <summary>
        /// Объединять слова по морфологии (без словаря не действует)
        /// </summary>
        public bool DoWordsMergingByMorph { get; set; }
        /// <summary>
        /// Исправлять слова по морфологии (без словаря не действует)
        /// </summary>
        public bool DoWordCorrectionByMorph { get; set; }

        /// <summary>
        /// Фрагмент текста
        /// </summary>
        public string Substring(int position, int length)
        {
            if (position < 0 || length < 0 || position >= this.Text.Length)
                return null;
            if (position + length > this.Text.Length)
                length = this.Text.Length - position;
            return this.Text.Substring(position, length);
        }

        public override string ToString()
        {
            return this.Text.Length > 100 ? this.Text.Substring(0, 100) + "..." : this.Text;
        }
    }
}
