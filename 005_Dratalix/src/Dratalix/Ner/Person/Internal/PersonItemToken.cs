// Часть заменителя анализатора персон: элемент имени - слово с большой буквы или инициал, без словаря имён.
using System;
using System.Collections.Generic;

namespace Dratalix.Ner.Person.Internal
{
    /// <summary>
    /// Элемент имени персоны: слово с большой буквы или инициал с точкой
    /// </summary>
    public class PersonItemToken : MetaToken
    {
        public PersonItemToken(Token begin, Token end) : base(begin, end)
        {
        }

        /// <summary>
        /// Атрибуты выделения
        /// </summary>
        [Flags]
        public enum ParseAttr
        {
            No = 0,
            /// <summary>
            /// Допускаются слова, написанные большими буквами
            /// </summary>
            AltVar = 1
        }

        /// <summary>
        /// Значение (верхний регистр)
        /// </summary>
        public string Value;
        /// <summary>
        /// Это инициал
        /// </summary>
        public bool IsInitial;

        /// <summary>
        /// Выделить элемент, начинающийся с t
        /// </summary>
        public static PersonItemToken TryAttach(Token t, ParseAttr attrs = ParseAttr.No)
        {
            TextToken tt = t as TextToken;
            if (tt == null || !tt.Chars.IsLetter || tt.GetMorphClassInDictionary().IsPreposition || tt.GetMorphClassInDictionary().IsConjunction)
                return null;
            if (tt.Term.Length == 1)
            {
                if (!tt.Chars.IsAllUpper || tt.Next == null || !tt.Next.IsChar('.') || tt.IsWhitespaceAfter)
                    return null;
                return new PersonItemToken(tt, tt.Next) { Value = tt.Term, IsInitial = true };
            }
            if (tt.Chars.IsCapitalUpper || (tt.Chars.IsAllUpper && (attrs & ParseAttr.AltVar) != 0))
                return new PersonItemToken(tt, tt) { Value = tt.Term };
            return null;
        }

        /// <summary>
        /// Выделить подряд идущие элементы (не больше maxCount); null, если нет ни одного
        /// </summary>
        public static List<PersonItemToken> TryAttachList(Token t, ParseAttr attrs = ParseAttr.No, int maxCount = 10)
        {
            List<PersonItemToken> res = null;
            for (Token tt = t; tt != null && (res == null || res.Count < maxCount); )
            {
                PersonItemToken pit = TryAttach(tt, attrs);
                if (pit == null)
                    break;
                (res ?? (res = new List<PersonItemToken>())).Add(pit);
                tt = pit.EndToken.Next;
                if (tt != null && tt.IsHiphen && !tt.IsWhitespaceBefore && !tt.IsWhitespaceAfter)
                    tt = tt.Next;
            }
            return res;
        }

        public override string ToString()
        {
            return this.Value + (this.IsInitial ? "." : "");
        }
    }
}
