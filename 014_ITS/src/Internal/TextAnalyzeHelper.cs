/*
 * Turns communication texts into term occurrences, bigrams and entity spans using a named-entity
 * processor, and matches search text against known terms. ProcessText cuts each text into chunks
 * of under 2,000,000 characters and runs each chunk through one of two static processors. It
 * records every term hit with a word index and a position in one shared character space that spans
 * all chunks. It then sorts the hits, emits term entries and bigrams, and maps each entity
 * occurrence onto a range of word indices. Token.Tag carries the Term assigned to each token, and
 * _canBeBigram reads it, so bigram detection must run after tagging. Initialize must have created
 * the processors before AnalizeSearchText is called, because that method uses them without calling
 * Initialize.
 */
using System;
using System.Collections.Generic;
using ITS;
using Dratalix.Ner;
using Dratalix.Morph;
using Dratalix.Ner.Core;
using Dratalix.Ner.Keyword;
using Dratalix.Ner.Person;
using Dratalix.Ner.Repository;

namespace ITS.Internal
{
    public static class TextAnalyzeHelper
    {
        /// <summary>
        /// Result item of AnalizeSearchText: a single-term hit fills Term, while a bigram hit fills
        /// Term and Term2. The base is built with nulls, and Sofa, BeginChar and EndChar are set
        /// through object initializers.
        /// </summary>
        public class TermEntryEx : TextAnnotation
        {
            public Term Term;
            public Term Term2;
            public Entity Entity;
            public TermEntryEx()
                : base(null, null, null)
            {
            }
        }

        /// <summary>
        /// One hit in the shared character space (chunk offset already added). An entity span sets
        /// Entity, and a word hit sets Term and Index instead.
        /// </summary>
        private class EntryItem
        {
            public int BeginChar;
            public int EndChar;
            public int Index;
            public EntityEx Entity;
            public Term Term;
            public override string ToString()
            {
                // The format depends on which kind of hit this is, so both kinds stay readable
                // when debugging.
                if (Entity != null)
                    return string.Format("{0}:{1} ({2})", BeginChar, EndChar, Entity);
                else
                    return string.Format("{0}:{1} ({2}, {3})", BeginChar, EndChar, Term, Index);
            }
        }

        private class Comparer : IComparer<EntryItem>
        {
            /// <summary>
            /// Sorts ascending by BeginChar, then by EndChar, so (5,9) comes before (5,12), which
            /// comes before (6,7). The entity-to-word scan in ProcessText depends on both lists
            /// being in this order.
            /// </summary>
            public int Compare(EntryItem x, EntryItem y)
            {
                if (x.BeginChar < y.BeginChar)
                    return -1;
                else if (x.BeginChar > y.BeginChar)
                    return 1;
                else if (x.EndChar < y.EndChar)
                    return -1;
                else if (x.EndChar > y.EndChar)
                    return 1;
                else
                    return 0;
            }
        }

        // Процессор для обработки обычного текста
        private static Processor m_Processor;

        // Процессор для обработки ключевых слов (с другой системой приоритетов!)
        private static Processor m_Processor2;

        /// <summary>
        /// Creates each processor once; the true flag builds the keyword-mode processor. On every
        /// call that has a config, it re-sets the analyzer switches of m_Processor alone, so the
        /// latest config wins. With a null config the switches stay as they were.
        /// </summary>
        public static void Initialize(LoadConfig config)
        {
            if (m_Processor == null)
                m_Processor = SemanticHelper.PrepareProcessor(false);
            if (m_Processor2 == null)
                m_Processor2 = SemanticHelper.PrepareProcessor(true);

            if (config != null)
            {
                foreach (Analyzer a in m_Processor.Analyzers)
                {
                    // Date, URI, phone and denomination analyzers are always switched on.
                    if (a is Dratalix.Ner.Date.DateAnalyzer || a is Dratalix.Ner.Uri.UriAnalyzer || a is Dratalix.Ner.Phone.PhoneAnalyzer || a is Dratalix.Ner.Denomination.DenominationAnalyzer)
                    {
                        a.IgnoreThisAnalyzer = false;
                        continue;
                    }
                    else if (a is Dratalix.Ner.Person.PersonAnalyzer || a is Dratalix.Ner.Org.OrganizationAnalyzer)
                    {
                        // Person and organization analyzers run only when PersonsTermsDist is
                        // positive.
                        if (config.PersonsTermsDist > 0)
                        {
                            a.IgnoreThisAnalyzer = false;
                            continue;
                        }
                    }
                    else if (a is Dratalix.Ner.Geo.GeoAnalyzer)
                    {
                        // The geo analyzer runs if person distance is positive or geo names are
                        // used as terms.
                        if (config.PersonsTermsDist > 0 || config.UseGeoAsTerm)
                        {
                            a.IgnoreThisAnalyzer = false;
                            continue;
                        }
                    }
                    // Reached by every other analyzer, and also by person, organization or geo
                    // when their condition fails, because those branches end without continue.
                    a.IgnoreThisAnalyzer = true;
                }
            }
        }

