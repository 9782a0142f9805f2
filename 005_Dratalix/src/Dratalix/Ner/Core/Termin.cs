using System;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner.Core.Internal;

namespace Dratalix.Ner.Core
{
    /// <summary>
    /// Термин: одна или несколько последовательностей слов (варианты), которые ищутся в цепочке токенов
    /// </summary>
    public class Termin
    {
        /// <summary>
        /// Создать термин по тексту (слова приводятся к верхнему регистру)
        /// </summary>
        public Termin(string source = null, MorphLang lang = null, bool sourceIsNormal = false)
        {
            this.Lang = lang ?? new MorphLang();
            this.AddVariant(source, false);
        }

        List<TerminVariant> m_Variants = new List<TerminVariant>();
        internal List<TerminVariant> Variants { get { return m_Variants; } }

        /// <summary>
        /// Каноническое написание
        /// </summary>
        public string CanonicText { get; set; }
        /// <summary>
        /// Язык
        /// </summary>
        public MorphLang Lang { get; set; }
        /// <summary>
        /// Для внутреннего использования
        /// </summary>
        public object Tag { get; set; }
        public object Tag2 { get; set; }
        /// <summary>
        /// Акроним
        /// </summary>
        public string Acronym { get; set; }

        /// <summary>
        /// Добавить вариант написания; у сокращения точки необязательны
        /// </summary>
        public void AddVariant(string text, bool isAbridge = false)
        {
            if (string.IsNullOrEmpty(text))
                return;
            TerminVariant v = new TerminVariant() { IsAbridge = isAbridge };
            foreach (MorphToken mt in Morphology.Process(text.ToUpper()))
                v.Words.Add(mt.Term);
            if (v.Words.Count == 0)
                return;
            m_Variants.Add(v);
            if (this.CanonicText == null)
                this.CanonicText = string.Join(" ", v.Words);
        }

        /// <summary>
        /// Добавить сокращение (например, "Т.Е.")
        /// </summary>
        public void AddAbridge(string abridge)
        {
            this.AddVariant(abridge, true);
        }

        static bool _isWord(Token t, string w)
        {
            if (t is NumberToken)
                return (t as NumberToken).Value == w;
            return (t is TextToken) && t.IsValue(w);
        }

        /// <summary>
        /// Сопоставить вариант с цепочкой от t; вернуть последний токен или null
        /// </summary>
        internal Token TryMatch(TerminVariant v, Token t)
        {
            Token last = null;
            Token cur = t;
            for (int i = 0; i < v.Words.Count; i++)
            {
                string w = v.Words[i];
                if (cur != null && _isWord(cur, w))
                {
                    last = cur;
                    cur = cur.Next;
                    continue;
                }
                if (v.IsAbridge && w == "." && last != null)
                    continue;
                return null;
            }
            return last;
        }

        public override string ToString()
        {
            return this.CanonicText ?? "";
        }
    }

    /// <summary>
    /// Атрибуты поиска терминов
    /// </summary>
    [Flags]
    public enum TerminParseAttr
    {
        No = 0,
        /// <summary>
        /// Только полные слова (не используется: всегда так)
        /// </summary>
        FullwordsOnly = 1,
        /// <summary>
        /// Только по словарным формам
        /// </summary>
        InDictionaryOnly = 2,
        /// <summary>
        /// Только сам термин (без падежных вариантов)
        /// </summary>
        TermOnly = 4
    }

    /// <summary>
    /// Токен - найденный термин
    /// </summary>
    public class TerminToken : MetaToken
    {
        public TerminToken(Token begin, Token end, AnalysisKit kit = null) : base(begin, end, kit)
        {
        }

        /// <summary>
        /// Найденный термин
        /// </summary>
        public Termin Termin { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.Termin, base.ToString());
        }
    }

    /// <summary>
    /// Коллекция терминов с поиском в цепочке токенов
    /// </summary>
    public class TerminCollection
    {
        List<Termin> m_Termins = new List<Termin>();
        Dictionary<string, List<Termin>> m_Index = new Dictionary<string, List<Termin>>();

        /// <summary>
        /// Все термины
        /// </summary>
        public List<Termin> Termins { get { return m_Termins; } }

        /// <summary>
        /// Добавить термин
        /// </summary>
        public void Add(Termin t)
        {
            if (t == null)
                return;
            m_Termins.Add(t);
            this.Reindex(t);
        }

        /// <summary>
        /// Добавить термин по строке
        /// </summary>
        public Termin AddString(string text, object tag = null, MorphLang lang = null)
        {
            Termin t = new Termin(text, lang) { Tag = tag };
            this.Add(t);
            return t;
        }

        /// <summary>
        /// Обновить индекс после добавления вариантов в уже добавленный термин
        /// </summary>
        public void Reindex(Termin t)
        {
            foreach (TerminVariant v in t.Variants)
            {
                List<Termin> li;
                if (!m_Index.TryGetValue(v.Words[0], out li))
                    m_Index.Add(v.Words[0], li = new List<Termin>());
                if (!li.Contains(t))
                    li.Add(t);
            }
        }

        /// <summary>
        /// Найти термин по каноническому тексту
        /// </summary>
        public Termin FindTerminByCanonicText(string text)
        {
            return m_Termins.Find(t => t.CanonicText == text);
        }

        IEnumerable<Termin> _candidates(Token t)
        {
            List<Termin> res = new List<Termin>();
            List<Termin> li;
            if (t is NumberToken)
            {
                if (m_Index.TryGetValue((t as NumberToken).Value, out li))
                    res.AddRange(li);
                return res;
            }
            TextToken tt = t as TextToken;
            if (tt == null)
                return res;
            List<string> keys = new List<string>() { tt.Term };
            if (tt.Lemma != null && tt.Lemma != tt.Term)
                keys.Add(tt.Lemma);
            foreach (MorphBaseInfo it in tt.Morph.Items)
                if ((it is MorphWordForm) && (it as MorphWordForm).NormalCase != null && !keys.Contains((it as MorphWordForm).NormalCase))
                    keys.Add((it as MorphWordForm).NormalCase);
            foreach (string k in keys)
                if (m_Index.TryGetValue(k, out li))
                    foreach (Termin x in li)
                        if (!res.Contains(x))
                            res.Add(x);
            return res;
        }

        /// <summary>
        /// Все термины, начинающиеся с токена t (null, если таких нет)
        /// </summary>
        public List<TerminToken> TryParseAll(Token t, TerminParseAttr attrs = TerminParseAttr.No)
        {
            if (t == null)
                return null;
            List<TerminToken> res = null;
            foreach (Termin term in this._candidates(t))
            {
                Token best = null;
                foreach (TerminVariant v in term.Variants)
                {
                    Token e = term.TryMatch(v, t);
                    if (e != null && (best == null || e.EndChar > best.EndChar))
                        best = e;
                }
                if (best != null)
                    (res ?? (res = new List<TerminToken>())).Add(new TerminToken(t, best) { Termin = term });
            }
            if (res != null)
                res.Sort((a, b) => b.EndChar.CompareTo(a.EndChar));
            return res;
        }

        /// <summary>
        /// Самый длинный термин, начинающийся с токена t (null, если нет)
        /// </summary>
        public TerminToken TryParse(Token t, TerminParseAttr attrs = TerminParseAttr.No)
        {
            List<TerminToken> li = this.TryParseAll(t, attrs);
            return li == null ? null : li[0];
        }
    }
}
