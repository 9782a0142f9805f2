using System;
using System.Collections.Generic;

namespace ITS.Internal
{
    /// <summary>
    /// Переписка с дополнительной информацией
    /// </summary>
    public class CommunicationLoadEx : IDisposable
    {
        /// <summary>
        /// Загруженное сообщение
        /// </summary>
        public ITS.Load.CommunicationLoad Communication;

        /// <summary>
        /// Выделенные в сообщении термины
        /// </summary>
        public List<TermEntry> TermEntries = new List<TermEntry>();

        /// <summary>
        /// Выделенные в сообщении биграммы
        /// </summary>
        public List<BigramEntry> BigramEntries = new List<BigramEntry>();

        /// <summary>
        /// Все выделенные идентификации
        /// </summary>
        public List<EntityEx> Entities = new List<EntityEx>();

        /// <summary>
        /// Все выделенные идентификации
        /// </summary>
        public List<EntityEntry> EntityEntries = new List<EntityEntry>();

        public CommunicationLoadEx(ITS.Load.CommunicationLoad comm)
        {
            Communication = comm;
        }

        public override string ToString()
        {
            return string.Format("{0}, Terms={1}", Communication == null ? "?" : Communication.ToString(), Terms == null ? 0 : Terms.Count);
        }

        /// <summary>
        /// Releasing the lists makes the object unusable; Terms then returns null.
        /// </summary>
        public void Dispose()
        {
            m_Terms = null;
            TermEntries = null;
            Entities = null;
            EntityEntries = null;
        }

        /// <summary>
        /// Keyed by spelling, so each distinct word yields one shared Term object.
        /// </summary>
        Dictionary<string, Term> m_Terms; // специально отдельный список для уникализации

        /// <summary>
        /// Все выделенные в сообщении термины
        /// </summary>
        public ICollection<Term> Terms
        {
            // Returns null until the first AddTerm call; callers must check for null.
            get { return m_Terms == null ? null : m_Terms.Values; }
        }

        /// <summary>
        /// Добавить термин в коллекцию
        /// </summary>
        /// <param name="spelling">слово</param>
        /// <returns>если слово уже было добавлено раньше, то то, которое существует</returns>
        public Term AddTerm(string spelling)
        {
            // Lookup is case-sensitive: spellings that differ only in case become separate terms.
            if (m_Terms == null)
                m_Terms = new Dictionary<string, Term>();
            Term te;
            if (m_Terms.TryGetValue(spelling, out te))
                return te;
            te = new Term() { Spelling = spelling };
            m_Terms.Add(te.Spelling, te);
            return te;
        }
    }

    /// <summary>
    /// Термин в переписке
    /// </summary>
    public struct TermEntry
    {
        /// <summary>
        /// Термин
        /// </summary>
        public Term Term;

        /// <summary>
        /// Индекс в переписке
        /// </summary>
        public int Index;

        public override string ToString()
        {
            return string.Format("{0} ({1})", Term, Index);
        }
    }

    /// <summary>
    /// Биграммы в переписке
    /// </summary>
    public struct BigramEntry
    {
        /// <summary>
        /// Термин 1
        /// </summary>
        public Term Term1;

        /// <summary>
        /// Термин2
        /// </summary>
        public Term Term2;

        /// <summary>
        /// Индекс в переписке
        /// </summary>
        public int Index;

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", Term1, Term2, Index);
        }
    }

    /// <summary>
    /// Запись о сущности в письме
    /// </summary>
    public struct EntityEntry
    {
        /// <summary>
        /// Сущность
        /// </summary>
        public EntityEx Entity;

        /// <summary>
        /// Первый индекс в переписке
        /// </summary>
        public int FirstIndex;

        /// <summary>
        /// Последний индекс в переписке
        /// </summary>
        public int LastIndex;

        public override string ToString()
        {
            if (FirstIndex == LastIndex)
                return string.Format("{0} ({1})", Entity, FirstIndex);
            return string.Format("{0} ({1}-{2})", Entity, FirstIndex, LastIndex);
        }
    }
}
