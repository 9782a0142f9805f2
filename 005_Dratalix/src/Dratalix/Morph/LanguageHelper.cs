// Заменитель морфологии: простые сведения о языке символов и предлогов.
using System;
using System.Collections.Generic;

namespace Dratalix.Morph
{
    /// <summary>
    /// Сервис по языкам
    /// </summary>
    public static class LanguageHelper
    {
        public static bool IsCyrillicChar(char ch)
        {
            // The first range covers the basic Russian letters; Ё and ё lie outside it; the last
            // range is the whole Cyrillic block up to U+04FF.
            return (ch >= 'А' && ch <= 'я') || ch == 'Ё' || ch == 'ё' || (ch >= 'Ѐ' && ch <= 'ӿ');
        }

        public static bool IsLatinChar(char ch)
        {
            // Only ASCII letters; accented Latin letters give false.
            return (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z');
        }

        /// <summary>
        /// Все буквы строки - кириллица
        /// </summary>
        public static bool IsCyrillic(string str)
        {
            return _allLetters(str, IsCyrillicChar);
        }

        /// <summary>
        /// Все буквы строки - латиница
        /// </summary>
        public static bool IsLatin(string str)
        {
            return _allLetters(str, IsLatinChar);
        }

        /// <summary>
        /// Null or empty gives false; non-letters are ignored, so "123" and "Энск-2" both count as
        /// Cyrillic.
        /// </summary>
        static bool _allLetters(string str, Func<char, bool> isLang)
        {
            if (string.IsNullOrEmpty(str))
                return false;
            foreach (char ch in str)
                if (char.IsLetter(ch) && !isLang(ch))
                    return false;
            return true;
        }

        public static bool IsCyrillicVowel(char ch)
        {
            // Also includes the Ukrainian letters і, ї and є.
            return "АЕЁИОУЫЭЮЯІЇЄаеёиоуыэюяіїє".IndexOf(ch) >= 0;
        }

        public static bool IsLatinVowel(char ch)
        {
            // Y is counted as a vowel.
            return "AEIOUYaeiouy".IndexOf(ch) >= 0;
        }

        /// <summary>
        /// Built on the first call and assigned only after it is filled.
        /// </summary>
        static Dictionary<string, MorphCase> m_PrepCases;

        /// <summary>
        /// Падежи, которые может иметь существительное после предлога
        /// </summary>
        public static MorphCase GetCaseAfterPreposition(string prep)
        {
            if (m_PrepCases == null)
            {
                Dictionary<string, MorphCase> dic = new Dictionary<string, MorphCase>();
                string[] data = new string[] {
                    "БЕЗ,ДЛЯ,ДО,ИЗ,ИЗ-ЗА,ИЗ-ПОД,ОТ,У,ОКОЛО,ВОЗЛЕ,КРОМЕ,ПОСЛЕ,СРЕДИ,ВМЕСТО,ВОКРУГ,МИМО,ПРОТИВ,ВДОЛЬ,БЛИЗ,ВІД,БІЛЯ:1",
                    "К,КО,БЛАГОДАРЯ,СОГЛАСНО,НАВСТРЕЧУ:2",
                    "ПРО,ЧЕРЕЗ,СКВОЗЬ,СПУСТЯ:3",
                    "НАД,ПЕРЕД,ПРЕД,МЕЖДУ:4",
                    "ПРИ:5",
                    "В,ВО,НА:3,5",
                    "О,ОБ,ОБО:3,5",
                    "ЗА,ПОД:3,4",
                    "С,СО:1,3,4",
                    "ПО:2,3,5"
                };
                foreach (string d in data)
                {
                    string[] pp = d.Split(':');
                    MorphCase mc = new MorphCase();
                    foreach (string c in pp[1].Split(','))
                        mc.Value |= (short)(1 << int.Parse(c));
                    foreach (string w in pp[0].Split(','))
                        dic[w] = mc;
                }
                m_PrepCases = dic;
            }
            MorphCase res;
            if (prep != null && m_PrepCases.TryGetValue(prep.ToUpper(), out res))
                return new MorphCase(res.Value);
            return new MorphCase();
        }
    }
}
