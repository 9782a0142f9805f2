/*
 * Registers an analyzer that finds literary characters in a text and produces character,
 * text-piece and link referents. Process first skips a download preamble and unwraps person,
 * person-property and transport referents back into plain tokens. It then splits the text into
 * chapters and embeds character-variant tokens, and counts dialog roles and verb agreement to
 * decide which variants are characters. The chapters then run three ordered passes that build and
 * merge CharacterEx objects, qualifying ones get registered referents, and link slots are
 * resolved. Finally every embedded token is pointed at its final referent or unwrapped, with
 * progress reported after four stages.
 */
using System;
using System.Collections.Generic;
using Dratalix.Morph;
using Dratalix.Ner.Core;
using Dratalix.Ner.Metadata;
using Dratalix.Ner.Person;
using Dratalix.Ner.Literature.Internal;

namespace Dratalix.Ner.Literature
{
    public class LiteratureAnalyzer : Analyzer
    {
        public const string ANALYZER_NAME = "LITERATURE";

        public override string Name
        {
            get { return ANALYZER_NAME; }
        }

        public override string Caption
        {
            get { return "Литература"; }
        }

        public override string Description
        {
            get { return "Выделение литературных персонажей"; }
        }

        /// <summary>
        /// The class has no instance fields, so a fresh instance is a complete copy.
        /// </summary>
        public override Analyzer Clone()
        {
            return new LiteratureAnalyzer();
        }

        public override bool IsSpecific
        {
            get { return true; }
        }

        public override int ProgressWeight
        {
            get { return 40; }
        }

        public override ICollection<ReferentClass> TypeSystem
        {
            get
            {
                // A new array is built on every read.
                return new ReferentClass[] { MetaCharacter.GlobalMeta, MetaPeace.GlobalMeta, MetaLink.GlobalMeta };
            }
        }

        public override Dictionary<string, byte[]> Images
        {
            get
            {
                // Every read loads each image from resources again, keyed by the metadata image
                // ids. Dictionary.Add throws if two of these ids coincide.
                Dictionary<string, byte[]> res = new Dictionary<string, byte[]>();
                res.Add(MetaCharacter.ImageId, Dratalix.Ner.Booklink.Internal.ResourceHelper.GetBytes("character.png"));
                res.Add(MetaCharacter.ImageManId, Dratalix.Ner.Booklink.Internal.ResourceHelper.GetBytes("man.png"));
                res.Add(MetaCharacter.ImageWomanId, Dratalix.Ner.Booklink.Internal.ResourceHelper.GetBytes("women.png"));
                res.Add(MetaCharacter.ImageManUndefId, Dratalix.Ner.Booklink.Internal.ResourceHelper.GetBytes("man_undef.png"));
                res.Add(MetaCharacter.ImageAnimalId, Dratalix.Ner.Booklink.Internal.ResourceHelper.GetBytes("animal.png"));
                res.Add(MetaCharacter.ImageMythicalId, Dratalix.Ner.Booklink.Internal.ResourceHelper.GetBytes("mythical.png"));
                res.Add(MetaPeace.ImageId, Dratalix.Ner.Booklink.Internal.ResourceHelper.GetBytes("textpeace.png"));
                res.Add(MetaLink.ImageId, Dratalix.Ner.Booklink.Internal.ResourceHelper.GetBytes("link.png"));
                return res;
            }
        }

        public override Referent CreateReferent(string type)
        {
            // Only the type names CHARACTER, TEXTPEACE and CHARLINK are recognised. Any other name
            // gives null.
            if (type == "CHARACTER")
                return new CharacterReferent();
            if (type == "TEXTPEACE")
                return new TextPeaceReferent();
            if (type == "CHARLINK")
                return new LinkReferent();
            return null;
        }

