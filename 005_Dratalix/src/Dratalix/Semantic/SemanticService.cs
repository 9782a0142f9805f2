// Plain stand-in of the semantic analysis (the real one needs the full morphology and syntax, which
// the SDK does not have): a sentence is a block, a clause between commas is a fragment, each word or
// entity is an object linked to the one before it; a preposition becomes the link's question, and a
// clause-opening conjunction links the fragment to the one before.
using System;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner;

namespace Dratalix.Semantic
{
    /// <summary>
    /// Семантический анализ результата обработки
    /// </summary>
    public static class SemanticService
    {
        /// <summary>
        /// Maps an upper-case term to the type of link between the fragment it opens and the
        /// fragment before it. It is consulted only while no fragment is open, so the same word
        /// inside a clause is handled as an ordinary word.
        /// </summary>
        static readonly Dictionary<string, SemFraglinkType> m_FragWords = new Dictionary<string, SemFraglinkType>()
        {
            { "ПОТОМУ", SemFraglinkType.Because }, { "ПОСКОЛЬКУ", SemFraglinkType.Because }, { "ТАК", SemFraglinkType.Because },
            { "НО", SemFraglinkType.But }, { "ОДНАКО", SemFraglinkType.But }, { "ЗАТО", SemFraglinkType.But },
            { "ЧТО", SemFraglinkType.What }, { "ЧТОБЫ", SemFraglinkType.For },
            { "ЕСЛИ", SemFraglinkType.IfThen }, { "ИНАЧЕ", SemFraglinkType.IfElse },
        };

        /// <summary>
        /// Построить семантические блоки (по предложениям)
        /// </summary>
        public static List<SemBlock> Process(AnalysisResult ar)
        {
            List<SemBlock> res = new List<SemBlock>();
            if (ar == null)
                return res;
            // State carried from token to token: the open block and fragment, a preposition
            // waiting for the next object, an "or" flag for the next link, and the link type for
            // the next fragment.
            SemBlock blk = null;
            SemFragment frag = null;
            string question = null;
            bool isOr = false;
            SemFraglinkType fragTyp = SemFraglinkType.Undefined;
            for (Token t = ar.FirstToken; t != null; t = t.Next)
            {
                if (blk == null)
                {
                    blk = new SemBlock() { BeginChar = t.BeginChar };
                    res.Add(blk);
                }
                blk.EndChar = t.EndChar;
                // A sentence ends at a '.', '!' or '?' token, or at a line break followed by a
                // token with more than one newline before it, i.e. a blank line.
                bool endSent = t.IsCharOf(".!?") || (t.IsNewlineAfter && t.Next != null && t.Next.NewlinesBeforeCount > 1);
                // Punctuation closes the open fragment and drops a pending preposition. A sentence
                // end also stores the block text and clears the pending link type, so the next
                // token starts a new block.
                if (t.IsCharOf(",;:()") || endSent)
                {
                    frag = null;
                    question = null;
                    if (endSent)
                    {
                        // BeginChar..EndChar is inclusive, hence the +1: chars 10..24 give 15
                        // characters. EndChar already covers the closing punctuation because it
                        // was set above.
                        blk.Text = ar.Sofa == null ? null : ar.Sofa.Text.Substring(blk.BeginChar, blk.EndChar - blk.BeginChar + 1);
                        blk = null;
                        fragTyp = SemFraglinkType.Undefined;
                    }
                    continue;
                }
                TextToken tt = t as TextToken;
                // Text tokens without letters, such as digits or dashes, are skipped without
                // closing the fragment. Non-text tokens such as entities pass on.
                if (tt != null && (tt.Chars == null || !tt.Chars.IsLetter))
                    continue;
                // A token without morphology gets an empty class, so it ends up typed as a noun
                // below.
                MorphClass mc = t.Morph == null ? new MorphClass() : t.Morph.Class;
                SemFraglinkType ft;
                if (tt != null && frag == null && m_FragWords.TryGetValue(tt.Term, out ft))
                {
                    fragTyp = ft;
                    continue;
                }
                // The preposition is not an object. It becomes the question of the link to the
                // next object and is cleared once that object is added.
                if (tt != null && mc.IsPreposition)
                {
                    question = tt.Term.ToLower();
                    continue;
                }
                // A conjunction is not an object either. It only marks the next link as "or" when
                // IsOr is set.
                if (tt != null && mc.IsConjunction)
                {
                    isOr = t.IsOr;
                    continue;
                }
                // The first content word opens a fragment. The fragment is linked to the previous
                // one in the block only if a fragment word came before it. The pending type is
                // cleared either way.
                if (frag == null)
                {
                    frag = new SemFragment() { BeginChar = t.BeginChar };
                    if (blk.Fragments.Count > 0 && fragTyp != SemFraglinkType.Undefined)
                        blk.Links.Add(new SemFraglink() { Source = blk.Fragments[blk.Fragments.Count - 1], Target = frag, Typ = fragTyp });
                    fragTyp = SemFraglinkType.Undefined;
                    blk.Fragments.Add(frag);
                }
                frag.EndChar = t.EndChar;
                SemObject obj = new SemObject();
                obj.Tokens.Add(t);
                Referent r = t.GetReferent();
                // A referent's string is kept as it is. A word's lemma, or the source text of
                // other tokens, is lowercased.
                string norm = r != null ? r.ToString() : (tt != null ? tt.GetLemma() : t.GetSourceText()).ToLower();
                obj.Morph = new MorphWordForm() { NormalCase = norm, NormalFull = norm, Class = mc };
                // A referent comes first, so an entity is a noun whatever its morphology says.
                // Personal pronoun is tested before pronoun so it gets the narrower type. Anything
                // unmatched defaults to noun.
                if (r != null)
                    obj.Typ = SemObjectType.Noun;
                else if (mc.IsPersonalPronoun)
                    obj.Typ = SemObjectType.PersonalPronoun;
                else if (mc.IsPronoun)
                    obj.Typ = SemObjectType.Pronoun;
                else if (mc.IsVerb)
                    obj.Typ = SemObjectType.Verb;
                else if (mc.IsAdjective)
                    obj.Typ = SemObjectType.Adjective;
                else if (mc.IsAdverb)
                    obj.Typ = SemObjectType.Adverb;
                else
                    obj.Typ = SemObjectType.Noun;
                // Objects form a chain in which each one is linked to the one before it. The first
                // object of a fragment has no incoming link.
                if (frag.Graph.Objects.Count > 0)
                    frag.Graph.AddLink(frag.Graph.Objects[frag.Graph.Objects.Count - 1], obj, SemLinkType.Undefined, question, isOr);
                frag.Graph.Objects.Add(obj);
                question = null;
                isOr = false;
            }
            // The last sentence may lack closing punctuation; its block still gets its text here.
            if (blk != null && ar.Sofa != null)
                blk.Text = ar.Sofa.Text.Substring(blk.BeginChar, blk.EndChar - blk.BeginChar + 1);
            // Removes blocks that only had punctuation or skipped tokens.
            res.RemoveAll(b => b.Fragments.Count == 0);
            return res;
        }
    }
}
