/*
 * Checks CsvWrapper on small files written to temp paths: encoding detection, header handling,
 * quoting, and the recognised address layouts with their derived values. Open writes the text in
 * the given encoding and opens it, and each test disposes the wrapper through using.
 */
using System.IO;
using System.Text;
using Dratalix.Address.Internal;
using Xunit;

namespace Dratalix.Tests.Sdk
{
    public class CsvWrapperTests
    {
        static CsvWrapper Open(string text, Encoding enc)
        {
            string path = Path.GetTempFileName();
            // UTF8Encoding(false) writes no byte order mark, so the UTF-8 file has to be told
            // apart from the 1251 one by its content alone.
            File.WriteAllText(path, text, enc);
            var csv = new CsvWrapper();
            csv.Open(path);
            return csv;
        }

        [Fact]
        public void DetectsUtf8AndWindows1251()
        {
            const string text = "Город;Улица\nМосква;Тверская\n";
            foreach (var enc in new[] { new UTF8Encoding(false), Encoding.GetEncoding(1251) })
                using (var csv = Open(text, enc))
                {
                    Assert.Equal(new[] { "Город", "Улица" }, csv.Fields);
                    Assert.True(csv.ReadNext());
                    Assert.Equal("Москва", csv.GetVal("Город"));
                    Assert.Equal("Тверская", csv.GetVal("Улица"));
                    // After the only data row is read, Percent reaches 100 and a further ReadNext
                    // returns false.
                    Assert.Equal(100, csv.Percent);
                    Assert.False(csv.ReadNext());
                }
        }

        [Fact]
        public void EmptyHeaderCellKeepsLaterValuesUnderTheirNames()
        {
            using (var csv = Open("Город;;Улица;\nМосква;1;Тверская\n", new UTF8Encoding(false)))
            {
                // The empty middle header is kept as "" so the second name stays in the third
                // column, while the empty cell after the last ';' adds no field.
                Assert.Equal(new[] { "Город", "", "Улица" }, csv.Fields);
                Assert.True(csv.ReadNext());
                Assert.Equal("Тверская", csv.GetVal("Улица"));
            }
        }

        [Fact]
        public void QuotedValuesKeepDelimitersQuotesAndLineBreaks()
        {
            // The header repeats A, and Record["A"] gives the first column's value; the line break
            // inside the quoted B value comes back as \r\n in both the value and Line.
            using (var csv = Open("A;B;A\n\"x;y\";\"he said \"\"hi\"\"\nnext\";dup\n", new UTF8Encoding(false)))
            {
                Assert.True(csv.ReadNext());
                Assert.Equal("x;y", csv.Record["A"]);
                Assert.Equal("he said \"hi\"\r\nnext", csv.Record["B"]);
                Assert.Equal("\"x;y\";\"he said \"\"hi\"\"\r\nnext\";dup", csv.Line);
            }
        }

        [Fact]
        public void DetectsOsmLayoutAndBuildsAddressAndPolygonCentre()
        {
            string text = "A_PSTCD\tADDR_CITY\tA_STRT\tA_HSNMBR\tWKT\n" +
                "101000\tМосква\tТверская\t1\tPOLYGON((37.5 55.5, 37.7 55.5, 37.7 55.7, 37.5 55.7))\n";
            using (var csv = Open(text, new UTF8Encoding(false)))
            {
                // The tab-separated OSM columns are detected, and the address joins postcode,
                // city, street and house with ", ". The polygon spans x 37.5 to 37.7 and y 55.5 to
                // 55.7, so its centre is 55.6 37.6 with y first, and OsmAGps gives each range as
                // min-max.
                Assert.Equal(CsvType.OSM, csv.Typ);
                Assert.True(csv.ReadNext());
                Assert.Equal("101000, Москва, Тверская, 1", csv.OsmAddress);
                Assert.Equal("55.6 37.6", csv.OsmGps);
                Assert.Equal("55.5-55.7 37.5-37.7", csv.OsmAGps);
            }
        }

        [Fact]
        public void BuildsAOneAddressFromComponents()
        {
            using (var csv = Open("ID;A1;A2;A3;A8;A9\n1;Россия;Тверской;Москва;Тверская;1\n", Encoding.GetEncoding(1251)))
            {
                // The A-numbered columns mark the A_one layout; the expected address joins A1, A2,
                // A3, A8 and A9, with a word added after A2.
                Assert.Equal(CsvType.A_one, csv.Typ);
                Assert.True(csv.ReadNext());
                Assert.Equal("Россия, Тверской РАЙОН, Москва, Тверская, 1", csv.GetSpecValue());
            }
            using (var csv = Open("ID;A79;A94\n1;адрес один;адрес два\n", new UTF8Encoding(false)))
            {
                // With only A79 and A94 the layout is A_multi: GetSpecValues returns each address
                // and GetSpecValue gives null.
                Assert.Equal(CsvType.A_multi, csv.Typ);
                Assert.True(csv.ReadNext());
                Assert.Equal(new[] { "адрес один", "адрес два" }, csv.GetSpecValues());
                Assert.Null(csv.GetSpecValue());
            }
        }
    }
}
