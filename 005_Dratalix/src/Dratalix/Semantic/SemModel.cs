using System;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner;

namespace Dratalix.Semantic
{
    /// <summary>
    /// Фрагмент текста с позициями
    /// </summary>
    public interface ISemContainer
    {
        int BeginChar { get; }
        int EndChar { get; }
    }

    public enum SemObjectType
    {
        Undefined,
        Noun,
        Adjective,
        Adverb,
        Verb,
        Participle,
        Pronoun,
        PersonalPronoun,
        Question,
    }

    public enum SemLinkType
    {
        Undefined,
        Agent,
        Pacient,
        Anafor,
        Naming,
        Participle,
    }

    public enum SemFraglinkType
    {
        Undefined,
        Because,
        But,
        What,
        For,
        IfThen,
        IfElse,
    }

    /// <summary>
    /// Семантический объект (слово или сущность)
    /// </summary>
    public class SemObject
    {
        public SemObjectType Typ;
        /// <summary>
        /// Морфологическая форма (нормальные формы)
        /// </summary>
        public MorphWordForm Morph = new MorphWordForm();
        /// <summary>
        /// Токены, из которых объект получен
        /// </summary>
        public List<Token> Tokens = new List<Token>();
        public List<SemLink> LinksFrom = new List<SemLink>();
        public List<SemLink> LinksTo = new List<SemLink>();
        public object Tag;

        public int BeginChar { get { return this.Tokens.Count > 0 ? this.Tokens[0].BeginChar : 0; } }
        public int EndChar { get { return this.Tokens.Count > 0 ? this.Tokens[this.Tokens.Count - 1].EndChar : 0; } }

        public override string ToString()
        {
            return this.Morph.NormalCase ?? "?";
        }
    }

    /// <summary>
    /// Связь между объектами
    /// </summary>
    public class SemLink
    {
        public SemObject Source;
        public SemObject Target;
        public SemLinkType Typ;
        /// <summary>
        /// Вопрос (предлог), по которому зависит Target
        /// </summary>
        public string Question;
        public bool IsOr;
        /// <summary>
        /// Альтернативная связь
        /// </summary>
        public SemLink AltLink;

        public override string ToString()
        {
            return string.Format("{0} -{1}-> {2}", this.Source, this.Question ?? this.Typ.ToString(), this.Target);
        }
    }

    /// <summary>
    /// Граф объектов и связей
    /// </summary>
    public class SemGraph
    {
        public List<SemObject> Objects = new List<SemObject>();
        public List<SemLink> Links = new List<SemLink>();

        /// <summary>
        /// Добавить связь (и в списки её концов)
        /// </summary>
        public SemLink AddLink(SemObject src, SemObject tgt, SemLinkType typ, string question, bool isOr)
        {
            SemLink li = new SemLink() { Source = src, Target = tgt, Typ = typ, Question = question, IsOr = isOr };
            this.Links.Add(li);
            src.LinksFrom.Add(li);
            tgt.LinksTo.Add(li);
            return li;
        }
    }

    /// <summary>
    /// Фрагмент (простое предложение)
    /// </summary>
    public class SemFragment : ISemContainer
    {
        public SemGraph Graph = new SemGraph();
        public List<SemFragment> AltFragments = new List<SemFragment>();
        public bool CanBeErrorStructure;
        public bool IsOr;
        public object Tag;
        public int BeginChar { get; set; }
        public int EndChar { get; set; }

        /// <summary>
        /// Объекты, ни от кого не зависящие
        /// </summary>
        public List<SemObject> RootObjects
        {
            get { return this.Graph.Objects.FindAll(o => o.LinksTo.Count == 0); }
        }

        public override string ToString()
        {
            return string.Join(" ", this.Graph.Objects.ConvertAll(o => o.ToString()));
        }
    }

    /// <summary>
    /// Связь между фрагментами
    /// </summary>
    public class SemFraglink
    {
        public SemFragment Source;
        public SemFragment Target;
        public SemFraglinkType Typ;
    }

    /// <summary>
    /// Блок (предложение) из фрагментов
    /// </summary>
    public class SemBlock : ISemContainer
    {
        public List<SemFragment> Fragments = new List<SemFragment>();
        public List<SemFraglink> Links = new List<SemFraglink>();
        public int BeginChar { get; set; }
        public int EndChar { get; set; }
        /// <summary>
        /// Исходный текст блока
        /// </summary>
        public string Text;

        public override string ToString()
        {
            return this.Text;
        }
    }
}
