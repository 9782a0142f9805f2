/*
 * Builds a small expert index from three people and six mails, then checks two things: uploading
 * moves pending mails into the index, and a subject query ranks its writer first. It then reopens
 * the folder to check that everything persisted. NewDir and Open are shared with the other ITS
 * tests, and the Collection attribute keeps all of them from running in parallel.
 */
using System;
using System.IO;
using System.Linq;
using ITS;
using ITS.Ex;
using ITS.Load;
using Xunit;

namespace Dratalix.Tests.ITS
{
    [Collection("ITS")]
    public class EngineTests
    {
        internal static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "its_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static Engine Open(string dir)
        {
            // Every engine in these tests uses the nonzero significance option and keeps its log
            // off the console.
            EngineConfig cfg = new EngineConfig() { IndexPath = dir };
            cfg.Loading.NonzeroSignificAlgorithm = true;
            cfg.Log.HideConsoleOutput = true;
            Engine e = new Engine();
            e.Initialize(cfg, false);
            return e;
        }

        static void AddPerson(Engine e, string surname, string mail)
        {
            PersonLoad p = new PersonLoad();
            p.AddAttr(PersonBase.AttrSurname, surname);
            p.AddAttr(PersonBase.AttrEmail, mail);
            Assert.True(e.LoadPerson(p) > 0);
        }

        static void Mail(Engine e, string from, string to, string text)
        {
            // Texts is filled through a collection initializer, so each call loads one mail with a
            // single text dated now.
            Assert.True(e.LoadCommunication(new CommunicationLoad() { From = from, To = to, Date = DateTime.Now, Texts = { text } }));
        }

        [Fact]
        public void TrainedIndexRanksTheWriterOfTheSubjectAndReopens()
        {
            string dir = NewDir();
            using (Engine e = Open(dir))
            {
                AddPerson(e, "Иванов", "ivanov@firm.ru");
                AddPerson(e, "Петрова", "petrova@firm.ru");
                AddPerson(e, "Сидоров", "sidorov@firm.ru");
                // Each person writes two mails on one subject, so each subject's words point to a
                // single writer.
                Mail(e, "ivanov@firm.ru", "petrova@firm.ru", "Проект: база данных, таблица заказов и индекс; запрос к базе данных быстрее.");
                Mail(e, "ivanov@firm.ru", "sidorov@firm.ru", "Проект: запрос медленный, нужен индекс; таблица и база данных проверены.");
                Mail(e, "petrova@firm.ru", "ivanov@firm.ru", "Проект: команда сыграла матч, тренер доволен, футбол по субботам.");
                Mail(e, "petrova@firm.ru", "sidorov@firm.ru", "Проект: футбол в субботу, тренер собирает команда на матч.");
                Mail(e, "sidorov@firm.ru", "petrova@firm.ru", "Проект: налог рассчитан, баланс сведён, отчет отправлен.");
                Mail(e, "sidorov@firm.ru", "ivanov@firm.ru", "Проект: отчет, налог и баланс сдаются в пятницу.");
                Assert.Equal(6, e.GetInfo().CommunicationsLoadCount);
                // Uploading indexes the six pending mails: the pending count falls to zero while
                // six contacts and person links appear.
                e.UploadIndexImm();
                Info info = e.GetInfo();
                Assert.Equal(0, info.CommunicationsLoadCount);
                Assert.True(info.TermsCount > 10 && info.ContactsCount == 6 && info.PersonsLinksCount > 0);

                SearchExpertsResultEx res = e.SearchExpertsEx("Футбольный матч: команда и тренер", null);
                Assert.Equal("Петрова", res.Experts[0].Spelling);
                Assert.Contains(res.Experts[0].Items, i => i.Item.Spelling == "ТРЕНЕР" && i.Coef > 0);
                // An empty query yields null rather than an empty list.
                Assert.Null(e.SearchExperts(""));
            }
            using (Engine e = Open(dir))
            {
                // The second engine on the same folder reads back the people, their terms and the
                // term statistics written by the first.
                Assert.Equal(new[] { "Иванов", "Петрова", "Сидоров" }, e.GetPersons().Select(p => p.Spelling).OrderBy(s => s));
                Assert.True(e.GetPersons().All(p => p.TermsCount > 0));
                Assert.Contains(e.GetTerms(new GetItemsParameters()), t => t.Spelling == "НАЛОГ" && t.PersonsCount == 1 && t.Signific > 0);
                // The tax words appear only in the third person's mails, so the reopened index
                // still ranks that person first.
                Assert.Equal("Сидоров", e.SearchExperts("налог и баланс")[0].Spelling);
            }
            Directory.Delete(dir, true);
        }
    }
}
