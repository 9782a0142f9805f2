// Заменитель морфологии: морфологические характеристики словоформы.
using System;
using System.Collections.Generic;

namespace Dratalix.Morph
{
    /// <summary>
    /// Базовая морфологическая информация
    /// </summary>
    public class MorphBaseInfo
    {
        /// <summary>
        /// Each of the three flag fields starts as an empty set (Value 0), and the setters below
        /// turn a null into a fresh empty set, so Class, Case and Language are never null;
        /// Morphology.Initialize relies on this when it sets bits such as wf.Class.IsPreposition
        /// straight on a new word form.
        /// </summary>
        MorphClass m_Class = new MorphClass();
        MorphCase m_Case = new MorphCase();
        MorphLang m_Lang = new MorphLang();

        public MorphClass Class { get { return m_Class; } set { m_Class = value ?? new MorphClass(); } }
        public MorphCase Case { get { return m_Case; } set { m_Case = value ?? new MorphCase(); } }
        public MorphLang Language { get { return m_Lang; } set { m_Lang = value ?? new MorphLang(); } }
        public MorphGender Gender { get; set; }
        public MorphNumber Number { get; set; }

        public override string ToString()
        {
            // Gender and Number are enums, so they print their names ("Undefined" for 0,
            // comma-joined names for combined bits), while flag sets print only their set bits; a
            // preposition prints "предлог Undefined Undefined", and Trim drops the space that the
            // empty case leaves at the end.
            return string.Format("{0} {1} {2} {3}", this.Class, this.Gender, this.Number, this.Case).Trim();
        }
    }

    /// <summary>
    /// Словоформа
    /// </summary>
    public class MorphWordForm : MorphBaseInfo
    {
        /// <summary>
        /// Нормальная форма (без словаря - само слово)
        /// </summary>
        public string NormalCase { get; set; }
        /// <summary>
        /// Полная нормальная форма
        /// </summary>
        public string NormalFull { get; set; }
        /// <summary>
        /// Слово есть в словаре (здесь - в списке служебных слов)
        /// </summary>
        public bool IsInDictionary { get; set; }
        /// <summary>
        /// Дополнительные признаки ("инф.", "одуш.", "пов.накл." ...)
        /// </summary>
        public List<string> Attrs = new List<string>();

        public override string ToString()
        {
            // A null NormalCase prints as empty text, so the result then starts with a space.
            return (this.NormalCase ?? "") + " " + base.ToString();
        }
    }

    /// <summary>
    /// Слово текста с его словоформами
    /// </summary>
    public class MorphToken
    {
        /// <summary>
        /// BeginChar and EndChar are inclusive character positions in the source text, set by
        /// Morphology.Process, so a one-character token has equal values.
        /// </summary>
        public int BeginChar;
        public int EndChar;
        /// <summary>
        /// Слово в верхнем регистре (или символ)
        /// </summary>
        public string Term;
        /// <summary>
        /// Dictionary hits share the MorphWordForm objects held by Morphology, so changing a form
        /// here changes it for every token with the same term.
        /// </summary>
        public List<MorphWordForm> WordForms = new List<MorphWordForm>();
        public CharsInfo CharInfo = new CharsInfo();
        public MorphLang Language = new MorphLang();

        public override string ToString() { return this.Term; }
    }

    /// <summary>
    /// Информация о символах слова
    /// </summary>
    public class CharsInfo
    {
        public bool IsLetter;
        public bool IsAllUpper;
        public bool IsAllLower;
        public bool IsCapitalUpper;
        public bool IsLastLower;
        public bool IsLatinLetter;
        public bool IsCyrillicLetter;

        public static CharsInfo Create(string word)
        {
            CharsInfo res = new CharsInfo();
            // An empty word, or one not starting with a letter, leaves every flag false, which
            // ToString reports as "NotLetter".
            if (string.IsNullOrEmpty(word) || !char.IsLetter(word[0]))
                return res;
            res.IsLetter = true;
            res.IsAllUpper = word.ToUpper() == word;
            res.IsAllLower = word.ToLower() == word;
            // For "Москва" IsCapitalUpper and IsLastLower are true and both all-case flags are
            // false; a single upper-case letter is both AllUpper and CapitalUpper.
            res.IsCapitalUpper = char.IsUpper(word[0]) && (word.Length == 1 || word.Substring(1).ToLower() == word.Substring(1));
            res.IsLastLower = char.IsLower(word[word.Length - 1]);
            res.IsLatinLetter = LanguageHelper.IsLatin(word);
            res.IsCyrillicLetter = LanguageHelper.IsCyrillic(word);
            return res;
        }

        public override bool Equals(object obj)
        {
            CharsInfo c = obj as CharsInfo;
            return c != null && c.IsLetter == this.IsLetter && c.IsAllUpper == this.IsAllUpper && c.IsAllLower == this.IsAllLower
                && c.IsCapitalUpper == this.IsCapitalUpper && c.IsLatinLetter == this.IsLatinLetter && c.IsCyrillicLetter == this.IsCyrillicLetter;
        }
        /// <summary>
        /// The hash uses three of the flags that Equals compares, so equal instances always hash
        /// alike.
        /// </summary>
        public override int GetHashCode() { return (this.IsLetter ? 1 : 0) + (this.IsAllUpper ? 2 : 0) + (this.IsAllLower ? 4 : 0); }

        public override string ToString()
        {
            if (!this.IsLetter) return "NotLetter";
            // AllUpper is tested before CapitalUpper, so "A" prints as "AllUpper".
            return this.IsAllUpper ? "AllUpper" : (this.IsAllLower ? "AllLower" : (this.IsCapitalUpper ? "CapitalUpper" : "Mixed"));
        }
    }
}
