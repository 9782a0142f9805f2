using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dratalix.Ner.Core;
using Dratalix.Ner.Metadata;

namespace Dratalix.Ner
{
    /// <summary>
    /// Базовый класс анализаторов
    /// </summary>
    public abstract class Analyzer
    {
        /// <summary>
        /// Уникальное имя анализатора
        /// </summary>
        public abstract string Name { get; }
        /// <summary>
        /// Название
        /// </summary>
        public virtual string Caption { get { return this.Name; } }
        /// <summary>
        /// Описание
        /// </summary>
        public virtual string Description { get { return null; } }
        /// <summary>
        /// Специфический анализатор (включается в процессор только по имени)
        /// </summary>
        public virtual bool IsSpecific { get { return false; } }
        /// <summary>
        /// Относительная длительность работы (для индикатора прогресса)
        /// </summary>
        public virtual int ProgressWeight { get { return 1; } }
        /// <summary>
        /// Описания типов сущностей, которые выделяет анализатор
        /// </summary>
        public virtual ICollection<ReferentClass> TypeSystem { get { return new ReferentClass[0]; } }
        /// <summary>
        /// Картинки для типов сущностей (идентификатор - PNG)
        /// </summary>
        public virtual Dictionary<string, byte[]> Images { get { return null; } }
        /// <summary>
        /// Не запускать этот анализатор
        /// </summary>
        public bool IgnoreThisAnalyzer { get; set; }

        /// <summary>
        /// Создать сущность своего типа
        /// </summary>
        public virtual Referent CreateReferent(string type)
        {
            return null;
        }

        /// <summary>
        /// Копия анализатора для нового процессора
        /// </summary>
        public virtual Analyzer Clone()
        {
            return this.MemberwiseClone() as Analyzer;
        }

        /// <summary>
        /// Создать контейнер для сущностей этого анализатора
        /// </summary>
        public virtual AnalyzerData CreateAnalyzerData()
        {
            return new AnalyzerData();
        }

        /// <summary>
        /// Основная функция анализа
        /// </summary>
        public virtual void Process(AnalysisKit kit)
        {
        }

        /// <summary>
        /// Сообщить о прогрессе: вернёт false, если процесс прерван
        /// </summary>
        protected bool OnProgress(int pos, int max, AnalysisKit kit)
        {
            if (kit == null || kit.Processor == null)
                return true;
            return kit.Processor.OnAnalyzerProgress(this, pos, max);
        }

        /// <summary>
        /// Записать сообщение в протокол
        /// </summary>
        protected void OnMessage(object message, AnalysisKit kit)
        {
            if (kit != null && kit.Processor != null)
                kit.Processor.OnMessage(this.Name + ": " + message);
        }

        /// <summary>
        /// Для каждого совпадения, начинающегося и кончающегося на границах токенов, создать сущность и
        /// встроить в цепочку её метатокен
        /// </summary>
        internal void EmbedMatches(AnalysisKit kit, Regex regex, Func<Match, Referent> create)
        {
            AnalyzerData ad = kit.GetAnalyzerData(this);
            // совпадения идут по возрастанию позиций: поиск токенов продолжается с места, где остановился
            Token t = kit.FirstToken;
            foreach (Match m in regex.Matches(kit.Sofa.Text))
            {
                int end = m.Index + m.Length - 1;
                Token b = null, e = null;
                for (; t != null && t.BeginChar <= end; t = t.Next)
                {
                    if (t.EndChar < m.Index)
                        continue;
                    if (b == null)
                        b = t;
                    e = t;
                }
                if (b == null || b.BeginChar != m.Index || e.EndChar != end)
                    continue;
                Referent r = create(m);
                if (r == null)
                    continue;
                r = ad.RegisterReferent(r);
                ReferentToken rt = new ReferentToken(r, b, e, kit);
                r.AddOccurenceOfRefTok(rt);
                kit.EmbedToken(rt);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Name, this.Caption);
        }
    }
}
