using System;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner.Core;

namespace Dratalix.Ner
{
    /// <summary>
    /// Базовый класс для всех токенов. Токены образуют связный список.
    /// </summary>
    public abstract class Token
    {
        protected Token(AnalysisKit kit, int begin, int end)
        {
            this.Kit = kit;
            this.BeginChar = begin;
            this.EndChar = end;
        }

        /// <summary>
        /// Аналитический контейнер
        /// </summary>
        public AnalysisKit Kit { get; protected set; }
        /// <summary>
        /// Начальная позиция в тексте
        /// </summary>
        public int BeginChar { get; protected set; }
        /// <summary>
        /// Конечная позиция в тексте (включительно)
        /// </summary>
        public int EndChar { get; protected set; }
        /// <summary>
        /// Длина в символах
        /// </summary>
        public int LengthChar { get { return this.EndChar - this.BeginChar + 1; } }
        public Token Next { get; set; }
        public Token Previous { get; set; }
        /// <summary>
        /// Для внутреннего использования
        /// </summary>
        public object Tag { get; set; }

        MorphCollection m_Morph;
        /// <summary>
        /// Морфологическая информация
        /// </summary>
        public virtual MorphCollection Morph
        {
            get { if (m_Morph == null) m_Morph = new MorphCollection(); return m_Morph; }
            set { m_Morph = value; }
        }

        CharsInfo m_Chars;
        /// <summary>
        /// Информация о символах
        /// </summary>
        public virtual CharsInfo Chars
        {
            get { return m_Chars ?? (m_Chars = new CharsInfo()); }
            set { m_Chars = value; }
        }

        string SofaText { get { return this.Kit == null || this.Kit.Sofa == null ? null : this.Kit.Sofa.Text; } }

        int _countSpaces(bool before, bool newlinesOnly)
        {
            string txt = this.SofaText;
            if (txt == null)
                return 0;
            int cou = 0;
            int step = before ? -1 : 1;
            for (int i = before ? this.BeginChar - 1 : this.EndChar + 1; i >= 0 && i < txt.Length; i += step)
            {
                char ch = txt[i];
                if (!char.IsWhiteSpace(ch))
                    break;
                // пара \r\n считается одним переводом строки
                if (ch == '\r' && i + 1 < txt.Length && txt[i + 1] == '\n')
                    continue;
                if (ch == '\n' || ch == '\r')
                    cou++;
                else if (!newlinesOnly)
                    cou++;
            }
            return cou;
        }

        /// <summary>
        /// Количество пробельных символов перед (перевод строки - один символ)
        /// </summary>
        public int WhitespacesBeforeCount { get { return this._countSpaces(true, false); } }
        public int WhitespacesAfterCount { get { return this._countSpaces(false, false); } }
        public int NewlinesBeforeCount { get { return this._countSpaces(true, true); } }
        public int NewlinesAfterCount { get { return this._countSpaces(false, true); } }
        public bool IsWhitespaceBefore { get { return this.BeginChar == 0 || this.WhitespacesBeforeCount > 0; } }
        public bool IsWhitespaceAfter { get { return this.SofaText == null || this.EndChar + 1 >= this.SofaText.Length || this.WhitespacesAfterCount > 0; } }

        /// <summary>
        /// Токен начинает строку (или текст)
        /// </summary>
        public bool IsNewlineBefore
        {
            get
            {
                if (this.NewlinesBeforeCount > 0)
                    return true;
                return this.BeginChar - this.WhitespacesBeforeCount <= 0;
            }
        }

        /// <summary>
        /// Токен заканчивает строку (или текст)
        /// </summary>
        public bool IsNewlineAfter
        {
            get
            {
                if (this.NewlinesAfterCount > 0)
                    return true;
                string txt = this.SofaText;
                return txt == null || this.EndChar + this.WhitespacesAfterCount + 1 >= txt.Length;
            }
        }

        /// <summary>
        /// Это символ-разделитель ch
        /// </summary>
        public virtual bool IsChar(char ch) { return false; }
        /// <summary>
        /// Это один из символов строки
        /// </summary>
        public virtual bool IsCharOf(string chars) { return false; }
        public bool IsComma { get { return this.IsChar(','); } }
        /// <summary>
        /// Это дефис или тире
        /// </summary>
        public bool IsHiphen { get { return this.IsCharOf("-‐‑–—−"); } }
        public bool IsAnd { get { return this.IsValue("И", "І"); } }
        public bool IsOr { get { return this.IsValue("ИЛИ", "АБО"); } }

        /// <summary>
        /// Сравнение с термином (в верхнем регистре); второй вариант - украинский
        /// </summary>
        public virtual bool IsValue(string term, string termUa = null) { return false; }

        /// <summary>
        /// Сущность, на которую ссылается токен
        /// </summary>
        public virtual Referent GetReferent() { return null; }
        /// <summary>
        /// Все сущности внутри токена
        /// </summary>
        public virtual List<Referent> GetReferents() { return null; }

        /// <summary>
        /// Часть речи по словарю
        /// </summary>
        public virtual MorphClass GetMorphClassInDictionary() { return new MorphClass(); }

        /// <summary>
        /// Нормальная форма (без словаря - сам текст в верхнем регистре)
        /// </summary>
        public virtual string GetNormalCaseText(MorphClass mc = null, MorphNumber num = MorphNumber.Undefined, MorphGender gen = MorphGender.Undefined, bool keepChars = false)
        {
            return this.GetSourceText();
        }

        /// <summary>
        /// Исходный текст токена
        /// </summary>
        public string GetSourceText()
        {
            string txt = this.SofaText;
            if (txt == null || this.BeginChar < 0 || this.EndChar >= txt.Length || this.EndChar < this.BeginChar)
                return null;
            return txt.Substring(this.BeginChar, this.LengthChar);
        }

        public override string ToString()
        {
            return this.GetSourceText() ?? "";
        }
    }
}