        /// <summary>
        /// Clears only m_Processor; the next Initialize rebuilds it, while m_Processor2 is kept.
        /// </summary>
        public static void Deinitialize()
        {
            m_Processor = null;
        }

        /// <summary>
        /// maxTextLength of 0 means no length cap. termService may be null, in which case only
        /// lemma-based terms are produced. personsOnto is handed to the processor.
        /// </summary>
        public static void ProcessText(CommunicationLoadEx data, TermService termService, LoadConfig config, int maxTextLength = 0, ExtOntology personsOnto = null)
        {
            if (data.Communication.Texts == null || data.Communication.Texts.Count == 0)
                return;

            // игнорировать сообщения между двумя сотрудниками (собственно диалоги)
            bool tsk1 = false;
            // The two hard-coded identifiers are checked in both From and To; the text is skipped
            // only when both are found. Because of else-if, a field that contains both sets only
            // the first flag. For example, the first in From and the second in To gives both flags
            // and the text is ignored.
            bool tsk2 = false;
            string firstUser = "Ivan Petrov/REFERENT/MSK/PRISATRO/RU";
            string secondUser = "Pavel Sidorov/ANALYTICS/MSK/PRISATRO/RU";
            if (data.Communication.From != null)
            {
                if (data.Communication.From.Contains(firstUser))
                    tsk1 = true;
                else if (data.Communication.From.Contains(secondUser))
                    tsk2 = true;
            }
            if (data.Communication.To != null)
            {
                if (data.Communication.To.Contains(firstUser))
                    tsk1 = true;
                else if (data.Communication.To.Contains(secondUser))
                    tsk2 = true;
            }
            if (tsk1 && tsk2)
            {
                Dratalix.Util.ConsoleHelper.Write(", text ignored");
                return;
            }

            // Called on every run, so the analyzer switches follow this config.
            Initialize(config);
            // Word index counter, starting at 1. After the term entries it is reset to 1 and
            // reused as the bigram counter, then raised by 10, so the next chunk's word indices
            // continue from the bigram count.
            int lastWordIndex = 1;
            // Offset of the current chunk in a virtual concatenation where each chunk is followed
            // by a 20-character gap. A 100-character chunk at offset 0 puts the next chunk at 120,
            // so positions from different chunks never overlap.
            int lastWordBegChar = 0;

            List<string> textListFull = new List<string>();
            int textsLength = 0;
            foreach (string txt in data.Communication.Texts)
            {
                string txt1 = txt;
                while (true)
                {
                    // Texts under 2,000,000 characters go in whole.
                    if (txt1.Length < 2000000)
                    {
                        textListFull.Add(txt1);
                        textsLength += txt1.Length;
                        break;
                    }
                    int i;
                    // Cuts at the first whitespace at or after position 1,999,990. If there is
                    // none, i reaches the end, the whole text becomes one chunk, and the empty
                    // remainder is then added as a further chunk.
                    for (i = 2000000 - 10; i < txt1.Length; i++)
                    {
                        if (char.IsWhiteSpace(txt1[i]))
                            break;
                    }
                    string s = txt1.Substring(0, i);
                    textListFull.Add(s);
                    textsLength += s.Length;
                    // The cap is checked only after a chunk has been added, so the total can
                    // exceed maxTextLength by up to one chunk.
                    if (maxTextLength > 0 && textsLength > maxTextLength)
                        break;
                    // The remainder starts with the whitespace that was found, so no character is
                    // lost between chunks.
                    txt1 = txt1.Substring(i);
                }
                // Stops taking further texts once the cap has been passed.
                if (maxTextLength > 0 && textsLength > maxTextLength)
                    break;
            }

            int jj = 0;
            foreach (string text in textListFull)
            {
                // Progress is printed only when there is more than one chunk.
                if (textListFull.Count > 1)
                {
                    jj++;
                    Dratalix.Util.ConsoleHelper.Write(" part {0}/{1} ({2} chars)... ", jj, textListFull.Count, text.Length);
                }
                SourceOfAnalysis sofa = new SourceOfAnalysis(text) { ClearDust = true };
                // Keyword mode uses the second processor, which has its own priority scheme.
                Processor pr = config.UseKeywordsAsTerms ? m_Processor2 : m_Processor;
                Dratalix.Ner.AnalysisResult ar = pr.Process(sofa, personsOnto, null);
                // A null result skips the chunk without moving lastWordIndex or lastWordBegChar,
                // so the next chunk reuses the same offsets.
                if (ar == null)
                    continue;
                List<EntityEx> prEnts = new List<EntityEx>();
                foreach (Referent rr in ar.Entities)
                {
                    // Keyword mode collects no entities.
                    if (config.UseKeywordsAsTerms)
                        break;

                    EntityEx ee = null;
                    if (ee == null)
                    {
                        // Maps referent types to entity kinds; denominations and any unlisted
                        // types are skipped.
                        if (rr is Dratalix.Ner.Geo.GeoReferent)
                            ee = new EntityEx() { Typ = "GEO" };
                        else if (rr is Dratalix.Ner.Denomination.DenominationReferent)
                            continue;
                        else if (rr is Dratalix.Ner.Org.OrganizationReferent)
                            ee = new EntityEx() { Typ = "ORGANIZATION" };
                        else if (rr is PersonReferent)
                        {
                            ee = new EntityEx() { Typ = "PERSON" };
                            ee.Spelling = (rr as PersonReferent).ToString();
                        }
                        else if (rr is PersonPropertyReferent)
                            ee = new EntityEx() { Typ = "PERSONPROPERTY" };
                        if (ee == null)
                            continue;
                        if (ee.Spelling == null)
                            ee.Spelling = rr.ToString();
                        // Links the referent back to its entity, so the token loop below can reach
                        // the EntityEx through Referent.Tag.
                        rr.Tag = ee;
                    }
                    ee.Referent = rr;
                    if (data.Entities == null)
                        data.Entities = new List<EntityEx>();
                    data.Entities.Add(ee);
                    // prEnts holds only this chunk's entities, for the span mapping below.
                    prEnts.Add(ee);
                }
                List<EntryItem> words = new List<EntryItem>();
                // lastWordIndex grows once per token visited, so tokens that yield no term still
                // use up an index. A multi-token match advances t, but adds just one to the index.
                for (Token t = ar.FirstToken; t != null; t = t.Next, lastWordIndex++)
                {
                    if (t.IsNewlineBefore && t != ar.FirstToken)
                        lastWordIndex += t.WhitespacesBeforeCount / 10;
                    // The user dictionary is tried first, so its matches take priority over
                    // denominations and lemmas.
                    if (termService != null && termService.UserDenoms.Termins.Count > 0)
                    {
                        TerminToken tt = termService.UserDenoms.TryParse(t, TerminParseAttr.No);
                        if (tt != null)
                        {
                            string str1 = tt.Termin.CanonicText;
                            Term tmp1 = data.AddTerm(str1);
                            // The sample runs from the start of the match through its end
                            // character inclusive, hence the +1.
                            tmp1.AddSample(sofa.Substring(t.BeginChar, tt.EndChar + 1 - t.BeginChar));
                            t.Tag = tmp1;
                            words.Add(new EntryItem() { Term = tmp1, Index = lastWordIndex, BeginChar = t.BeginChar + lastWordBegChar, EndChar = lastWordBegChar + tt.EndChar });
                            // Jumps to the last matched token; the for increment then moves past
                            // it.
                            t = tt.EndToken;
                            continue;
                        }
                    }
                    // Numbers produce no term.
                    if (t is NumberToken)
                    {
                    }
                    else
                    {
                        // TryAttach returns the end token of the match, with the canonical text in
                        // its Tag.
                        Token tt = termService == null ? null : termService.Denoms.TryAttach(t);
                        if (tt != null)
                        {
                            string str1 = tt.Tag as string;
                            // The string is removed from the end token once read, so only the Term
                            // on t stays tagged.
                            tt.Tag = null;
                            Term tmp1 = data.AddTerm(str1);
                            tmp1.AddSample(sofa.Substring(t.BeginChar, tt.EndChar + 1 - t.BeginChar));
                            t.Tag = tmp1;
                            words.Add(new EntryItem() { Term = tmp1, Index = lastWordIndex, BeginChar = t.BeginChar + lastWordBegChar, EndChar = lastWordBegChar + tt.EndChar });
                            t = tt;
                        }
                        else if (t is TextToken)
                        {
                            string str = SemanticHelper.GetLemma((t as TextToken), config.IgnoreProperNames, config.UseDerivateNormalization, config.IgnoreNondictionaryWords);
                            // Lemmas shorter than 2 characters are dropped.
                            if (str != null && str.Length >= 2)
                            {
                                // In keyword mode, words not found in the dictionary must pass a
                                // filter. All-lowercase words under 5 characters are dropped. The
                                // rest need at least 3 occurrences in the text, or at least 5 if
                                // the lemma is under 4 characters. A 3-character lemma seen 4
                                // times is dropped, but seen 5 times it is kept.
                                if (config.UseKeywordsAsTerms && t.GetMorphClassInDictionary().IsUndefined)
                                {
                                    if (t.Chars.IsAllLower && str.Length < 5)
                                        continue;
                                    StatisticCollection.WordInfo wrd = t.Kit.Statistics.GetWordInfo(t);
                                    if (wrd == null || wrd.TotalCount < 3 || (str.Length < 4 && wrd.TotalCount < 5))
                                        continue;
                                }
                                Term tmp1 = data.AddTerm(str);
                                tmp1.AddSample(t.GetSourceText());
                                t.Tag = tmp1;
                                words.Add(new EntryItem() { Term = tmp1, Index = lastWordIndex, BeginChar = lastWordBegChar + t.BeginChar, EndChar = lastWordBegChar + t.EndChar });
                            }
                        }
                        else if (t is ReferentToken)
                        {
                            if (config.UseKeywordsAsTerms)
                            {
                                // Each keyword piece whose REF is empty or another keyword becomes
                                // a term, taken from NORMAL or else VALUE. All pieces share the
                                // current word index.
                                KeywordReferent wRef = t.GetReferent() as KeywordReferent;
                                if (wRef != null)
                                {
                                    List<ReferentToken> toks = SemanticHelper.GetReferentTokens(t);
                                    foreach (ReferentToken ttt in toks)
                                    {
                                        KeywordReferent tokRef = ttt.Referent as KeywordReferent;
                                        if (tokRef != null)
                                        {
                                            Referent refRef = tokRef.GetValue("REF") as Referent;
                                            if (refRef is KeywordReferent || refRef == null)
                                            {
                                                string str = tokRef.GetStringValue("NORMAL") ?? tokRef.GetStringValue("VALUE");
                                                if (str != null)
                                                {
                                                    Term tmp1 = data.AddTerm(str);
                                                    tmp1.AddSample(ttt.GetSourceText());
                                                    ttt.Tag = tmp1;
                                                    words.Add(new EntryItem() { Term = tmp1, Index = lastWordIndex, BeginChar = lastWordBegChar + ttt.BeginChar, EndChar = lastWordBegChar + ttt.EndChar });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                List<ReferentToken> toks = SemanticHelper.GetReferentTokens(t);
                                // A denomination is taken from the first referent token as one
                                // term. It is skipped when its value ends with the listed suffix
                                // (case ignored), and otherwise passed through transliteration
                                // correction.
                                if (toks[0].Referent is Dratalix.Ner.Denomination.DenominationReferent)
                                {
                                    Dratalix.Ner.Denomination.DenominationReferent den = toks[0].Referent as Dratalix.Ner.Denomination.DenominationReferent;
                                    string sDen = den.Value;
                                    if (!sDen.EndsWith("@PRISATRO", StringComparison.OrdinalIgnoreCase))
                                    {
                                        sDen = SemanticHelper.CorrectLatinTransliteralToRussian(sDen);
                                        Term tmp1 = data.AddTerm(sDen);
                                        tmp1.AddSample(t.GetSourceText());
                                        t.Tag = tmp1;
                                        words.Add(new EntryItem() { Term = tmp1, Index = lastWordIndex, BeginChar = lastWordBegChar + t.BeginChar, EndChar = lastWordBegChar + t.EndChar });
                                    }
                                }
                                else
                                {
                                    // Each referent lemma becomes a term at the current index.
                                    // t.Tag ends up as the last such term, which is what bigram
                                    // detection reads.
                                    foreach (ReferentToken ttt in toks)
                                    {
                                        string str = SemanticHelper.GetLemma(ttt.GetReferent(), ttt, config);
                                        if (str != null)
                                        {
                                            Term tmp1 = data.AddTerm(str);
                                            tmp1.AddSample(ttt.GetSourceText());
                                            t.Tag = tmp1;
                                            words.Add(new EntryItem() { Term = tmp1, Index = lastWordIndex, BeginChar = lastWordBegChar + ttt.BeginChar, EndChar = lastWordBegChar + ttt.EndChar });
                                        }
                                    }
                                    List<TextToken> tts = SemanticHelper.GetTextTokens(t, config);
                                    foreach (TextToken ttt in tts)
                                    {
                                        string str = SemanticHelper.GetLemma(ttt, config.IgnoreProperNames, config.UseDerivateNormalization, config.IgnoreNondictionaryWords);
                                        if (str != null)
                                        {
                                            Term tmp1 = data.AddTerm(str);
                                            tmp1.AddSample(ttt.GetSourceText());
                                            ttt.Tag = tmp1;
                                            // Text tokens after the first each take a new index,
                                            // so a multiword referent spans several word
                                            // positions.
                                            if (ttt != tts[0])
                                                lastWordIndex++;
                                            words.Add(new EntryItem() { Term = tmp1, Index = lastWordIndex, BeginChar = lastWordBegChar + ttt.BeginChar, EndChar = lastWordBegChar + ttt.EndChar });
                                        }
                                    }
                                    // Adds the lemmas of each entity's words to its Terms list
                                    // once each. Only referents tagged in the entity loop above
                                    // have an EntityEx.
                                    foreach (ReferentToken ttt in toks)
                                    {
                                        Referent rr = ttt.Referent;
                                        EntityEx ee = rr.Tag as EntityEx;
                                        if (ee != null)
                                        {
                                            tts = SemanticHelper.GetTextTokens(ttt, config);
                                            if (tts != null)
                                            {
                                                foreach (TextToken tt1 in tts)
                                                {
                                                    string str = SemanticHelper.GetLemma(tt1, config.IgnoreProperNames, config.UseDerivateNormalization, config.IgnoreNondictionaryWords);
                                                    if (str != null)
                                                    {
                                                        Term tmp1 = data.AddTerm(str);
                                                        if (!ee.Terms.Contains(tmp1))
                                                            ee.Terms.Add(tmp1);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Sorting puts the term entries in text position order, which the entity mapping
                // below also relies on.
                words.Sort(new Comparer());
                if (data.TermEntries == null)
                    data.TermEntries = new List<TermEntry>();
                foreach (EntryItem w in words)
                {
                    data.TermEntries.Add(new TermEntry() { Term = w.Term, Index = w.Index });
                }
                // The word index restarts here to count bigram positions.
                lastWordIndex = 1;

                // биграммы
                if (config.BigramTyp != LoadConfig.BigramManageType.No)
                {
                    Token t0 = ar.FirstToken;
                    // When a pair is found, t1 may have moved past skipped tokens. Setting t0 to
                    // t1.Previous makes the next step resume at t1, so t1 can start the next pair.
                    // In "A and B", the pair is (A,B) and scanning continues from B.
                    while (t0 != null && t0.Next != null)
                    {
                        Token t1 = t0.Next;
                        if (_canBeBigram(t0, ref t1, config))
                        {
                            data.BigramEntries.Add(new BigramEntry() { Term1 = t0.Tag as Term, Term2 = t1.Tag as Term, Index = lastWordIndex });
                            t0 = t1.Previous;
                        }
                        t0 = t0.Next;
                        lastWordIndex++;
                    }
                }

                List<EntryItem> ents = new List<EntryItem>();
                foreach (EntityEx ee in prEnts)
                {
                    // Entity spans are gathered only outside keyword mode.
                    if (ee.Referent != null && !config.UseKeywordsAsTerms)
                    {
                        List<RepositoryItemSample> ss = RepositoryItemSample.Deserialize(ee.Samples);
                        if (ss == null)
                            ss = new List<RepositoryItemSample>();
                        foreach (TextAnnotation an in ee.Referent.Occurrence)
                        {
                            // Only occurrences in this chunk's source count; each one adds a
                            // stored sample and a span in the shared character space.
                            if (an.Sofa == sofa)
                            {
                                ss.Add(new RepositoryItemSample(sofa.Text, an.BeginChar, an.EndChar, an.EssentialForOccurence));
                                ents.Add(new EntryItem() { BeginChar = lastWordBegChar + an.BeginChar, EndChar = lastWordBegChar + an.EndChar, Entity = ee });
                            }
                        }
                        // New samples are appended to any already stored on the entity and saved
                        // back.
                        ee.Samples = RepositoryItemSample.Serialize(ss);
                    }
                }
                ents.Sort(new Comparer());

                // ii is where the previous entity's first word was found. Entities are sorted by
                // start, so each search begins there instead of at 0.
                int ii = 0;
                foreach (EntryItem ee in ents)
                {
                    EntityEntry ei = new EntityEntry() { Entity = ee.Entity };
                    int k = ii;
                    if (k < 0) k = 0;
                    bool be = false;
                    // Finds the entity's first word. An exact start match wins. Otherwise, at the
                    // first word starting after the entity, that word is taken if the entity
                    // reaches it. If not, the previous word is taken when the entity's end is at
                    // or past that word's start. For an entity at 10..20 with words starting at 8
                    // and 25, the word at 8 is chosen. If no word qualifies, the entity gets no
                    // entry.
                    for (; k < words.Count; k++)
                    {
                        if (ee.BeginChar == words[k].BeginChar)
                        {
                            be = true;
                            break;
                        }
                        else if (ee.BeginChar < words[k].BeginChar)
                        {
                            if (ee.EndChar >= words[k].BeginChar)
                                be = true;
                            else if (k > 0 && ee.EndChar >= words[k - 1].BeginChar)
                            {
                                k--;
                                be = true;
                            }
                            break;
                        }
                    }
                    if (be)
                    {
                        ei.FirstIndex = ei.LastIndex = words[k].Index;
                        ii = k;
                        // Finds the last word. An exact end match is taken; otherwise, at the
                        // first word ending past the entity, the previous word is used if the
                        // entity reaches its start. For an entity at 10..20 with words (10,14) and
                        // (16,22), LastIndex becomes the index of (10,14). If no word ends at or
                        // after the entity's end, LastIndex stays equal to FirstIndex.
                        for (; k < words.Count; k++)
                        {
                            if (ee.EndChar == words[k].EndChar)
                            {
                                ei.LastIndex = words[k].Index;
                                break;
                            }
                            else if (ee.EndChar < words[k].EndChar)
                            {
                                if (k > 0 && ee.EndChar >= words[k - 1].BeginChar)
                                    ei.LastIndex = words[k - 1].Index;
                                else
                                    ei.LastIndex = words[k].Index;
                                break;
                            }
                        }
                        data.EntityEntries.Add(ei);
                    }
                }
                // Leaves a gap of 10 indices between chunks.
                lastWordIndex += 10;
                lastWordBegChar += text.Length + 20;
            }

            // если нет истории, то отнормировать TotalCount
            if (termService == null)
            {
                // Each occurrence adds one, so a term seen 3 times across all chunks gains 3.
                foreach (TermEntry te in data.TermEntries)
                    te.Term.TotalCount++;
            }
        }

        // доделано для случаев "письмо и телефон" и в конце фразы типа "сегодня три"
        private static bool _canBeBigram(Token t0, ref Token t1, LoadConfig config)
        {
            // Decides whether t0 and t1 form a bigram. t1 is passed by ref and may be moved
            // forward over filler tokens. Both tokens must already carry a Term in Tag.
            if (t0 == null || t1 == null || config.BigramTyp == LoadConfig.BigramManageType.No)
                return false;
            // A text token on the left must consist of letters and must not be a conjunction or
            // preposition. Referent tokens pass this check.
            if (t0 is TextToken && !(t0.Chars.IsLetter && !t0.Morph.Class.IsConjunction && !t0.Morph.Class.IsPreposition))
                return false;
            // Skips text tokens that are not letters, or are prepositions, conjunctions or
            // adverbs. It stops at a token followed by a newline, so a pair never reaches past a
            // line end.
            while (t1 != null && t1 is TextToken && !t1.IsNewlineAfter && !(t1.Chars.IsLetter && !t1.Morph.Class.IsPreposition && !t1.Morph.Class.IsConjunction && !t1.Morph.Class.IsAdverb))
                t1 = t1.Next;
            if (t1 == null)
                return false;
            // A newline or more than one whitespace character after t0 breaks the pair; "word
            // word" with two spaces is rejected.
            if (t0.IsNewlineAfter || t0.WhitespacesAfterCount > 1)
                return false;
            Term type0 = t0.Tag as Term;
            Term type1 = t1.Tag as Term;
            if (type0 == null || type1 == null)
                return false;
            // ignore or morph
            if (config.BigramTyp != LoadConfig.BigramManageType.MorphControl)
                return true;
            // или меньше по приоритету, чем существительное
            if (t0.Morph.Class.IsAdverb || t0.Morph.Class.IsConjunction || t0.Morph.Class.IsPronoun || t0.Morph.Class.IsPersonalPronoun || t0.Morph.Class.IsPreposition || t0.Morph.Class == MorphClass.Verb)
                return false;
            // The same part-of-speech exclusions apply to the right token.
            if (t1.Morph.Class.IsAdverb || t1.Morph.Class.IsConjunction || t1.Morph.Class.IsPronoun || t1.Morph.Class.IsPersonalPronoun || t1.Morph.Class.IsPreposition || t1.Morph.Class == MorphClass.Verb)
                return false;
            // прилагательные проверять только в левой или правой части
            if (t1.Morph.Class.IsAdjective)
                return false;
            if (t0.Morph.Class.IsAdjective)
            {
                // These two listed adjectives never start a bigram.
                if (t0.IsValue("СЛЕДУЮЩИЙ") || t0.IsValue("УКАЗАННЫЙ"))
                    return false;
                // If a noun phrase starts at the adjective, it must end exactly at t1. An
                // adjective that opens a longer phrase is rejected, and one with no phrase found
                // is accepted.
                NounPhraseToken np = NounPhraseHelper.TryParse(t0);
                if (np != null && np.EndToken != t1)
                    return false;
            }
            return true;
        }

        // выделить в тексте слова
        public static List<TermEntryEx> AnalizeSearchText(string text, TermService terms, LoadConfig config)
        {
            // Returns null for empty text or when the processor gives no result. Only terms
            // already known to terms are matched; no new terms are created.
            if (string.IsNullOrEmpty(text)) return null;

            SourceOfAnalysis sofa = new SourceOfAnalysis(text);
            // Uses the static processors directly, so Initialize must have run first.
            Dratalix.Ner.AnalysisResult ar = (config.UseKeywordsAsTerms ? m_Processor2.Process(sofa, null, null) : m_Processor.Process(sofa, null, null));
            if (ar == null) return null;

            List<TermEntryEx> res = new List<TermEntryEx>();
            for (Token t = ar.FirstToken; t != null; t = t.Next)
            {
                if (terms != null && terms.UserDenoms.Termins.Count > 0)
                {
                    TerminToken tt = terms.UserDenoms.TryParse(t, TerminParseAttr.No);
                    if (tt != null)
                    {
                        string str1 = tt.Termin.CanonicText;
                        Term tmp1 = terms.FindTermBySpelling(str1);
                        if (tmp1 != null)
                        {
                            t.Tag = tmp1;
                            // The hit runs from the start token through the end of the match.
                            res.Add(new TermEntryEx() { Sofa = sofa, BeginChar = t.BeginChar, EndChar = tt.EndChar, Term = tmp1 });
                            t = tt.EndToken;
                            continue;
                        }
                    }
                }
                if (t is NumberToken)
                {
                }
                else
                {
                    Token tt = terms.Denoms.TryAttach(t);
                    if (tt != null)
                    {
                        string str1 = tt.Tag as string;
                        // The canonical string is cleared and then replaced with the found term,
                        // so both the start and end tokens carry it.
                        tt.Tag = null;
                        Term tmp1 = terms.FindTermBySpelling(str1);
                        if (tmp1 != null)
                        {
                            t.Tag = tt.Tag = tmp1;
                            res.Add(new TermEntryEx() { Sofa = sofa, BeginChar = t.BeginChar, EndChar = tt.EndChar, Term = tmp1 });
                            // When no known term is found, t is not advanced, and the token is
                            // then tried below as a single word.
                            t = tt;
                            continue;
                        }
                    }
                    if (t is TextToken)
                    {
                        string str = SemanticHelper.GetLemma((t as TextToken), config.IgnoreProperNames, config.UseDerivateNormalization, config.IgnoreNondictionaryWords);
                        if (str == null) continue;
                        Term tmp1 = terms.FindTermBySpelling(str);
                        if (tmp1 != null)
                        {
                            t.Tag = tmp1;
                            res.Add(new TermEntryEx() { Sofa = sofa, BeginChar = t.BeginChar, EndChar = t.EndChar, Term = tmp1 });
                        }
                    }
                    else if (t is ReferentToken)
                    {
                        if (config.UseKeywordsAsTerms)
                        {
                            KeywordReferent wRef = t.GetReferent() as KeywordReferent;
                            if (wRef == null)
                                continue;

                            List<ReferentToken> toks = SemanticHelper.GetReferentTokens(t);
                            foreach (ReferentToken ttt in toks)
                            {
                                KeywordReferent tokRef = ttt.Referent as KeywordReferent;
                                if (tokRef != null)
                                {
                                    Referent refRef = tokRef.GetValue("REF") as Referent;
                                    if (refRef is KeywordReferent || refRef == null)
                                    {
                                        string str = tokRef.GetStringValue("NORMAL") ?? tokRef.GetStringValue("VALUE");
                                        if (str != null)
                                        {
                                            Term tmp1 = terms.FindTermBySpelling(str);
                                            if (tmp1 != null)
                                            {
                                                ttt.Tag = tmp1;
                                                res.Add(new TermEntryEx() { Sofa = sofa, BeginChar = ttt.BeginChar, EndChar = ttt.EndChar, Term = tmp1 });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (t.GetReferent() is Dratalix.Ner.Denomination.DenominationReferent)
                            {
                                // Here the denomination is matched without the suffix filter used
                                // in ProcessText. t.Tag is set even when no term was found, which
                                // clears any earlier tag.
                                string sDen = (t.GetReferent() as Dratalix.Ner.Denomination.DenominationReferent).Value;
                                sDen = SemanticHelper.CorrectLatinTransliteralToRussian(sDen);
                                Term tmp1 = terms.FindTermBySpelling(sDen);
                                if (tmp1 != null)
                                    res.Add(new TermEntryEx() { Sofa = sofa, BeginChar = t.BeginChar, EndChar = t.EndChar, Term = tmp1 });
                                t.Tag = tmp1;
                            }
                            else
                            {
                                // Word lemmas give per-word hits, and each referent's lemma gives
                                // a hit spanning the whole token. t.Tag keeps the last lookup
                                // result, found or not.
                                List<TextToken> tts = SemanticHelper.GetTextTokens(t, config);
                                if (tts != null)
                                {
                                    foreach (TextToken ttt in tts)
                                    {
                                        string str = SemanticHelper.GetLemma(ttt, config.IgnoreProperNames, config.UseDerivateNormalization, config.IgnoreNondictionaryWords);
                                        if (str != null)
                                        {
                                            Term tmp1 = terms.FindTermBySpelling(str);
                                            if (tmp1 != null)
                                                res.Add(new TermEntryEx() { Sofa = sofa, BeginChar = ttt.BeginChar, EndChar = ttt.EndChar, Term = tmp1 });
                                            ttt.Tag = tmp1;
                                        }
                                    }
                                }
                                List<Referent> rfs = t.GetReferents();
                                if (rfs != null)
                                {
                                    foreach (Referent r in rfs)
                                    {
                                        string str = SemanticHelper.GetLemma(r, t, config);
                                        if (str != null)
                                        {
                                            Term tmp1 = terms.FindTermBySpelling(str);
                                            if (tmp1 != null)
                                                res.Add(new TermEntryEx() { Sofa = sofa, BeginChar = t.BeginChar, EndChar = t.EndChar, Term = tmp1 });
                                            t.Tag = tmp1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // биграммы
            if (config.BigramTyp != LoadConfig.BigramManageType.No)
            {
                // Runs after tagging, because _canBeBigram reads Tag. After a match, the scan
                // resumes at t1 as in ProcessText.
                for (Token t0 = ar.FirstToken; t0 != null; t0 = t0.Next)
                {
                    Token t1 = t0.Next;
                    if (_canBeBigram(t0, ref t1, config))
                    {
                        // Bigram entries carry no Sofa, and their end is taken from the token
                        // right after t0.
                        res.Add(new TermEntryEx() { Term = t0.Tag as Term, Term2 = t1.Tag as Term, BeginChar = t0.BeginChar, EndChar = t0.Next.EndChar });
                        t0 = t1.Previous;
                    }
                }
            }

            return res;
        }
    }
}
