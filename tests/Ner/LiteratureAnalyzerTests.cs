/*
 * Runs the literature analyzer on short stories and checks what it finds. That includes the book
 * head with author and title, and chapter headings numbered from Arabic or Roman figures. It also
 * includes characters with gender, attributes, links and every mention in text order, pronouns and
 * oblique forms among them. Run sets up the services and a processor holding only this analyzer,
 * lets a test hook the processor before processing, and disposes it afterwards. Two tests call
 * dialogue marking and the stop request directly.
 */
using System.Collections.Generic;
using System.Linq;
using Dratalix.Ner;
using Dratalix.Ner.Core;
using Dratalix.Ner.Literature;
using Dratalix.Ner.Literature.Internal;
using Xunit;

namespace Dratalix.Tests.Ner
{
    public class LiteratureAnalyzerTests
    {
        internal const string Story = "Иван Морозов\nВесенний дождь\n\nГлава 1\n\n" +
            "Анна стояла у окна и смотрела на дорогу. Она ждала брата.\n" +
            "— Пётр, ты пришёл! — сказала Анна.\n" +
            "— Здравствуй, Анна, — ответил Пётр. Он снял шляпу и улыбнулся.\n" +
            "Вечером Пётр рассказал сестре о городе. Анна слушала его молча.\n\nГлава 2\n\n" +
            "Утром к ним пришёл доктор Кузнецов. Кузнецов был старым другом семьи.\n" +
            "— Как здоровье, Анна? — спросил Кузнецов.\n" +
            "— Спасибо, хорошо, — ответила Анна. Она улыбнулась доктору.\n" +
            "Пётр проводил Кузнецова до ворот. Кузнецов уехал, а Пётр вернулся в дом.\n";

        static AnalysisResult Run(string text, System.Action<Processor> prepare = null)
        {
            ProcessorService.Initialize();
            LiteratureAnalyzer.Initialize();
            using (Processor proc = ProcessorService.CreateSpecificProcessor(LiteratureAnalyzer.ANALYZER_NAME))
            {
                prepare?.Invoke(proc);
                return proc.Process(new SourceOfAnalysis(text), null, null);
            }
        }

        static CharacterReferent Character(AnalysisResult ar, string name)
        {
            // Single makes a test fail when no character, or more than one, carries the name.
            return ar.Entities.OfType<CharacterReferent>().Single(c => c.Names.Contains(name));
        }

        [Fact]
        public void FindsBookStructureAndCharactersOfAStory()
        {
            AnalysisResult ar = Run(Story);
            List<TextPeaceReferent> peaces = ar.Entities.OfType<TextPeaceReferent>().ToList();
            TextPeaceReferent head = peaces.Single(p => p.Kind == TextPeaceKind.Head);
            // The first line of the text is taken as the author and the second as the title.
            Assert.Equal("ИВАН МОРОЗОВ", head.GetStringValue("AUTHOR"));
            Assert.Equal("ВЕСЕННИЙ ДОЖДЬ", head.Name);
            Assert.Equal(new[] { "1", "2" }, peaces.Where(p => p.Kind == TextPeaceKind.Title && p.Typ == TextPeaceType.Chapter).Select(p => p.Number));

            // The story has three characters: a woman, her brother and a doctor.
            Assert.Equal(3, ar.Entities.OfType<CharacterReferent>().Count());
            CharacterReferent anna = Character(ar, "АННА");
            Assert.Equal(CharacterGender.Feminie, anna.Gender);
            Assert.Contains("Она", anna.Occurrence.Select(o => o.GetText()));
            CharacterReferent petr = Character(ar, "ПЁТР");
            Assert.Equal(CharacterGender.Masculine, petr.Gender);
            Assert.Contains("Он", petr.Occurrence.Select(o => o.GetText()));
            CharacterReferent kuz = Character(ar, "КУЗНЕЦОВ");
            Assert.Equal(CharacterGender.Masculine, kuz.Gender);
            Assert.Equal("доктор", kuz.GetStringValue("ATTR"));
            // Mentions are listed in text order; the attribute word is part of the first mention,
            // and the genitive form is included.
            Assert.Equal(new[] { "доктор Кузнецов", "Кузнецов", "Кузнецов", "Кузнецова", "Кузнецов" }, kuz.Occurrence.Select(o => o.GetText()));
        }

