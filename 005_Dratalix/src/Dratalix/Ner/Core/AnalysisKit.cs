using System;
using System.Collections.Generic;
using Dratalix.Morph;

namespace Dratalix.Ner.Core
{
    /// <summary>
    /// Аналитический контейнер: текст, цепочка токенов и данные анализаторов
    /// </summary>
    public class AnalysisKit
    {
        /// <summary>
        /// Создать контейнер и цепочку токенов текста
        /// </summary>
        public AnalysisKit(SourceOfAnalysis sofa = null, MorphLang lang = null, Processor proc = null)
        {
            this.Sofa = sofa;
            this.Processor = proc;
            this.BaseLanguage = lang;
            if (sofa == null)
                return;
            int ru = 0, ua = 0, en = 0;
            Token prev = null;
            foreach (MorphToken mt in Morphology.Process(sofa.Text, lang))
            {
                Token t = new TextToken(mt, this);
                if (mt.Term.Length > 0 && char.IsDigit(mt.Term[0]))
                    t = new NumberToken(t, t, mt.Term, NumberSpellingType.Digit, this);
                if (mt.Language.IsUa)
                    ua++;
                else if (mt.Language.IsRu)
                    ru++;
                else if (mt.Language.IsEn)
                    en++;
                if (prev == null)
                    this.FirstToken = t;
                else
                {
                    prev.Next = t;
                    t.Previous = prev;
                }
                prev = t;
            }
            if (lang == null || lang.IsUndefined)
                this.BaseLanguage = ua > ru && ua >= en ? MorphLang.UA : (en > ru ? MorphLang.EN : MorphLang.RU);
        }

        /// <summary>
        /// Анализируемый текст
        /// </summary>
        public SourceOfAnalysis Sofa { get; set; }
        /// <summary>
        /// Первый токен цепочки
        /// </summary>
        public Token FirstToken { get; set; }
        /// <summary>
        /// Процессор, который ведёт анализ
        /// </summary>
        public Processor Processor { get; private set; }
        /// <summary>
        /// Основной язык текста
        /// </summary>
        public MorphLang BaseLanguage { get; set; }
        /// <summary>
        /// Внешняя онтология
        /// </summary>
        public ExtOntology Ontology { get; set; }

        StatisticCollection m_Statistics;
        /// <summary>
        /// Статистика слов текста
        /// </summary>
        public StatisticCollection Statistics
        {
            get { return m_Statistics ?? (m_Statistics = new StatisticCollection(this.FirstToken)); }
        }

        Dictionary<string, AnalyzerData> m_Datas = new Dictionary<string, AnalyzerData>();

        /// <summary>
        /// Данные анализатора (создаются при первом обращении)
        /// </summary>
        public AnalyzerData GetAnalyzerData(Analyzer analyzer)
        {
            AnalyzerData res;
            if (!m_Datas.TryGetValue(analyzer.Name, out res))
            {
                res = analyzer.CreateAnalyzerData();
                res.Kit = this;
                m_Datas.Add(analyzer.Name, res);
            }
            return res;
        }

        /// <summary>
        /// Данные анализатора по имени (null, если их нет)
        /// </summary>
        public AnalyzerData FindAnalyzerData(string analyzerName)
        {
            AnalyzerData res;
            return m_Datas.TryGetValue(analyzerName, out res) ? res : null;
        }

        /// <summary>
        /// Встроить метатокен в цепочку вместо его диапазона
        /// </summary>
        public void EmbedToken(MetaToken mt)
        {
            if (mt == null || mt.BeginToken == null || mt.EndToken == null)
                return;
            Token prev = mt.BeginToken.Previous;
            Token next = mt.EndToken.Next;
            mt.Previous = prev;
            mt.Next = next;
            if (prev != null)
                prev.Next = mt;
            if (next != null)
                next.Previous = mt;
            if (this.FirstToken == mt.BeginToken || prev == null)
                this.FirstToken = mt;
        }