        public override void Process(AnalysisKit kit)
        {
            AnalyzerData ad = kit.GetAnalyzerData(this);
            Token first = ad.Kit.FirstToken;
            // An empty text produces nothing.
            if (first == null)
                return;

            // Пропускаем вступление скачанной книги до "Приятного чтения!"
            if (first.IsValue("СПАСИБО", null) && first.Next != null && first.Next.IsComma && first.Next.Next != null && first.Next.Next.IsValue("ЧТО", null) && first.Next.Next.Next != null && first.Next.Next.Next.IsValue("СКАЧАТЬ", null))
            {
                // When the text opens with the four-word download greeting, only tokens ending
                // before character 1000 are scanned for a line starting with the reading wish
                // followed by "!" or ".". If the wish is not found there, first stays unchanged.
                for (Token tt = first.Next; tt != null && tt.EndChar < 1000; tt = tt.Next)
                {
                    if (tt.IsNewlineBefore && tt.IsValue("ПРИЯТНЫЙ", null) && tt.Next != null && tt.Next.IsValue("ЧТЕНИЕ", null) && tt.Next.Next != null && tt.Next.Next.IsCharOf("!."))
                    {
                        // If the wish ends the text, first becomes null.
                        first = tt.Next.Next.Next;
                        break;
                    }
                }
            }

            // Four of the five progress steps are reported below, after the first four stages.
            int max = 5;
            int progress = 0;
            CharacterVariantContainer variants = new CharacterVariantContainer();
            CharItemContainer items = new CharItemContainer();

            // Раскрываем персоны, их атрибуты и транспорт обратно в токены
            Token tok = first;
            // DebedToken replaces an embedded referent token with the tokens it covered. The loop
            // continues from the returned token without advancing, so that token is checked again
            // and nested referents unwrap too. The kit's first token and first are updated when
            // the replaced token was one of them.
            while (tok != null)
            {
                Referent r = tok.GetReferent();
                if (r != null && (r is PersonReferent || r is PersonPropertyReferent || r.TypeName == "TRANSPORT"))
                {
                    bool isKitFirst = tok == ad.Kit.FirstToken;
                    bool isFirst = tok == first;
                    tok = kit.DebedToken(tok);
                    if (isKitFirst)
                        ad.Kit.FirstToken = tok;
                    if (isFirst)
                        first = tok;
                    tok.Tag = null;
                    continue;
                }
                tok.Tag = null;
                tok = tok.Next;
            }

            // Chapters are indexed by begin and end character, so that a variant token embedded
            // exactly on a chapter boundary can become that chapter's BeginToken or EndToken. All
            // chapters share the one variant container, and SortedDictionary.Add throws if two
            // chapters share a begin or an end.
            List<ChapterTextToken> chapters = PeaceToken.CreateReferents(ad, first);
            SortedDictionary<int, ChapterTextToken> begins = new SortedDictionary<int, ChapterTextToken>();
            SortedDictionary<int, ChapterTextToken> ends = new SortedDictionary<int, ChapterTextToken>();
            foreach (ChapterTextToken ch in chapters)
            {
                ch.m_VarCnt = variants;
                begins.Add(ch.BeginChar, ch);
                ends.Add(ch.EndChar, ch);
            }
            // Dialog marking starts from the kit's first token rather than from first, so it also
            // covers a skipped preamble.
            DialogItemToken.MarkDialogsByTag(kit.FirstToken);

            List<CharItemVar> vars = new List<CharItemVar>();
            // Only tokens inside text pieces are parsed. TryParse fills vars for the span,
            // Register turns them into one CharacterVariant, and vars is then cleared for the next
            // span.
            for (Token t = first; t != null; t = t.Next)
            {
                PeaceToken peace = PeaceToken.GetPeace(t);
                if (peace == null || !peace.IsText)
                    continue;
                MetaToken mt = items.TryParse(t, vars, variants);
                if (mt == null)
                    continue;
                CharacterVariant cv = variants.Register(vars);
                vars.Clear();
                if (cv == null)
                {
                    // When Register yields nothing, the whole span is skipped. The loop step then
                    // moves past its end.
                    t = mt.EndToken;
                    continue;
                }
                cv.TotalCount++;
                // The span is embedded as a single ReferentToken and t moves onto it, so scanning
                // continues after the span. first follows when the span started at first.
                ReferentToken rt = new ReferentToken(cv, mt.BeginToken, mt.EndToken, null);
                rt.Morph = mt.Morph;
                bool isFirstSpan = mt.BeginToken == first;
                kit.EmbedToken(rt);
                t = rt;
                if (isFirstSpan)
                    first = rt;
                if (begins.ContainsKey(t.BeginChar))
                    begins[t.BeginChar].BeginToken = t;
                if (ends.ContainsKey(t.EndChar))
                    ends[t.EndChar].EndToken = t;
            }
            if (!OnProgress(++progress, max, kit))
                return;

            // Диалоги и согласование с глаголами
            List<List<DialogItemToken>> dialogs = new List<List<DialogItemToken>>();
            for (Token t = first; t != null; t = t.Next)
            {
                // A dialog is consumed as a whole. Its speakers get agent counts and gender votes
                // from SpeakerGender, callers get patient counts, and speaker and caller tokens
                // are recorded as normal occurrences.
                List<DialogItemToken> dlg = DialogItemToken.TryAttachList(t);
                if (dlg != null)
                {
                    dialogs.Add(dlg);
                    t = dlg[dlg.Count - 1].EndToken;
                    foreach (DialogItemToken di in dlg)
                    {
                        if (di.Speaker != null)
                        {
                            di.Speaker.InDialogAgentCount++;
                            if (di.SpeakerGender == MorphGender.Masculine)
                                di.Speaker.GenderMaleCount++;
                            else if (di.SpeakerGender == MorphGender.Feminie)
                                di.Speaker.GenderFemaleCount++;
                            else if (di.SpeakerGender == MorphGender.Neuter)
                                di.Speaker.GenderNeutralCount++;
                            if (di.SpeakerToken != null)
                                di.Speaker.NormOccures.Add(di.SpeakerToken);
                        }
                        foreach (CharacterVariant caller in di.Callers)
                            caller.InDialogPacientCount++;
                        foreach (ReferentToken crt in di.CallerTokens)
                        {
                            if (crt.Referent is CharacterVariant)
                                (crt.Referent as CharacterVariant).NormOccures.Add(crt);
                        }
                    }
                    continue;
                }

                CharacterVariant cv = t.GetReferent() as CharacterVariant;
                if (cv == null)
                    continue;
                // Outside dialogs, a variant token counts only when its case is undefined,
                // nominative or vocative and the preceding word is not a dictionary preposition or
                // noun.
                if (!t.Morph.Case.IsUndefined && !t.Morph.Case.IsNominative && !t.Morph.Case.IsVocative)
                    continue;
                if (t.Previous != null)
                {
                    MorphClass mc = t.Previous.GetMorphClassInDictionary();
                    if (mc.IsPreposition || mc.IsNoun)
                        continue;
                }
                // A verb found for the variant's current gender adds a gender vote from the verb's
                // own gender, increments WithVerbCount and records the token as a normal
                // occurrence.
                TextToken verb = LitHelper.FindNearVerb(t, cv.Gender);
                if (verb != null)
                {
                    if (verb.Morph.Gender == MorphGender.Masculine)
                        cv.GenderMaleCount++;
                    else if (verb.Morph.Gender == MorphGender.Feminie)
                        cv.GenderFemaleCount++;
                    else if (verb.Morph.Gender == MorphGender.Neuter)
                        cv.GenderNeutralCount++;
                    cv.WithVerbCount++;
                    cv.NormOccures.Add(t as ReferentToken);
                }
                else
                {
                    if (cv.Gender != MorphGender.Undefined)
                    {
                        // Otherwise a variant with a known gender is checked against the opposite
                        // gender: Masculine for Feminie, Feminie for anything else, Neuter
                        // included. A gendered verb found this way counts as a GenderError.
                        verb = LitHelper.FindNearVerb(t, cv.Gender == MorphGender.Feminie ? MorphGender.Masculine : MorphGender.Feminie);
                        if (verb != null && verb.Morph.Gender != MorphGender.Undefined)
                        {
                            cv.WithVerbCount++;
                            cv.GenderError++;
                        }
                    }
                    // The token still becomes a normal occurrence when the non-plural dictionary
                    // forms of its first word that fit the variant's gender give exactly the
                    // nominative case. Forms that add nominative and accusative together fail the
                    // Equals check.
                    MorphCollection mcol = (t as MetaToken).BeginToken.Morph;
                    MorphCase cas = new MorphCase();
                    foreach (MorphBaseInfo bi in mcol.Items)
                    {
                        MorphWordForm wf = bi as MorphWordForm;
                        if (wf == null || !wf.IsInDictionary)
                            continue;
                        if (cv.Gender != MorphGender.Undefined && (wf.Gender & cv.Gender) == MorphGender.Undefined)
                            continue;
                        if (bi.Number != MorphNumber.Plural)
                            cas |= bi.Case;
                    }
                    if (cas.Equals(MorphCase.Nominative))
                        cv.NormOccures.Add(t as ReferentToken);
                }
            }

            List<CharacterVariant> characters = new List<CharacterVariant>();
            foreach (CharacterVariant cv in variants.All)
            {
                // A variant becomes a character only if all of these hold: at least two
                // occurrences, not every occurrence a gender error, at least one verb or dialog
                // role, and at least one normal occurrence. For example, TotalCount 3 with
                // GenderError 3 is dropped.
                if (cv.TotalCount < 2)
                    continue;
                if (cv.TotalCount == cv.GenderError)
                    continue;
                if (cv.WithVerbCount + cv.InDialogPacientCount + cv.InDialogAgentCount == 0 || cv.NormOccures.Count == 0)
                    continue;
                characters.Add(cv);
                cv.IsCharacter = true;
            }
            characters.Sort();
            if (!OnProgress(++progress, max, kit))
                return;

            // The chapter passes run in a fixed order. PrimaryAnalyze runs for every chapter
            // first. Then MiddleAnalyze collects CharacterEx into all, duplicates are merged,
            // FinalAnalyze runs against the merged list, and duplicates are merged again.
            foreach (ChapterTextToken ch in chapters)
                ch.PrimaryAnalyze();
            if (!OnProgress(++progress, max, kit))
                return;

            List<CharacterEx> all = new List<CharacterEx>();
            foreach (ChapterTextToken ch in chapters)
                ch.MiddleAnalyze(all);
            all.Sort();
            if (!OnProgress(++progress, max, kit))
                return;

            MergeContainer.MergeDublicates(all);
            foreach (ChapterTextToken ch in chapters)
                ch.FinalAnalyze(all);
            MergeContainer.MergeDublicates(all);
            all.Sort();

            foreach (CharacterEx ce in all)
            {
                if (ce.Result != null)
                    continue;
                // A nameless CharacterEx is kept if any attribute refers to another character,
                // which also gets its own referent created and registered. Otherwise it is kept if
                // its TotalCount reaches a tenth of all[0]'s count, by integer division: all[0]
                // with 57 gives a threshold of 5.
                if (ce.Names.Count == 0)
                {
                    bool hasRef = false;
                    foreach (CharItemVar attr in ce.Attrs)
                    {
                        if (attr.RefCharacter == null)
                            continue;
                        hasRef = true;
                        CharacterEx rc = attr.RefCharacter;
                        if (rc.Real != null)
                            rc = rc.Real;
                        if (rc.Result == null)
                        {
                            rc.Result = rc.CreateReferent();
                            ad.RegisterReferent(rc.Result);
                        }
                    }
                    if (!hasRef && ce.TotalCount < all[0].TotalCount / 10)
                        continue;
                }
                ce.Result = ce.CreateReferent();
                ad.RegisterReferent(ce.Result);
            }

            foreach (CharacterEx ce in all)
            {
                if (ce.Result == null)
                    continue;
                // Each ATTR slot holding a LinkReferent tagged with a CharItemVar is processed. It
                // gains a CHAR slot for the referenced character's referent, is registered, and is
                // annotated with every occurrence span of the variant. The slot then holds the
                // instance returned by registration.
                foreach (Slot s in ce.Result.Slots)
                {
                    if (s.TypeName != "ATTR" || !(s.Value is LinkReferent))
                        continue;
                    LinkReferent link = s.Value as LinkReferent;
                    CharItemVar civ = link.Tag as CharItemVar;
                    if (civ == null)
                        continue;
                    CharacterEx rc = civ.RefCharacter;
                    if (rc != null)
                    {
                        if (rc.Real != null)
                            rc = rc.Real;
                        if (rc.Result != null)
                            link.AddSlot("CHAR", rc.Result, false, 0);
                    }
                    link = ad.RegisterReferent(link) as LinkReferent;
                    foreach (CharItemToken occ in civ.Occures.Occurs)
                        link.AddOccurence(new TextAnnotation(occ.BeginToken, occ.EndToken, link));
                    s.Value = link;
                }
            }

            // The final sweep starts from the kit's first token. Tokens whose CharacterEx, after
            // Real is resolved, has a referent are retargeted to it and recorded as its
            // occurrence. Remaining CharacterEx or CharacterVariant tokens are unwrapped, and the
            // scan resumes after the token DebedToken returns.
            for (Token t = kit.FirstToken; t != null; t = t.Next)
            {
                ReferentToken rt = t as ReferentToken;
                if (rt == null)
                    continue;
                CharacterEx ce = rt.Referent as CharacterEx;
                if (ce != null && ce.Real != null)
                    ce = ce.Real;
                if (ce != null && ce.Result != null)
                {
                    rt.Referent = ce.Result;
                    ce.Result.AddOccurenceOfRefTok(rt);
                }
                else if (rt.Referent is CharacterEx || rt.Referent is CharacterVariant)
                    t = ad.Kit.DebedToken(rt);
            }
        }

        public static void Initialize()
        {
            // The text-piece metadata is initialised before the analyzer instance is registered.
            MetaPeace.Initialize();
            ProcessorService.RegisterAnalyzer(new LiteratureAnalyzer());
        }
    }
}
