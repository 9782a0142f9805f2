/*
 * Runs a list of analyzers over one text and gathers the entities they produce into an
 * AnalysisResult, reporting weighted progress through the Progress event. Process builds an
 * AnalysisKit, sums the weights of the analyzers that are not ignored, then calls each analyzer in
 * list order. Analyzers report back through OnAnalyzerProgress and OnMessage, which read per-run
 * fields that Process sets: the current analyzer, the weight already done and the log list. After
 * the loop, the data each analyzer left in the kit fills Entities. Separately, DeserializeReferent
 * rebuilds entities from XML and remembers them until ManageReferentLinks shares equal slot values
 * among them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Dratalix.Morph;
using Dratalix.Ner.Core;

namespace Dratalix.Ner
{
    /// <summary>
    /// Лингвистический процессор: запускает свои анализаторы по порядку
    /// </summary>
    public class Processor : IDisposable
    {
        /// <summary>
        /// Internal, so code outside the assembly gets a processor from the ProcessorService
        /// factories, which create it and fill it with cloned analyzers.
        /// </summary>
        internal Processor()
        {
        }

        /// <summary>
        /// List order is run order. AddAnalyzer keeps names unique, ignoring case.
        /// </summary>
        List<Analyzer> m_Analyzers = new List<Analyzer>();
        /// <summary>
        /// Анализаторы в порядке запуска
        /// </summary>
        public IEnumerable<Analyzer> Analyzers { get { return m_Analyzers; } }

        /// <summary>
        /// Добавить анализатор (в конец)
        /// </summary>
        public void AddAnalyzer(Analyzer a)
        {
            // A null analyzer is ignored, and so is one whose name is already present in any case,
            // so the first one added wins. For example, adding "Org" after "ORG" changes nothing.
            if (a == null || this.FindAnalyzer(a.Name) != null)
                return;
            m_Analyzers.Add(a);
        }

        /// <summary>
        /// Найти анализатор по имени
        /// </summary>
        public Analyzer FindAnalyzer(string name)
        {
            // Returns the first analyzer whose name matches ignoring case, or null.
            return m_Analyzers.Find(a => string.Compare(a.Name, name, true) == 0);
        }

        /// <summary>
        /// Прогресс: ProgressPercentage &lt; 0 - только сообщение (UserState)
        /// </summary>
        public event ProgressChangedEventHandler Progress;

        /// <summary>
        /// Volatile, so a BreakProcess call from another thread during Process is seen by the loop
        /// and by OnAnalyzerProgress.
        /// </summary>
        volatile bool m_Breaked;
        /// <summary>
        /// Points at the current result's Log only while Process runs. Outside a run it is null, so
        /// messages are only raised as events.
        /// </summary>
        List<object> m_Log;
        Analyzer m_CurAnalyzer;
        /// <summary>
        /// Sum of the weights of the analyzers already finished in this run.
        /// </summary>
        int m_WeightBefore;
        /// <summary>
        /// Sum of the weights of all analyzers that are not ignored. A weight below 1 counts as 1.
        /// </summary>
        int m_WeightTotal;
        /// <summary>
        /// Last percent sent. Process resets it to -1 per analyzer, so the first value for that
        /// analyzer is always reported.
        /// </summary>
        int m_LastPercent;

        /// <summary>
        /// Прервать обработку (анализатор остановится при ближайшем сообщении о прогрессе)
        /// </summary>
        public void BreakProcess()
        {
            // Only sets the flag. It takes effect at the next OnAnalyzerProgress call, or before
            // the next analyzer starts in Process.
            m_Breaked = true;
        }

        void _progress(int percent, string message)
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // cause a call on null.
            ProgressChangedEventHandler ev = this.Progress;
            if (ev != null)
                ev(this, new ProgressChangedEventArgs(percent, message));
        }

        internal void OnMessage(string message)
        {
            if (m_Log != null)
                m_Log.Add(message);
            // A percent of -1 marks a message-only notification.
            this._progress(-1, message);
        }

        /// <summary>
        /// Returns false once a break was requested, so the calling analyzer can stop. When max is
        /// 0 or less, nothing is reported.
        /// </summary>
        internal bool OnAnalyzerProgress(Analyzer a, int pos, int max)
        {
            if (m_Breaked)
                return false;
            if (max > 0 && m_WeightTotal > 0)
            {
                if (pos > max)
                    pos = max;
                // Only the current analyzer adds its own share. A call from any other analyzer
                // contributes 0, so the percent stays at the finished weight.
                int w = a == m_CurAnalyzer ? Math.Max(a.ProgressWeight, 1) : 0;
                // Example: weights 2, 3 and 5 give a total of 10. The second analyzer at pos 50 of
                // max 100 gives 2 + 3*50/100 = 3, and 3*100/10 = 30%. The long cast keeps w*pos
                // from overflowing.
                int perc = (int)((m_WeightBefore + (long)w * pos / max) * 100 / m_WeightTotal);
                // сообщается только изменение процента: обработчик (GUI) не вызывается на каждый токен
                if (perc != m_LastPercent)
                    this._progress(m_LastPercent = perc, a.Caption);
            }
            // Reads the flag again, because a Progress handler may have called BreakProcess during
            // the event.
            return !m_Breaked;
        }

        /// <summary>
        /// Обработать текст
        /// </summary>
        /// <param name="text">текст</param>
        /// <param name="extOntology">внешняя онтология (может быть null)</param>
        /// <param name="lang">язык (null - определяется по тексту)</param>
        public AnalysisResult Process(SourceOfAnalysis text, ExtOntology extOntology = null, MorphLang lang = null)
        {
            // Clears a break left over from an earlier run.
            m_Breaked = false;
            AnalysisResult res = new AnalysisResult() { Sofa = text };
            // Binds the log to this result, so OnMessage entries and referents end up in res.Log.
            m_Log = res.Log;
            this.OnMessage("Морфологический анализ");
            AnalysisKit kit = new AnalysisKit(text, lang, this) { Ontology = extOntology };
            res.BaseLanguage = kit.BaseLanguage;
            m_WeightTotal = 0;
            // The same max(weight, 1) rule is used when adding to m_WeightBefore, so after the
            // last analyzer the percent reaches exactly 100.
            foreach (Analyzer a in m_Analyzers)
                if (!a.IgnoreThisAnalyzer)
                    m_WeightTotal += Math.Max(a.ProgressWeight, 1);
            m_WeightBefore = 0;
            foreach (Analyzer a in m_Analyzers)
            {
                if (a.IgnoreThisAnalyzer)
                    continue;
                // Checked between analyzers, so a break set during one analyzer skips all the
                // later ones.
                if (m_Breaked)
                    break;
                m_CurAnalyzer = a;
                m_LastPercent = -1;
                this.OnMessage(a.Caption);
                a.Process(kit);
                // в протокол попадают выделенные анализатором сущности (по ним подсвечивается текст)
                AnalyzerData data = kit.FindAnalyzerData(a.Name);
                // The analyzer's referents follow its caption message in the log.
                if (data != null)
                    m_Log.AddRange(data.Referents);
                // Once this analyzer is counted as done, reporting pos 0 of 1 while it is still
                // current gives the boundary value. In the example above, after the second
                // analyzer this is 5*100/10 = 50%.
                m_WeightBefore += Math.Max(a.ProgressWeight, 1);
                this.OnAnalyzerProgress(a, 0, 1);
            }
            // Cleared so that later progress calls add no analyzer share.
            m_CurAnalyzer = null;
            if (m_Breaked)
            {
                res.IsBreaked = true;
                this.OnMessage("Обработка прервана");
            }
            // Walks every analyzer, ignored ones included, and also after a break, so entities
            // found before the break are still returned.
            foreach (Analyzer a in m_Analyzers)
            {
                AnalyzerData ad = kit.FindAnalyzerData(a.Name);
                if (ad == null)
                    continue;
                foreach (Referent r in ad.Referents)
                {
                    // Replaces any earlier OntologyItems with the items found for this entity.
                    if (extOntology != null)
                        r.OntologyItems = extOntology.AttachReferent(r);
                    res.Entities.Add(r);
                }
            }
            res.FirstToken = kit.FirstToken;
            // Detached so later messages do not write into a result that was already returned.
            m_Log = null;
            return res;
        }

        /// <summary>
        /// Holds referents rebuilt by DeserializeReferent until ManageReferentLinks or Dispose
        /// clears them.
        /// </summary>
        List<Referent> m_Deserialized = new List<Referent>();

        /// <summary>
        /// Восстановить сущность из XML (Referent.Serialize)
        /// </summary>
        public Referent DeserializeReferent(string xml, ExtOntology extOntology = null, bool createLinks = true)
        {
            // Empty input and malformed XML both give null instead of an exception.
            if (string.IsNullOrEmpty(xml))
                return null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                return null;
            }
            // _createReferent chooses the concrete class from the type name. Referent.Deserialize
            // falls back to a plain Referent when none is found.
            Referent res = Referent.Deserialize(doc.DocumentElement, this._createReferent);
            if (res != null && extOntology != null && createLinks)
                res.OntologyItems = extOntology.AttachReferent(res);
            // Only non-null results are remembered for ManageReferentLinks.
            if (res != null)
                m_Deserialized.Add(res);
            return res;
        }

        /// <summary>
        /// Asks this processor's analyzers first, then the globally registered ones, so a type
        /// whose analyzer is not in this processor can still get its own class. Returns null when
        /// no analyzer creates the type.
        /// </summary>
        internal Referent _createReferent(string typ)
        {
            foreach (Analyzer a in m_Analyzers)
            {
                Referent r = a.CreateReferent(typ);
                if (r != null)
                    return r;
            }
            foreach (Analyzer a in ProcessorService.Analyzers)
            {
                Referent r = a.CreateReferent(typ);
                if (r != null)
                    return r;
            }
            return null;
        }

        /// <summary>
        /// Объединить одинаковые сущности-значения атрибутов у восстановленных сущностей и забыть их
        /// </summary>
        public void ManageReferentLinks()
        {
            // Holds the distinct referent slot values seen so far across all remembered referents.
            // A value that CanBeEquals an earlier one is replaced by that earlier instance. For
            // example, two people whose ORG slots are equal end up sharing one ORG object. Only
            // direct slot values are compared, not deeper levels.
            List<Referent> all = new List<Referent>();
            foreach (Referent r in m_Deserialized)
            {
                foreach (Slot s in r.Slots)
                {
                    Referent v = s.Value as Referent;
                    if (v == null)
                        continue;
                    Referent eq = all.Find(x => x.CanBeEquals(v, ReferentsEqualType.WithinOneText));
                    if (eq != null)
                        s.Value = eq;
                    else
                        all.Add(v);
                }
            }
            // Forgotten afterwards, so the next call links only referents deserialized after this
            // one.
            m_Deserialized.Clear();
        }

        /// <summary>
        /// Only empties the two lists. The analyzers are not disposed.
        /// </summary>
        public void Dispose()
        {
            m_Analyzers.Clear();
            m_Deserialized.Clear();
        }
    }

    /// <summary>
    /// Результат анализа
    /// </summary>
    public class AnalysisResult
    {
        /// <summary>
        /// Анализируемый текст
        /// </summary>
        public SourceOfAnalysis Sofa { get; set; }
        /// <summary>
        /// Выделенные сущности
        /// </summary>
        public List<Referent> Entities = new List<Referent>();
        /// <summary>
        /// Первый токен цепочки
        /// </summary>
        public Token FirstToken { get; set; }
        /// <summary>
        /// Основной язык текста
        /// </summary>
        public MorphLang BaseLanguage { get; set; }
        /// <summary>
        /// Протокол обработки: сообщения и выделенные сущности
        /// </summary>
        public List<object> Log = new List<object>();
        /// <summary>
        /// Обработка была прервана
        /// </summary>
        public bool IsBreaked { get; set; }

        /// <summary>
        /// Gives only the entity count, for example "Entities: 3".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Entities: {0}", this.Entities.Count);
        }
    }
}
