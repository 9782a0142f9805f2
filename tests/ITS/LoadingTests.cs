/*
 * Feeds one engine every kind of input it loads, then checks what one index upload builds from
 * them: people, departments, contacts, links and term statistics. The inputs are a staff XML
 * (departments, people, a directory-style user, a post and a call), a CDR call log, mails with and
 * without attachments, and documents. A second test drops a file into the input folder and waits
 * for the background load and the scheduled upload to finish on their own. A separate check sets
 * TZ to see CDR times turned from UTC seconds into local time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ITS;
using ITS.Ex;
using Xunit;

namespace Dratalix.Tests.ITS
{
    [Collection("ITS")]
    public class LoadingTests
    {
        /// <summary>
        /// A format string whose {0} takes the Base64 photo; the call's caller is written with
        /// other separators than the phone it must match.
        /// </summary>
        const string Staff = @"<staff>
  <department><name>Разработка</name><extid>dev</extid></department>
  <department><name>Группа баз данных</name><extid>db</extid><parextid>dev</parextid></department>
  <person><extid>iivanov</extid><dep>db</dep><attr name='surname' val='Иванов'/><attr name='email' val='ivanov@firm.ru'/><attr name='phone' val='8 (812) 123-45-67'/><photo>{0}</photo></person>
  <person><extid>apetrova</extid><dep>dev</dep><attr name='surname' val='Петрова'/><attr name='email' val='petrova@firm.ru'/><attr name='phone' val='+7 (495) 765-43-21'/></person>
  <user><samaccountname>psidorov</samaccountname><userprincipalname>psidorov@firm.ru</userprincipalname><sn>Sidorov</sn><givenname>Petr</givenname><displayname>Сидоров Пётр Ильич</displayname><mail>sidorov@firm.ru</mail><mobile>8 916 111-22-33</mobile></user>
  <post><name>Ведущий программист</name><person>iivanov</person><dep>db</dep></post>
  <call><from>8 812 123 45 67</from><to>+7 (495) 765-43-21</to><date>2026-11-10T10:00:00</date><dur>300</dur></call>
</staff>";

        /// <summary>
        /// A header row, a type row and two calls; the second lasts 2 seconds.
        /// </summary>
        const string Cdr = "cdrRecordType,callId,dateTimeOrigination,callingPartyNumber,originalCalledPartyNumber,duration,a,b,c,pkid\n" +
            "INTEGER,INTEGER,INTEGER,VARCHAR,VARCHAR,INTEGER,VARCHAR,VARCHAR,INTEGER,VARCHAR\n" +
            "1,1,1794830400,\"88121234567\",\"89161112233\",240,x,y,0,a\n1,2,1794830500,\"89161112233\",\"84957654321\",2,x,y,0,b\n";

        static byte[] Jpeg()
        {
            // A blank 30 by 40 bitmap saved as JPEG is enough to give a person a photo.
            using (Bitmap b = new Bitmap(30, 40))
            using (MemoryStream ms = new MemoryStream())
            {
                b.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        [Fact]
        public void StaffCallsMailsAndDocumentsAreLoadedAndAnswered()
        {
            string dir = EngineTests.NewDir();
            using (Engine e = EngineTests.Open(dir))
            {
                e.LoadFile(Path.Combine(dir, "staff.xml"), Encoding.UTF8.GetBytes(string.Format(Staff, Convert.ToBase64String(Jpeg()))));
                e.LoadFile(Path.Combine(dir, "calls.csv"), Encoding.ASCII.GetBytes(Cdr));
                byte[] att = Encoding.UTF8.GetBytes("Индекс таблицы заказов и запрос к базе данных: индекс перестроен, запрос быстрее.");
                Assert.True(e.LoadMail("ivanov@firm.ru", "petrova@firm.ru", DateTime.Now, "Индекс и запрос, см. вложение", new List<string>() { "a.txt" }, new List<byte[]>() { att }));
                Assert.True(e.LoadMail("sidorov@firm.ru", "ivanov@firm.ru", DateTime.Now, "Налог и баланс за квартал, налог уплачен", null, null));
                Assert.True(e.LoadDocument("sidorov@firm.ru", DateTime.Now, "b.txt", Encoding.UTF8.GetBytes("Баланс, налог, отчет: налог рассчитан.")));
                // A document with an .exe name is refused.
                Assert.False(e.LoadDocument("sidorov@firm.ru", DateTime.Now, "b.exe", new byte[] { 1 }));
                // The test expects a machine outside a domain: the call still succeeds and only
                // logs that.
                Assert.True(e.LoadPersonsFromActiveDirectory());
                Assert.Contains(Engine.LogGetLastLines(), l => l.Contains("not in domain"));
                e.UploadIndexImm();

                Assert.Equal(3, e.GetPersons().Count);
                Person iv = e.FindPerson("ivanov@firm.ru");
                Assert.Equal("Группа баз данных", e.GetDepartments().Single(d => d.Id == iv.DepartmentId).Name);
                Assert.Equal("Ведущий программист", iv.FindAttr(PersonBase.AttrPost, false));
                Assert.NotNull(e.GetPersonPhoto(iv.Id, true));
                // The directory user is found by the digits of the mobile number without its
                // leading 8 and separators.
                Person sid = e.FindPerson("9161112233");
                Assert.Equal("Сидоров Пётр Ильич", sid.Spelling);

                // звонок из XML и из CDR (второй короче 3 секунд), письма с датой
                List<Contact> cons = e.GetContacts(new GetContactsParameters());
                Assert.Equal(2, cons.Count(c => c.IsCall));
                Assert.Equal(2, cons.Count(c => !c.IsCall));
                // The first and second person are linked both by the attachment mail and by the
                // XML call.
                PersonsLink link = e.GetPersonLinks(iv.Id).Single(l => l.Spelling2.StartsWith("Петрова"));
                Assert.True(link.MailsCount == 1 && link.CallsCount == 1);

                Assert.Contains(e.GetPersonSignificItems(iv.Id, 1, 0), i => i.Spelling == "ИНДЕКС");
                Term tax = e.GetTerms(new GetItemsParameters() { Substring = "НАЛОГ" }).First(t => t.Spelling == "НАЛОГ");
                Assert.Equal(sid.Id, e.GetTermPersons(tax.Id).OrderByDescending(p => p.Rank).First().Id);
                // The tax word appears twice in the mail and twice in the document the third
                // person sent, giving SendCount 4.
                Assert.Contains(e.GetTermsPersonsInfo(1, 0), i => i.TermId == tax.Id && i.PersonId == sid.Id && i.SendCount == 4);
                Assert.NotNull(e.GetTermsTermsInfo(1, 0));
                Assert.Equal("Сидоров Пётр Ильич", e.SearchFileExperts("q.txt", Encoding.UTF8.GetBytes("налог и баланс"))[0].Spelling);
            }
            // время в CDR - секунды UTC: в поясе +5:30 звонок в 12:00 UTC идёт в 17:30
            string tz = Environment.GetEnvironmentVariable("TZ");
            // 1794830400 seconds is 20773.5 days, so the call falls at noon UTC; ClearCachedData
            // makes the runtime read the changed zone before converting.
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            TimeZoneInfo.ClearCachedData();
            try { Assert.Equal(new DateTime(2026, 11, 16, 17, 30, 0), CDRHelper.Load(null, Encoding.ASCII.GetBytes(Cdr))[0].Date); }
            finally { Environment.SetEnvironmentVariable("TZ", tz); TimeZoneInfo.ClearCachedData(); }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileDroppedIntoInputIsLoadedAndScheduledUploadRuns()
        {
            string dir = EngineTests.NewDir();
            // A shorter tick makes the load service poll the input folder often enough for the
            // wait below.
            LoadService.TickPeriod = 200;
            EngineConfig cfg = new EngineConfig() { IndexPath = dir };
            // Listing the current hour and the hour a minute from now keeps an upload scheduled
            // even if the test runs across an hour boundary.
            cfg.Loading.UploadIndexHours = string.Format("{0};{1}", DateTime.Now.Hour, DateTime.Now.AddMinutes(1).Hour);
            cfg.Log.HideConsoleOutput = true;
            using (Engine e = new Engine())
            {
                e.Initialize(cfg, false);
                string f = Path.Combine(cfg.InputPath, "mail.xml");
                File.WriteAllText(f, "<load><person><attr name='email' val='a@firm.ru'/></person>" +
                    "<communication><from>a@firm.ru</from><text>бюджет бюджет отдела</text></communication></load>");
                File.SetLastWriteTime(f, DateTime.Now.AddSeconds(-5));
                // Waits, about ten seconds at most, until the file is taken away, terms exist and
                // no mails are pending, meaning the load and the scheduled upload have both run.
                for (int i = 0; i < 100 && (File.Exists(f) || e.GetInfo().TermsCount == 0 || e.GetInfo().CommunicationsLoadCount > 0); i++)
                    Thread.Sleep(100);
                Assert.False(File.Exists(f));
                Assert.Single(e.GetPersons());
                Assert.Equal(0, e.GetInfo().CommunicationsLoadCount);
                // The word appears twice in the one text, so its TotalCount is 2.
                Assert.Contains(e.GetTerms(null), t => t.Spelling == "БЮДЖЕТ" && t.TotalCount == 2);
            }
            Directory.Delete(dir, true);
        }
    }
}
