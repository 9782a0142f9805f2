/*
 * Drives the site's controllers directly against a classifier trained into a fresh temporary
 * folder. The controllers find the classifier, the site folder and the session through static
 * members, so the constructor sets all three before any controller is built. Dispose undoes them,
 * including the language switch and the background test run. Visitor gives each request context
 * its own session store, so a test can swap HttpContext.Current to check that one visitor's upload
 * stays hidden from another.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using CLASS;
using CLASS.Controllers;
using Xunit;

namespace Dratalix.Tests.Class
{
    /// <summary>
    /// The web site (009): its controllers over the classifier that the application class holds.
    /// </summary>
    public class WebSiteTests : IDisposable
    {
        /// <summary>
        /// A Guid keeps each test's index and uploads apart from every other test's.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "classweb_" + Guid.NewGuid().ToString("N"));

        public WebSiteTests()
        {
            MvcApplication.Engine = ClassifierTests.Train(Path.Combine(m_Dir, "Index"));
            MvcApplication.AppPath = m_Dir;
            HttpContext.Current = Visitor("1");
        }

        /// <summary>A visitor's request with its own session, which keeps an upload's text for the next page</summary>
        static HttpContext Visitor(string sessionId)
        {
            var ctx = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            // A new item collection per call means two visitors share no session values.
            SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer(sessionId, new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return ctx;
        }

        public void Dispose()
        {
            TestController.Stop();
            MvcApplication.Engine.Dispose();
            MvcApplication.Engine = null;
            MvcApplication.Eng = false;
            try { Directory.Delete(m_Dir, true); } catch { }
        }

        /// <summary>
        /// An in-memory upload: it reports the given name and byte count, and SaveAs writes the
        /// bytes to whatever path the controller chooses.
        /// </summary>
        class PostedFile : HttpPostedFileBase
        {
            readonly string m_Name;
            readonly byte[] m_Data;
            public PostedFile(string name, byte[] data) { m_Name = name; m_Data = data; }
            public override string FileName { get { return m_Name; } }
            public override int ContentLength { get { return m_Data.Length; } }
            public override void SaveAs(string filename) { File.WriteAllBytes(filename, m_Data); }
        }

        [Fact]
        public void HomeClassifiesTextsAndUploadsAndSwitchesLanguage()
        {
            var res = (ViewResult)new HomeController().Analyze("Вратарь пропустил гол, но клуб выиграл матч.");
            Assert.Matches("<tr><th>Ранг</th>.*\\s*<tr><td>[0-9.]+</td><td>Спорт</td>", (string)res.ViewData["Result"]);
            Assert.Contains("<td>МАТЧ</td>", (string)res.ViewData["Detail"]);
            Assert.Contains("<td>Экономика</td>", ((ContentResult)new HomeController().AnalyzeMin("Курс рубля и ставка банка")).Content);

            // an uploaded file is classified by its text, for its visitor alone; an empty one returns to Index with its message
            // a file named like one of the site's is not written over it
            File.WriteAllText(Path.Combine(m_Dir, "Web.config"), "<configuration/>");
            var up = (RedirectToRouteResult)new HomeController().FileUpload(new PostedFile("Web.config", System.Text.Encoding.UTF8.GetBytes("Банк поднял ставку, курс рубля упал.")));
            Assert.Equal("Analyze", up.RouteValues["action"]);
            Assert.Equal("<configuration/>", File.ReadAllText(Path.Combine(m_Dir, "Web.config")));
            // GetFiles lists only top-level files, so the Index folder is not counted: the upload
            // left nothing beside the site's own file.
            Assert.Single(Directory.GetFiles(m_Dir));
            HttpContext uploader = HttpContext.Current;
            HttpContext.Current = Visitor("2");
            Assert.StartsWith("По данным компании", (string)((ViewResult)new HomeController().Index()).ViewData["Text"]);
            HttpContext.Current = uploader;
            // With no text, Analyze falls back to what the upload stored in this visitor's
            // session.
            Assert.Contains("<td>Экономика</td>", (string)((ViewResult)new HomeController().Analyze(null)).ViewData["Result"]);
            up = (RedirectToRouteResult)new HomeController().FileUpload(new PostedFile("e.txt", new byte[0]));
            Assert.Equal("Index", up.RouteValues["action"]);
            Assert.Equal("Не удалось извлечь текст из файла e.txt", ((ViewResult)new HomeController().Index()).ViewData["Text"]);

            Assert.Matches("<td>Спорт</td><td style=\"text-align:right\">\\d+</td>", (string)((ViewResult)new RubricsController().Index()).ViewData["html"]);
            // The switch changes the static Title and the rubric headings for all later requests,
            // hence the reset in Dispose.
            new LangController().Eng();
            Assert.Equal("Classification demo, version", HomeController.Title);
            Assert.Contains("<th>Category</th>", (string)((ViewResult)new RubricsController().Index()).ViewData["html"]);
        }

        [Fact]
        public void TestRunsACsvInTheBackground()
        {
            // Lines are rubric;text. Five rows are expected, so the Sport list gives three; the
            // last line is labelled economy but holds sport text, the one miss the test expects.
            string csv = "Спорт;" + string.Join("\r\nСпорт;", ClassifierTests.Sport) + "\r\nЭкономика;Курс рубля; ставка банка растут.\r\nЭкономика;Вратарь забил гол в матче.";
            new TestController().Load(new PostedFile("t.csv", System.Text.Encoding.UTF8.GetBytes(csv)));
            // Load returns at once; the test polls every 100 ms, about ten seconds at most, until
            // LoadingPercent turns negative.
            for (int i = 0; i < 100 && TestController.LoadingPercent >= 0; i++)
                Thread.Sleep(100);
            var view = (ViewResult)new TestController().Index();
            Assert.Equal(5, view.ViewData["count"]);
            Assert.Contains("<p>Правильная рубрика на 1-й позиции: 4 (80%)</p>", (string)view.ViewData["stat"]);
            // Two economy rows with one miss give 50% and one error; \w+ accepts any rubric the
            // miss went to.
            Assert.Matches("<td rowspan=\"2\" style=\"vertical-align:top\">Экономика</td><td>\\w+</td><td>50%</td><td>1</td>", (string)view.ViewData["errstat"]);
        }
    }
}
