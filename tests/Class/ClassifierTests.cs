/*
 * Exercises the classifier engine end to end on two rubrics of three texts each: training,
 * classifying, reopening the index from disk, clearing it, saving the config, the second-stage
 * index, the query-string web helper and the CSV reader. Each test instance gets its own temporary
 * folder named by a new GUID, and Dispose deletes it, so tests never see each other's indexes.
 * Open initialises the engine service and then opens a classifier on a folder. Train adds the
 * Sport and Economy texts and commits, and the desktop tests reuse it to build their index. The
 * two check sentences share words with their own rubric's texts, so the expected winner follows
 * from the training set.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using CLASS;
using CLASS.Internal;
using Xunit;

namespace Dratalix.Tests.Class
{
    /// <summary>
    /// The CLASS classifier (008) over the ITS engine: training, classification, the index on disk, the web helper.
    /// </summary>
    public class ClassifierTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets a fresh folder name.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "class_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Delete errors are swallowed so that a locked or absent folder doesn't fail a test
            // that passed.
            try { Directory.Delete(m_Dir, true); } catch { }
        }

        internal static readonly string[] Sport = {
            "Футбол: команда забила гол, вратарь пропустил мяч, матч на стадионе выиграл клуб.",
            "Хоккей: клуб выиграл матч, вратарь отбил шайбу, команда забила гол в овертайме.",
            "Теннис и футбол: спортсмен выиграл матч, команда тренера готовится к чемпионату.",
        };
        internal static readonly string[] Economy = {
            "Банк поднял ставку по кредиту, курс рубля упал, инфляция растёт, бюджет в дефиците.",
            "Биржа: акции банка подешевели, инвесторы ждут решения по ставке и курсу рубля.",
            "Кредит и ипотека дорожают: банк повысил ставку, инфляция съедает бюджет семей.",
        };
        const string SportText = "Вратарь команды пропустил гол, но клуб выиграл матч.";
        const string EconomyText = "Курс рубля и ставка банка: инфляция ударила по бюджету.";

        static IClassificator Open(string dir)
        {
            // Called on every Open, including repeated opens within a single test.
            EngineService.Initialize();
            IClassificator cl = EngineService.CreateClassificator();
            cl.Open(dir);
            return cl;
        }

        internal static IClassificator Train(string dir)
        {
            IClassificator cl = Open(dir);
            foreach (string t in Sport)
                cl.AddText("Спорт", t);
            foreach (string t in Economy)
                cl.AddText("Экономика", t);
            // Commit ends training; every classification check runs only after it.
            cl.Commit();
            return cl;
        }

        [Fact]
        public void TrainsClassifiesReopensAndClears()
        {
            using (IClassificator cl = Train(m_Dir))
            {
                Assert.Equal(new[] { "Спорт", "Экономика" }, cl.GetRubrics().Select(r => r.Name).OrderBy(n => n));
                // Passing true asks for detail: the winner's Items must not be empty, and its rank
                // must beat the runner-up, or 0 when only one rubric matches.
                var res = cl.Classify(SportText, true);
                Assert.Equal("Спорт", res[0].Name);
                Assert.True(res[0].Rank > (res.Count > 1 ? res[1].Rank : 0));
                Assert.NotEmpty(res[0].Items);
                Assert.Equal("Экономика", cl.Classify(EconomyText, false)[0].Name);
            }
            // A new classifier on the same folder must still classify, proving that the index is
            // persisted; ClearAll then empties both the rubrics and the results.
            using (IClassificator cl = Open(m_Dir))
            {
                Assert.Equal("Спорт", cl.Classify(SportText, false)[0].Name);
                cl.ClearAll();
                Assert.Empty(cl.GetRubrics());
                Assert.Empty(cl.Classify(SportText, false));
            }
        }

        [Fact]
        public void ConfigIsSavedWithTheIndexAndLoaded()
        {
            using (IClassificator cl = Open(m_Dir))
            {
                // After reopening, the rubric reports the first number as MinTP and the third as
                // Lev.
                cl.AddRubric("Спорт", 2.5, 1, 0.5);
                cl.Config.CoefTP = 0.7F;
                cl.Config.PercentFirstSecond = 50;
                cl.Config.SecIndexCoef = 3;
                cl.Config.BigrammMorphcontrol = true;
                // Config.Save writes the settings with the index, and the second Open reads them
                // back.
                cl.Config.Save();
            }
            using (IClassificator cl = Open(m_Dir))
            {
                Assert.Equal(0.7F, cl.Config.CoefTP);
                Assert.Equal(50F, cl.Config.PercentFirstSecond);
                Assert.Equal(3, cl.Config.SecIndexCoef);
                Assert.True(cl.Config.BigrammMorphcontrol);
                RubricInfo sport = cl.GetRubrics().Single(r => r.Name == "Спорт");
                Assert.Equal(2.5, sport.MinTP);
                Assert.Equal(0.5, sport.Lev);
            }
        }

        [Fact]
        public void SecondStageTrainsOnTheIndex()
        {
            using (IClassificator cl = Train(m_Dir))
            {
                IClassificatorSec sec = (IClassificatorSec)cl;
                sec.AddTextSec("Спорт", SportText);
                sec.CommitSec();
                Assert.False(File.Exists(Path.Combine(m_Dir, "neuro.dat")));  // SecIndexCoef is not set
                // Once SecIndexCoef 3 is saved, the second stage is cleared, retrained on all six
                // texts and committed, and now neuro.dat is written.
                cl.Config.SecIndexCoef = 3;
                cl.Config.Save();
                sec.ClearSec();
                foreach (string t in Sport)
                    sec.AddTextSec("Спорт", t);
                foreach (string t in Economy)
                    sec.AddTextSec("Экономика", t);
                sec.CommitSec();
                Assert.True(File.Exists(Path.Combine(m_Dir, "neuro.dat")));
            }
            using (IClassificator cl = Open(m_Dir))
            {
                IClassificatorSec sec = (IClassificatorSec)cl;
                Assert.Equal("Спорт", sec.ClassifySec(SportText)[0].Name);
                Assert.Equal("Экономика", sec.ClassifySec(EconomyText)[0].Name);
                string csv = Path.Combine(m_Dir, "sec.csv");
                // The export is read as UTF-8 and must start with its header cells.
                sec.ExportSec(csv);
                Assert.StartsWith("Рубрика;Тип;", File.ReadAllText(csv, Encoding.UTF8));
            }
        }

        /// <summary>
        /// Splits the query on '&amp;' and each pair at its first '=', with no URL decoding, so
        /// values may hold Cyrillic, spaces and further '=' but no '&amp;'. A pair without '='
        /// makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        static string Call(string query, Stream body = null)
        {
            NameValueCollection pars = new NameValueCollection();
            foreach (string p in query.Split('&'))
                pars.Add(p.Substring(0, p.IndexOf('=')), p.Substring(p.IndexOf('=') + 1));
            return WebHelper.Process(pars, body);
        }

        [Fact]
        public void WebHelperServesTheCommands()
        {
            string all = Path.Combine(m_Dir, "all");
            Directory.CreateDirectory(all);
            // A 'name' parameter picks an index in a subfolder of 'all', as the 'sub' check below
            // shows.
            WebHelper.Initialize(Open(Path.Combine(m_Dir, "main")), all);
            try
            {
                foreach (string t in Sport)
                    Assert.DoesNotContain("<error>", Call("command=add&rubric=Спорт&text=" + t));
                foreach (string t in Economy)
                    Call("command=ADD&rubric=Экономика&text=" + t);
                Call("command=COMMIT");
                string xml = Call("command=CLASSIFY&text=" + SportText);
                Assert.Matches("<result version=\"1.2\">\\s*<command>CLASSIFY</command>\\s*<text length=\"\\d+\">[^<]+</text>\\s*<rubric rank=\"[0-9.]+\">Спорт</rubric>", xml);
                string json = Call("command=classify&out=json&text=" + EconomyText);
                Assert.Matches("\"rubrics\" : \\[\\s*\\{ \"rank\":\"[0-9.]+\", \"rubric\":\"Экономика\" \\}", json);
                // OutJson is static; it is set back to false so that the following responses are
                // XML, as the checks expect.
                WebHelper.OutJson = false;
                // a posted file is classified by its text
                string posted = Call("command=classify&filename=x.txt", new MemoryStream(Encoding.UTF8.GetBytes(SportText)));
                Assert.Contains("\">Спорт</rubric>", posted);
                Assert.Contains("<error>Parameter 'command' not found</error>", Call("text=abc"));
                Assert.Contains("<error>Parameter 'Rubric' not defined</error>", Call("command=ADD&text=abcdefghijkl"));
                Assert.Contains("<error>Text not found</error>", Call("command=CLASSIFY&rubric=x"));
                // A name of '..' is refused, while 'sub' creates its folder under 'all'.
                Assert.Contains("<error>Can't open index '..'</error>", Call("command=COMMIT&name=.."));
                Assert.DoesNotContain("<error>", Call("command=COMMIT&name=sub"));
                Assert.True(Directory.Exists(Path.Combine(all, "sub")));
                Call("command=CLEAR");
                Assert.DoesNotContain("<rubric ", Call("command=CLASSIFY&text=" + SportText));
                // STOP returns null and raises the static Stop flag; finally resets both flags and
                // deinitialises the helper so that later tests start fresh.
                Assert.Null(Call("command=STOP"));
                Assert.True(WebHelper.Stop);
            }
            finally
            {
                WebHelper.Stop = false;
                WebHelper.OutJson = false;
                WebHelper.Deinizialize();
            }
        }

        [Fact]
        public void CsvReaderReadsQuotedLinesAndTheLastLineWithoutBreak()
        {
            Directory.CreateDirectory(m_Dir);
            string file = Path.Combine(m_Dir, "t.csv");
            // Encoded in code page 1251. The reader must strip the quotes, skip the empty line and
            // the line with an empty text, and read the last line even though it has no line
            // break.
            File.WriteAllBytes(file, Encoding.GetEncoding(1251).GetBytes("\"Спорт\";\"матч и гол\"\r\n\r\nбез текста;\r\nЭкономика;курс рубля"));
            using (CsvReader r = new CsvReader(file))
            {
                Assert.True(r.Read());
                Assert.Equal("Спорт", r.Rubric);
                Assert.Equal("матч и гол", r.Text);
                Assert.True(r.Read());
                Assert.Equal("Экономика", r.Rubric);
                Assert.Equal("курс рубля", r.Text);
                // The line has no third field, and the expected percent is 100.
                Assert.Equal(100, r.Percent);
                Assert.False(r.Read());
            }
        }
    }
}