        /// <summary>
        /// Вернуть в цепочку токены метатокена; возвращает первый из них
        /// </summary>
        public Token DebedToken(Token t)
        {
            MetaToken mt = t as MetaToken;
            if (mt == null || mt.BeginToken == null || mt.EndToken == null)
                return t;
            Token b = mt.BeginToken, e = mt.EndToken;
            b.Previous = mt.Previous;
            e.Next = mt.Next;
            if (mt.Previous != null)
                mt.Previous.Next = b;
            if (mt.Next != null)
                mt.Next.Previous = e;
            if (this.FirstToken == mt)
                this.FirstToken = b;
            return b;
        }
    }

    /// <summary>
    /// Сущности, выделенные одним анализатором в одном тексте
    /// </summary>
    public class AnalyzerData
    {
        /// <summary>
        /// Аналитический контейнер
        /// </summary>
        public AnalysisKit Kit { get; set; }

        List<Referent> m_Referents = new List<Referent>();
        /// <summary>
        /// Выделенные сущности
        /// </summary>
        public List<Referent> Referents { get { return m_Referents; } }

        /// <summary>
        /// Зарегистрировать сущность: если уже есть равная ей, атрибуты переносятся в ту и возвращается она
        /// </summary>
        public virtual Referent RegisterReferent(Referent referent)
        {
            if (referent == null)
                return null;
            if (m_Referents.Contains(referent))
                return referent;
            foreach (Referent r in m_Referents)
            {
                if (r.CanBeEquals(referent, ReferentsEqualType.WithinOneText))
                {
                    r.MergeSlots(referent, true);
                    return r;
                }
            }
            m_Referents.Add(referent);
            return referent;
        }

        /// <summary>
        /// Удалить сущность
        /// </summary>
        public void RemoveReferent(Referent r)
        {
            m_Referents.Remove(r);
        }
    }

    /// <summary>
    /// Тип сравнения сущностей
    /// </summary>
    public enum ReferentsEqualType
    {
        /// <summary>
        /// Внутри одного текста
        /// </summary>
        WithinOneText,
        /// <summary>
        /// Из разных текстов
        /// </summary>
        DifferentTexts,
        /// <summary>
        /// Проверка для объединения
        /// </summary>
        ForMerging
    }

    /// <summary>
    /// Статистика слов текста
    /// </summary>
    public class StatisticCollection
    {
        /// <summary>
        /// Сведения о слове
        /// </summary>
        public class WordInfo
        {
            public string Normal;
            /// <summary>
            /// Сколько раз встречается в тексте
            /// </summary>
            public int TotalCount;
            /// <summary>
            /// Из них с маленькой буквы
            /// </summary>
            public int LowerCount;
            public int UpperCount;
            public int CapitalUpperCount;

            public override string ToString() { return string.Format("{0} ({1})", this.Normal, this.TotalCount); }
        }

        Dictionary<string, WordInfo> m_Words = new Dictionary<string, WordInfo>();

        public StatisticCollection(Token first)
        {
            for (Token t = first; t != null; t = t.Next)
            {
                TextToken tt = t as TextToken;
                if (tt == null || !tt.Chars.IsLetter)
                    continue;
                WordInfo wi;
                if (!m_Words.TryGetValue(tt.Term, out wi))
                    m_Words.Add(tt.Term, wi = new WordInfo() { Normal = tt.Term });
                wi.TotalCount++;
                if (tt.Chars.IsAllLower)
                    wi.LowerCount++;
                else if (tt.Chars.IsAllUpper)
                    wi.UpperCount++;
                else if (tt.Chars.IsCapitalUpper)
                    wi.CapitalUpperCount++;
            }
        }

        /// <summary>
        /// Сведения о слове токена (null для не-слов)
        /// </summary>
        public WordInfo GetWordInfo(Token t)
        {
            TextToken tt = t as TextToken;
            WordInfo res;
            if (tt != null && m_Words.TryGetValue(tt.Term, out res))
                return res;
            return null;
        }
    }
}
