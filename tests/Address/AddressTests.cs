/*
 * Tests the address service directly against the sample index: autotest files, process items
 * stored in a stream, the text parser, default regions, reloading one object from the index file,
 * and the HTTP replacement server. The constructor sets the global index path before every test,
 * because the reload test points it at another folder and the server test switches the service to
 * a remote URI. Describe flattens a parse into one string, so local and remote results compare as
 * plain lists of strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Dratalix.Address;
using Dratalix.Address.Gui;
using Dratalix.Address.Internal;
using Xunit;

namespace Dratalix.Tests.Address
{
    /// <summary>
    /// The empty class only carries the attribute; the "Address" collection runs with no other
    /// collection in parallel, which keeps the service's global paths from being changed under a
    /// running test.
    /// </summary>
    [CollectionDefinition("Address", DisableParallelization = true)]
    public class AddressCollection
    {
    }

    [Collection("Address")]
    public class AddressTests
    {
        /// <summary>
        /// The sample index is expected in a 'gar' folder beside the test binaries; the GUI tests
        /// reuse this path.
        /// </summary>
        internal static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gar");

        public AddressTests()
        {
            Assert.True(AddressService.SetGarIndexPath(Sample));
        }

        static TextAddress Parse(string text, ProcessTextParams pars = null)
        {
            return AddressService.ProcessSingleAddressText(text, pars);
        }

        [Fact]
        public void AutotestsFromTheSampleIndex()
        {
            GarObject room = AddressService.GetObject("r1");
            GarObject street = AddressService.GetObject("a7");
            GarObject snt = AddressService.GetObject("a12");
            string path = Path.GetTempFileName();
            File.WriteAllText(path, string.Format("{0};{1};100\r\n{2};{3};100\r\n{2};{1};100\r\nг. Москва, ул. Тверская;x;100\r\nпросто текст;x;100\r\n{4};{5};100\r\n",
                room.GetFullPath(" ", true, null), room.Guid, street.GetFullPath(" ", true, null), street.Guid, snt.GetFullPath(" ", true, null), snt.Guid));
            AutotestsFile file = new AutotestsFile();
            // Open, Save and reopen checks that the file round-trips all six tests unchanged.
            file.Open(path);
            file.Save(path);
            file = new AutotestsFile();
            file.Open(path);
            Assert.Equal(6, file.Autotests.Count);
            Assert.Equal("обл. Тестовая р-н Северный г. Энск ул. Ленина д. 5 кв. 7", file.Autotests[0].Text);
            foreach (Autotest t in file.Autotests)
                t.Process();
            Assert.Equal(new[] { AutotestStatus.Ok, AutotestStatus.Ok, AutotestStatus.Error, AutotestStatus.Error, AutotestStatus.Error, AutotestStatus.Ok },
                file.Autotests.ConvertAll(t => t.Status).ToArray());
            Assert.Equal("r1", file.Autotests[0].RealObject.Id);
            Assert.Equal("a7", file.Autotests[2].RealObject.Id);
            Assert.Equal("Объект ФИАС не найден", file.Autotests[3].Message);
            Assert.Equal("Адрес вообще не выделен", file.Autotests[4].Message);
        }

        [Fact]
        public void ProcessItemStoresAndReadsBackResults()
        {
            // Both items write into one MemoryStream, and GetResult reads back from it, so each
            // item's result has to survive the other item's writes.
            using (MemoryStream str = new MemoryStream())
            {
                ProcessItem first = new ProcessItem(str) { AddressText = "123456, Россия, Энск, ул. Советская, 5, кв 7" };
                ProcessItem second = new ProcessItem(str) { AddressText = "г. Энск, ул. Лесная 3" };
                first.Process();
                second.Process();
                // The text names ул. Советская but resolves to ул. Ленина, found by its former
                // name, which gives coefficient 90 and the message checked below.
                Assert.Equal(90, first.Coef);
                Assert.Equal("RU", first.Alpha2);
                Assert.Equal("обл. Тестовая, р-н Северный, г. Энск, ул. Ленина, д. 5, кв. 7", first.GarFullpath);
                Assert.Equal(90, first.GetResult().Coef);
                // The first item is processed again after the second one wrote; both results must
                // still read back correctly.
                first.Process();
                TextAddress res = second.GetResult();
                Assert.Equal("h4", res.LastItem.Gars[0].Id);
                Assert.Equal("г. Энск, ул. Лесная, д. 3", res.GetFullPath(", "));
                res = first.GetResult();
                Assert.Equal("Найдено по прежнему наименованию", res.ErrorMessage);
                Assert.Equal("123456", res.Params[ParamType.Zip]);
                // The zip goes into Params, while the country stays as the first item, ahead of
                // city, street, building and apartment.
                Assert.Equal(new[] { AddrLevel.Country, AddrLevel.City, AddrLevel.Street, AddrLevel.Building, AddrLevel.Apartment }, res.Items.ConvertAll(i => i.Level).ToArray());
            }
        }

        [Fact]
        public void ParserNarrowsCandidatesByParentsContextAndState()
        {
            // words without types; two streets "Садовая": the house number picks the one that has it
            TextAddress res = Parse("Энск Садовая 1");
            Assert.Equal(100, res.Coef);
            // The house number '1' picks a8 out of the two Садовая streets, and only that one
            // candidate is kept.
            Assert.Equal(new[] { "a8", "h6" }, new[] { res.Items[1].Gars[0].Id, res.Items[2].Gars[0].Id });
            Assert.Single(res.Items[1].Gars);
            // Without a house number, both streets remain as candidates.
            Assert.Equal(2, Parse("ул. Садовая").LastItem.Gars.Count);
            // a number alone is found under the previous address
            ProcessTextParams pars = new ProcessTextParams() { PrevAddress = Parse("г. Энск, ул. Ленина") };
            // PrevAddress gives a bare number its context: '5' is found as house h1 under ул.
            // Ленина.
            Assert.Equal("h1", Parse("5", pars).LastItemWithGar.Gars[0].Id);
            // an expired street is found, with a message and a lower coefficient
            res = Parse("Тестовая обл., Старая ул.");
            Assert.Equal(new[] { "a1", "a5" }, res.Items.ConvertAll(i => i.Gars[0].Id).ToArray());
            Assert.Equal(90, res.Coef);
            Assert.Equal("Объект неактуален", res.ErrorMessage);
            // a house missing from the index lowers the coefficient; the street stays linked
            res = Parse("г. Энск ул. Лесная д. 99");
            Assert.Equal(90, res.Coef);
            Assert.Equal("a7", res.LastItemWithGar.Gars[0].Id);
            Assert.Equal("Не найден объект 'д. 99'", res.ErrorMessage);
            // the parent on the path follows the hierarchy named in the text
            res = Parse("мкр. Заречье, ул. Лесная");
            // GetFullPath receives res, so the path goes through мкр. Заречье as named in the
            // text.
            Assert.Equal("обл. Тестовая, р-н Северный, г. Энск, мкр. Заречье, ул. Лесная", res.LastItem.Gars[0].GetFullPath(", ", false, res));
        }

        [Fact]
        public void DefaultRegionsAndCityComeFromTheRegionsText()
        {
            // The number in the text goes to DefaultRegions, and the word resolves to the default
            // city a3.
            ProcessTextParams pars = MainForm.CreateParams("99 Энск");
            Assert.Equal(new[] { 99 }, pars.DefaultRegions.ToArray());
            Assert.Equal("a3", pars.DefaultObject.Id);
            // DefaultObject a4 lets a bare 'уч. 12' resolve to h3.
            Assert.Equal("h3", Parse("уч. 12", new ProcessTextParams() { DefaultObject = AddressService.GetObject("a4") }).LastItem.Gars[0].Id);
        }

        [Fact]
        public void ReloadObjectRereadsTheIndexFile()
        {
            // The index is copied to a temporary folder and edited there, so the sample stays
            // untouched; the next test's constructor sets the path back to the sample.
            string dir = Path.Combine(Path.GetTempPath(), "gar_reload");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(Sample, "gar.txt"), Path.Combine(dir, "gar.txt"), true);
            Assert.True(AddressService.SetGarIndexPath(dir));
            GarObject go = AddressService.GetObject("a11");
            // Only the file changes here; go keeps its old name until ReloadObject rereads it.
            File.WriteAllText(Path.Combine(dir, "gar.txt"), File.ReadAllText(Path.Combine(dir, "gar.txt")).Replace("Луговое", "Полевое"));
            Assert.True(GarHelper.ReloadObject(go));
            Assert.Equal("с. Полевое", go.ToString());
            // After the reload, parsing also finds a11 by its new name.
            Assert.Equal("a11", Parse("с. Полевое").LastItem.Gars[0].Id);
            // An id that isn't in the file gives false.
            Assert.False(GarHelper.ReloadObject(new GarObject() { Id = "a99" }));
        }

        [Fact]
        public void ReplacementServerGivesTheSameObjects()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so that the
            // server can bind that port.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            string[] texts = { "обл. Тестовая р-н Северный г. Энск ул. Ленина д. 5 кв. 7", "ул. Садовая", "г. Москва" };
            List<string> local = new List<string>();
            // The local results are taken first, while the service still parses in process.
            foreach (string t in texts)
                local.Add(AddressTestsHelper.Describe(Parse(t)));
            // With no server listening yet, SetServerUri returns false.
            Assert.False(AddressService.SetServerUri(string.Format("http://localhost:{0}/", port)));
            HttpListener server = AddressServer.Program.Start(Sample, port);
            try
            {
                Assert.True(AddressService.SetServerUri(string.Format("http://localhost:{0}/", port)));
                // The batch call through the server must give the same descriptions as the single
                // local parses.
                List<TextAddress> remote = AddressService.ProcessSingleAddressTexts(new List<string>(texts), MainForm.CreateParams("99"));
                Assert.Equal(local, remote.ConvertAll(AddressTestsHelper.Describe));
                Assert.Equal("a1", AddressService.GetChildrenObjects(null, false)[0].Id);
                Assert.Equal(3, AddressService.GetChildrenObjects("a3", false).FindAll(o => o.Level == GarLevel.Street && o.ChildrenCount > 0).Count);
                Assert.Equal(2, AddressService.GetGarStatistic().RoomCount);
                Assert.Equal("ул. Лесная", AddressService.GetObject("a7").ToString());
            }
            finally
            {
                // The server URI is cleared in finally, before the server closes, so later tests
                // don't depend on it even when an assertion fails.
                AddressService.SetServerUri(null);
                server.Close();
            }
        }
    }

    static class AddressTestsHelper
    {
        /// <summary>
        /// Joins the coefficient, the message and each item as level:guids, with guids separated by
        /// '|' and items by ','. A null message formats as empty, giving for example '100
        /// City:g1,Street:g2'.
        /// </summary>
        public static string Describe(TextAddress ta)
        {
            return string.Format("{0} {1} {2}", ta.Coef, ta.ErrorMessage, string.Join(",", ta.Items.ConvertAll(i => i.Level + ":" + string.Join("|", i.Gars.ConvertAll(g => g.Guid)))));
        }
    }
}
