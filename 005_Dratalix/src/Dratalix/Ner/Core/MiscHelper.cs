/*
 * Helpers that read token chains without a dictionary: sentence-start tests, normalized text taken
 * from a token range, title-casing, bracket and quote sequence detection, and Roman numeral
 * parsing. BracketHelper reduces each token to its single character and sorts it as an explicit
 * opener, an explicit closer or a symmetric quote. CanBeStartOfSequence and CanBeEndOfSequence
 * decide the symmetric cases from the surrounding whitespace, and TryParse scans forward with
 * them, counting nested openers of the same character. CanBeStartOfSentence uses IsBracket to step
 * over a quote. Text extraction reads the kit's source string between the tokens' character
 * positions rather than the tokens' own terms.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dratalix.Morph;

namespace Dratalix.Ner.Core
{
    /// <summary>
    /// Атрибуты получения текста
    /// </summary>
    [Flags]
    public enum GetTextAttr
    {
        No = 0,
        /// <summary>
        /// Сохранять регистр
        /// </summary>
        KeepRegister = 1,
        /// <summary>
        /// Первую именную группу - в именительный падеж (без словаря не действует)
        /// </summary>
        FirstNounGroupToNominative = 2,
        /// <summary>
        /// Первую именную группу - в именительный падеж единственного числа (без словаря не действует)
        /// </summary>
        FirstNounGroupToNominativeSingle = 4,
        /// <summary>
        /// Сохранять кавычки
        /// </summary>
        KeepQuotes = 8
    }

    /// <summary>
    /// Разные полезные функции для цепочек токенов
    /// </summary>
    public static class MiscHelper
    {
        /// <summary>
        /// Токен может начинать предложение
        /// </summary>
        public static bool CanBeStartOfSentence(Token t)
        {
            if (t == null)
                return false;
            // The first token of the chain or of a line always counts as a sentence start, even
            // when it is written in lower case.
            if (t.Previous == null || t.IsNewlineBefore)
                return true;
            if (t.Chars.IsAllLower)
                return false;
            // One quote in front is stepped over, so in `. «Word` the full stop still decides; a
            // quote that is itself the first token stays as p and gives false.
            Token p = t.Previous;
            if (BracketHelper.IsBracket(p, true) && p.Previous != null)
                p = p.Previous;
            // Only one of the listed ending marks before the token makes it a start, so a
            // capitalized word after a comma is not one.
            return p.IsCharOf(".!?…;");
        }

        /// <summary>
        /// Текст диапазона токенов: пробелы нормализуются, кавычки убираются (кроме KeepQuotes),
        /// регистр верхний (кроме KeepRegister)
        /// </summary>
        public static string GetTextValue(Token begin, Token end, GetTextAttr attrs = GetTextAttr.No)
        {
            if (begin == null)
                return null;
            // A missing end, or an end that lies before begin, reduces the range to the single
            // begin token.
            if (end == null || end.EndChar < begin.BeginChar)
                end = begin;
            if (begin.Kit == null || begin.Kit.Sofa == null)
                return null;
            // The raw text runs from begin's first to end's last character inclusive, so
            // whitespace and punctuation between the tokens are included.
            string src = begin.Kit.Sofa.Substring(begin.BeginChar, end.EndChar - begin.BeginChar + 1);
            StringBuilder res = new StringBuilder();
            // The space flag marks a pending separator; it is set only once something has been
            // written, so leading whitespace is dropped and a run of whitespace yields at most one
            // space.
            bool space = false;
            foreach (char ch in src)
            {
                if (char.IsWhiteSpace(ch))
                {
                    space = res.Length > 0;
                    continue;
                }
                // A removed quote does not clear the pending space, so 'a «b»' becomes 'a b', and
                // 'A B' after upper-casing.
                if ((attrs & GetTextAttr.KeepQuotes) == 0 && "«»\"“”„".IndexOf(ch) >= 0)
                    continue;
                // The pending space is written only if the next character is not closing
                // punctuation and the previous output is not an opening bracket: '( a , b )'
                // becomes '(a, b)'.
                if (space && ",.;:!?)]»".IndexOf(ch) < 0 && (res.Length == 0 || "([«".IndexOf(res[res.Length - 1]) < 0))
                    res.Append(' ');
                space = false;
                res.Append(ch);
            }
            string s = res.ToString().Trim();
            // A range that leaves nothing, for example one made only of quotes, gives null rather
            // than an empty string.
            if (s.Length == 0)
                return null;
            // Without KeepRegister the whole text is upper-cased.
            return (attrs & GetTextAttr.KeepRegister) != 0 ? s : s.ToUpper();
        }

        /// <summary>
        /// Текст метатокена
        /// </summary>
        public static string GetTextValueOfMetaToken(MetaToken mt, GetTextAttr attrs = GetTextAttr.No)
        {
            if (mt == null)
                return null;
            // The text covers exactly the span from the meta-token's first to its last token.
            return GetTextValue(mt.BeginToken, mt.EndToken, attrs);
        }

        /// <summary>
        /// Абсолютная нормальная форма слова (без словаря - само слово в верхнем регистре)
        /// </summary>
        public static string GetAbsoluteNormalValue(string word, bool getAlways = false)
        {
            if (string.IsNullOrEmpty(word))
                return null;
            // No lemma lookup is made; the word is only upper-cased.
            return word.ToUpper();
        }

        /// <summary>
        /// Каждое слово - с большой буквы, остальные буквы маленькие
        /// </summary>
        public static string ConvertFirstCharUpperAndOtherLower(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;
            // Everything is lower-cased first, then each letter that starts a run of letters is
            // upper-cased: 'NEW YORK-CITY' becomes 'New York-City', and '2ND' becomes '2Nd'
            // because the digit is not a letter.
            StringBuilder res = new StringBuilder(str.ToLower());
            for (int i = 0; i < res.Length; i++)
                if (char.IsLetter(res[i]) && (i == 0 || !char.IsLetter(res[i - 1])))
                    res[i] = char.ToUpper(res[i]);
            return res.ToString();
        }

        /// <summary>
        /// Форма слова для падежа и числа (без словаря - само слово)
        /// </summary>
        public static string GetTextMorphVarByCaseAndNumberEx(string word, MorphCase cas = null, MorphNumber num = MorphNumber.Singular, string numText = null)
        {
            // The word is returned unchanged whatever case, number or numeral text is passed.
            return word;
        }
    }

    /// <summary>
    /// Атрибуты выделения последовательности в скобках или кавычках
    /// </summary>
    [Flags]
    public enum BracketParseAttr
    {
        No = 0,
        /// <summary>
        /// До ближайшей закрывающей скобки (вложенность не учитывается)
        /// </summary>
        NearCloseBracket = 1,
        /// <summary>
        /// Может занимать несколько строк
        /// </summary>
        CanBeManyLines = 2
    }

    /// <summary>
    /// Последовательность в скобках или кавычках
    /// </summary>
    public class BracketSequenceToken : MetaToken
    {
        public BracketSequenceToken(Token begin, Token end) : base(begin, end)
        {
        }

        /// <summary>
        /// OpenChar and CloseChar take the first character of the boundary tokens' source text.
        /// </summary>
        public char OpenChar { get { return this.BeginToken.GetSourceText()[0]; } }
        public char CloseChar { get { return this.EndToken.GetSourceText()[0]; } }
        /// <summary>
        /// True when the opening token is a quote character rather than a bracket.
        /// </summary>
        public bool IsQuoteType { get { return BracketHelper.IsBracket(this.BeginToken, true); } }
    }

    /// <summary>
    /// Скобки и кавычки
    /// </summary>
    public static class BracketHelper
    {
        /// <summary>
        /// Quotes found in neither m_Openers nor m_Closers, such as the straight double quote, are
        /// symmetric: they can open or close, and whitespace decides which.
        /// </summary>
        const string m_Quotes = "«»\"'„“”‘’";
        const string m_Brackets = "()[]{}";
        const string m_Openers = "«„([{‘";
        const string m_Closers = "»)]}’";

        /// <summary>
        /// Only a TextToken of exactly one character maps to that character; anything else maps to
        /// '\0', which none of the sets contains.
        /// </summary>
        static char _char(Token t)
        {
            if (!(t is TextToken))
                return '\0';
            string s = (t as TextToken).Term;
            return s.Length == 1 ? s[0] : '\0';
        }

        /// <summary>
        /// Это скобка или кавычка (quotesOnly - только кавычка)
        /// </summary>
        public static bool IsBracket(Token t, bool quotesOnly = false)
        {
            char ch = _char(t);
            if (ch == '\0')
                return false;
            return m_Quotes.IndexOf(ch) >= 0 || (!quotesOnly && m_Brackets.IndexOf(ch) >= 0);
        }

        /// <summary>
        /// Может начинать последовательность
        /// </summary>
        public static bool CanBeStartOfSequence(Token t, bool quotesOnly = false, bool ignoreWhitespaces = false)
        {
            if (!IsBracket(t, quotesOnly))
                return false;
            char ch = _char(t);
            // Explicit closers never start a sequence and explicit openers always do; the checks
            // below apply only to symmetric quotes.
            if (m_Closers.IndexOf(ch) >= 0)
                return false;
            if (m_Openers.IndexOf(ch) >= 0)
                return true;
            // A symmetric quote opens only if a token follows, it is glued to that token, and it
            // is preceded by whitespace, starts the chain or follows another bracket;
            // ignoreWhitespaces drops the whitespace conditions.
            if (t.Next == null)
                return false;
            if (!ignoreWhitespaces && t.IsWhitespaceAfter)
                return false;
            return t.IsWhitespaceBefore || t.Previous == null || IsBracket(t.Previous, false) || ignoreWhitespaces;
        }

        /// <summary>
        /// Maps each explicit opener to its closer ('„' pairs with '“'); every other character
        /// pairs with itself.
        /// </summary>
        static char _pair(char ch)
        {
            switch (ch)
            {
                case '«': return '»';
                case '„': return '“';
                case '(': return ')';
                case '[': return ']';
                case '{': return '}';
                case '‘': return '’';
            }
            return ch;
        }

        /// <summary>
        /// Может закрывать последовательность (opening - открывающий токен, если известен)
        /// </summary>
        public static bool CanBeEndOfSequence(Token t, bool quotesOnly = false, Token opening = null, bool ignoreWhitespaces = false)
        {
            if (!IsBracket(t, quotesOnly))
                return false;
            char ch = _char(t);
            // With a known opening, any quote may close after a quote, but after a bracket only
            // its exact pair: '(' is closed by ')' and not by ']'.
            if (opening != null)
            {
                char op = _char(opening);
                bool quote = m_Quotes.IndexOf(op) >= 0;
                if (quote ? m_Quotes.IndexOf(ch) < 0 : _pair(op) != ch)
                    return false;
            }
            // Explicit openers cannot close, except '„'; explicit closers always can.
            if (m_Openers.IndexOf(ch) >= 0 && ch != '„')
                return false;
            if (m_Closers.IndexOf(ch) >= 0)
                return true;
            // A symmetric quote closes only if it is glued to the preceding token and is followed
            // by whitespace, the chain end or a non-letter token.
            if (!ignoreWhitespaces && t.IsWhitespaceBefore)
                return false;
            return t.IsWhitespaceAfter || t.Next == null || !t.Next.Chars.IsLetter || ignoreWhitespaces;
        }

        /// <summary>
        /// Выделить последовательность, начинающуюся со скобки или кавычки t
        /// </summary>
        public static BracketSequenceToken TryParse(Token t, BracketParseAttr attrs = BracketParseAttr.No, int maxTokens = 100)
        {
            // The opening is tested without quotesOnly, so brackets as well as quotes can start a
            // sequence.
            if (!CanBeStartOfSequence(t, false, false))
                return null;
            char op = _char(t);
            int lev = 0;
            int cou = 0;
            // At most maxTokens tokens after t are inspected, and if no close is found among them
            // the result is null.
            for (Token tt = t.Next; tt != null && cou < maxTokens; tt = tt.Next, cou++)
            {
                // Unless CanBeManyLines is set, a line break inside the sequence aborts the
                // search.
                if (tt.IsNewlineBefore && (attrs & BracketParseAttr.CanBeManyLines) == 0)
                    return null;
                // Closing candidates are tested before nested openers, so a second symmetric quote
                // always closes rather than nests.
                if (CanBeEndOfSequence(tt, false, t, false))
                {
                    // For '(a (b) c)' the inner '(' raises lev to 1, the first ')' lowers it to 0,
                    // and the second ')' ends the sequence; with NearCloseBracket the first ')'
                    // ends it, giving '(a (b)'.
                    if (lev == 0 || (attrs & BracketParseAttr.NearCloseBracket) != 0)
                        return new BracketSequenceToken(t, tt);
                    lev--;
                }
                else if (_char(tt) == op && CanBeStartOfSequence(tt, false, false) && m_Openers.IndexOf(op) >= 0)
                    lev++;
            }
            return null;
        }
    }

    /// <summary>
    /// Числа
    /// </summary>
    public static class NumberHelper
    {
        /// <summary>
        /// Римское число (латиница или похожая кириллица)
        /// </summary>
        public static NumberToken TryParseRoman(Token t)
        {
            TextToken tt = t as TextToken;
            // Only an all-upper-case text token of at most 10 characters is tried.
            if (tt == null || !tt.Chars.IsAllUpper || tt.Term.Length > 10)
                return null;
            int res = 0, prev = 0;
            // Digits are read right to left; a digit smaller than the largest seen so far is
            // subtracted, otherwise added: XIV gives 5, then 5-1=4, then 4+10=14.
            for (int i = tt.Term.Length - 1; i >= 0; i--)
            {
                int v = _romanDigit(tt.Term[i]);
                // Any character that is not a Roman digit rejects the whole token.
                if (v == 0)
                    return null;
                if (v < prev)
                    res -= v;
                else
                {
                    res += v;
                    prev = v;
                }
            }
            if (res <= 0)
                return null;
            // The value is stored as its decimal string, here "14" for XIV.
            return new NumberToken(t, t, res.ToString(), NumberSpellingType.Roman);
        }

        static int _romanDigit(char ch)
        {
            switch (ch)
            {
                // Cyrillic letters that look like I, X, C and M count as those digits; V, L and D
                // are accepted only in Latin form.
                case 'I': case 'І': return 1;
                case 'V': return 5;
                case 'X': case 'Х': return 10;
                case 'L': return 50;
                case 'C': case 'С': return 100;
                case 'D': return 500;
                case 'M': case 'М': return 1000;
            }
            return 0;
        }
    }
}