        [Fact]
        public void RomanHeadingsAndNameVariantsMergeIntoOneCharacter()
        {
            AnalysisResult ar = Run("I\n\nАнна Петрова жила в деревне. Анна каждый день ходила к реке.\n" +
                "— Доброе утро, Анна! — крикнул Пётр.\nАнна Петрова ответила соседу и пошла дальше.\n\nII\n\n" +
                "Вечером Пётр пришёл к Анне. Пётр принёс ей цветы.\n");
            Assert.Equal(new[] { "1", "2" }, ar.Entities.OfType<TextPeaceReferent>().Where(p => p.Kind == TextPeaceKind.Title).Select(p => p.Number));
            CharacterReferent anna = Character(ar, "АННА");
            Assert.Equal("ПЕТРОВА", anna.GetStringValue("LASTNAME"));
            // Full name and first name alone merge into one character; the dative form is counted,
            // but the pronoun ей is not among the mentions.
            Assert.Equal(new[] { "Анна Петрова", "Анна", "Анна", "Анна Петрова", "Анне" }, anna.Occurrence.Select(o => o.GetText()));
        }

        [Fact]
        public void ObliqueFirstMentionIsNamedInNominativeAndLinkedByPossessive()
        {
            AnalysisResult ar = Run("Глава 1\n\nУ Ивана была собака по кличке Жучка. Жучка лаяла громко.\n" +
                "Иван позвал Жучку, и собака прибежала. Его брат Степан смеялся.\n— Степан, не смейся! — сказал Иван.\n" +
                "Степан замолчал. Он ушёл домой, а Иван остался с Жучкой.\n");
            CharacterReferent ivan = Character(ar, "ИВАН");
            // The first mention is genitive, yet the first-name slot holds the nominative.
            Assert.Equal("ИВАН", ivan.GetStringValue("FIRSTNAME"));
            Assert.Equal(new[] { "Ивана", "Иван", "Иван", "Иван" }, ivan.Occurrence.Select(o => o.GetText()));
            // The possessive Его before брат links that character to the one the pronoun refers
            // to, under the link name брат.
            LinkReferent link = Character(ar, "СТЕПАН").Slots.Select(x => x.Value).OfType<LinkReferent>().Single();
            Assert.Equal("брат", link.Name);
            Assert.Same(ivan, link.GetValue("CHAR"));
        }

        [Fact]
        public void DashLinesAreDialogue()
        {
            AnalysisKit kit = new AnalysisKit(new SourceOfAnalysis("Он молчал.\n— Как здоровье? — спросил Кузнецов.\n"));
            PeaceToken.CreateReferents(new AnalyzerData() { Kit = kit }, kit.FirstToken);
            DialogItemToken.MarkDialogsByTag(kit.FirstToken);
            List<Token> toks = new List<Token>();
            for (Token t = kit.FirstToken; t != null; t = t.Next)
                toks.Add(t);
            Assert.False(DialogItemToken.IsInDialog(toks[0]));
            // Words between the opening dash and the next dash are speech; the author's words
            // after it, and the narrative line before, are not.
            Assert.True(DialogItemToken.IsInDialog(toks.Single(t => t.IsValue("ЗДОРОВЬЕ"))));
            Assert.False(DialogItemToken.IsInDialog(toks.Single(t => t.IsValue("СПРОСИЛ"))));
        }

        [Fact]
        public void NoCharactersInPlainTextAndBreakStopsTheAnalyzer()
        {
            Assert.Empty(Run("Шёл дождь. На улице было тихо и пусто.\nВетер качал деревья.\n").Entities.OfType<CharacterReferent>());
            // The processor reports progress with the analyzer's Russian name as UserState;
            // breaking at that point stops the run before any character is produced.
            AnalysisResult ar = Run(Story, proc => proc.Progress += (s, e) =>
            {
                if ((e.UserState as string) == "Литература")
                    proc.BreakProcess();
            });
            // A break sets IsBreaked and still returns a result.
            Assert.True(ar.IsBreaked);
            Assert.Empty(ar.Entities.OfType<CharacterReferent>());
        }
    }
}
