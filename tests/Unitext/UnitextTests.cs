/*
 * Exercises the document model end to end on generated inputs. A Word file built from raw
 * WordprocessingML carries a merged table, a numbered list and a bold run. A generated PDF yields
 * word rectangles and a hyphenated line break. CSV, HTML and plain-text byte arrays cover format
 * detection and text extraction. Plain text is taken with positions set, so styled fragments can
 * be matched by character offset, and the XML round trip compares both the text and the
 * re-serialised XML.
 */
using System.IO;
using System.Text;
using System.Xml;
using Dratalix.Unitext;
using Dratalix.Util;
using Xunit;

namespace Dratalix.Tests.Unitext
{
    public class UnitextTests
    {
        /// <summary>
        /// The using block disposes the writer before ToString, so all output is flushed into the
        /// builder first.
        /// </summary>
        static string Xml(UnitextDocument doc)
        {
            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb))
                doc.GetXml(w);
            return sb.ToString();
        }

        /// <summary>
        /// SetPositions is on so that offsets in this string line up with the BeginChar and EndChar
        /// of styled fragments.
        /// </summary>
        static string Text(UnitextDocument doc)
        {
            var sb = new StringBuilder();
            doc.GetPlaintext(sb, new GetPlaintextParam() { SetPositions = true });
            return sb.ToString();
        }

        [Fact]
        public void DocxWithMergedCellsListAndStylesRoundTripsThroughXml()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            // Paragraph properties that make a paragraph item level 0 of numbering 1; they are
            // spliced in by replacing the opening w:p tag of a sample paragraph.
            string numPr = "<w:pPr><w:numPr><w:ilvl w:val=\"0\"/><w:numId w:val=\"1\"/></w:numPr></w:pPr>";
            // Table layout: row 0 is one cell spanning two grid columns, and column 0 of rows 1
            // and 2 is vertically merged, with the continuing cell holding an empty paragraph.
            Samples.Docx(path, Samples.P("Plain") +
                "<w:p><w:r><w:rPr><w:b/></w:rPr><w:t>Bold</w:t></w:r><w:r><w:t xml:space=\"preserve\"> tail</w:t></w:r></w:p>" +
                "<w:tbl><w:tr><w:tc><w:tcPr><w:gridSpan w:val=\"2\"/></w:tcPr>" + Samples.P("wide") + "</w:tc></w:tr>" +
                "<w:tr><w:tc><w:tcPr><w:vMerge w:val=\"restart\"/></w:tcPr>" + Samples.P("tall") + "</w:tc><w:tc>" + Samples.P("b") + "</w:tc></w:tr>" +
                "<w:tr><w:tc><w:tcPr><w:vMerge/></w:tcPr>" + Samples.P("") + "</w:tc><w:tc>" + Samples.P("c") + "</w:tc></w:tr></w:tbl>" +
                Samples.P("one").Replace("<w:p>", "<w:p>" + numPr) + Samples.P("two").Replace("<w:p>", "<w:p>" + numPr),
                "<w:abstractNum w:abstractNumId=\"0\"><w:lvl w:ilvl=\"0\"><w:numFmt w:val=\"decimal\"/><w:lvlText w:val=\"%1.\"/></w:lvl></w:abstractNum>" +
                "<w:num w:numId=\"1\"><w:abstractNumId w:val=\"0\"/></w:num>");
            var doc = UnitextService.CreateDocument(path, null, new CreateDocumentParam() { LoadDocumentStructure = true });
            Assert.Null(doc.ErrorMessage);
            Assert.Equal(FileFormat.Docx, doc.SourceFormat);
            string text = Text(doc);
            // Trace: the spanned row gives "wide" plus one tab for the covered column, and the
            // merged continuation cell is empty before the tab, giving "\tc".
            Assert.Equal("Plain\r\nBold tail\r\nwide\t\r\ntall\tb\r\n\tc\r\n1. one\r\n2. two\r\n", text);
            var tab = (UnitextTable)((UnitextContainer)doc.Content).Children.Find(x => x is UnitextTable);
            // A merged area is one cell object, returned for every grid position it covers.
            Assert.Same(tab.GetCell(0, 0), tab.GetCell(0, 1));
            Assert.Same(tab.GetCell(1, 0), tab.GetCell(2, 0));
            Assert.Equal("c", tab.GetCell(2, 1).Content.GetPlaintextString());
            // the bold run has its own inline fragment, found by its position
            var frag = doc.Content.GetStyledFragment(text.IndexOf("Bold"));
            Assert.Equal(UnitextStyledFragmentType.Inline, frag.Typ);
            Assert.Equal("font-weight:bold;", frag.Style.GetCss());
            // EndChar is inclusive, hence the +1 in the length.
            Assert.Equal("Bold", text.Substring(frag.BeginChar, frag.EndChar + 1 - frag.BeginChar));

            var xml = new XmlDocument();
            xml.LoadXml(Xml(doc));
            var copy = new UnitextDocument();
            copy.FromXml(xml.DocumentElement);
            Assert.Equal(text, Text(copy));
            // Equal XML shows that FromXml restores everything GetXml writes.
            Assert.Equal(Xml(doc), Xml(copy));
        }

        [Fact]
        public void PdfGivesPageWordBoxesLinkedToTextAndJoinsHyphensOnlyWhenCorrecting()
        {
            byte[] pdf = Samples.Pdf("Hello world", "hyphen-", "ated end");
            // ChooseAll turns on every correction, among them joining "hyphen-" with the next
            // line.
            var doc = UnitextService.CreateDocument("a.pdf", pdf, new CreateDocumentParam() { CorrectParams = new CorrectDocumentParam() { ChooseAll = true } });
            Assert.Equal(FileFormat.Pdf, doc.SourceFormat);
            var page = Assert.Single(doc.Pages);
            Assert.Equal(612, page.Width);
            // One rectangle per word: Hello, world, hyphen-, ated, end.
            Assert.Equal(5, page.Rects.Count);
            var world = page.Rects[1];
            Assert.Equal("world", world.Text);
            Assert.Equal(1, world.LineNumber);
            // Top below Bottom means y grows down the page.
            Assert.True(world.Top < world.Bottom && world.Bottom < 100 && world.Left > 72);
            Assert.Equal("Hello world\r\nhyphenated end\r\n", Text(doc));
            var first = (UnitextPlaintext)((UnitextContainer)doc.Content).Children[0];
            // Text and layout share objects: the second layout entry of the first paragraph is the
            // same rectangle as on the page.
            Assert.Same(world, first.Layout[1]);
            Assert.Same(page, world.Page);

            doc = UnitextService.CreateDocument("a.pdf", pdf, new CreateDocumentParam() { CorrectParams = new CorrectDocumentParam() { ChooseAll = false } });
            // Without corrections, the hyphen and the line break stay.
            Assert.Equal("Hello world\r\nhyphen-\r\nated end\r\n", Text(doc));
        }

        [Fact]
        public void TextFormatsAreDetectedAndExtracted()
        {
            // Code page 1251 bytes; the quoted second field holds both the separator and a CRLF.
            byte[] csv = Encoding.GetEncoding(1251).GetBytes("Имя;Город\r\nИван;\"Москва;\r\nЦентр\"\r\n");
            Assert.Equal(FileFormat.CsvWin, FileFormatsHelper.AnalizeFileFormat("a.csv", csv));
            // The same file name with UTF-8 bytes gives Csv, so detection looks at the content,
            // not only the extension.
            Assert.Equal(FileFormat.Csv, FileFormatsHelper.AnalizeFileFormat("a.csv", Encoding.UTF8.GetBytes("a;b")));
            var tab = (UnitextTable)((UnitextContainer)UnitextService.CreateDocument("a.csv", csv, null).Content).Children[0];
            // Two rows despite three CRLFs, because the quoted CRLF stays inside the cell.
            Assert.Equal(2, tab.RowsCount);
            Assert.Equal("Москва;\r\nЦентр", tab.GetCell(1, 1).Content.GetPlaintextString());

            byte[] html = Encoding.UTF8.GetBytes("<html><head><title>T</title><script>x()</script></head><body><h1>Заголовок</h1><p>Текст &amp; <a href='u'>ссылка</a></p>" +
                "<table><tr><td>a</td><td>b</td></tr></table><ul><li>один</li><li>два</li></ul></body></html>");
            // Title and script are dropped, the entity is decoded, cells are tab-separated, list
            // items get a bullet, and no trailing CRLF follows.
            Assert.Equal("Заголовок\r\nТекст & ссылка\r\na\tb\r\n• один\r\n• два", TextHelper.ExtractText("p.html", html, true));
            // The trailing CRLF of the source is not kept.
            Assert.Equal("строка 1\r\nстрока 2", TextHelper.ExtractText("a.txt", Encoding.GetEncoding(1251).GetBytes("строка 1\r\nстрока 2\r\n"), true));
            // These few bytes under a .doc name give null rather than text.
            Assert.Null(TextHelper.ExtractText("a.doc", new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0, 0 }, true));
        }
    }
}
