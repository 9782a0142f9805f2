/*
 * Builds minimal Office Open XML packages and a PDF as raw strings, for tests that need input
 * files without Office. Xlsx and Docx assemble part names and XML texts as alternating pairs and
 * pass them to Zip, which writes each pair as a UTF-8 entry without a byte order mark. Ct and Rels
 * supply the content types and relationship parts that both packages need.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Dratalix.Tests.Unitext
{
    /// <summary>
    /// Small xlsx, docx and pdf files made in code for the tests
    /// </summary>
    static class Samples
    {
        /// <summary>
        /// {0} receives the Override elements for parts whose content type the rels and xml
        /// defaults do not cover.
        /// </summary>
        const string Ct = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
            "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>{0}</Types>";

        static string Rels(params string[] items)
        {
            // Each item is "type|target", and ids run r1, r2 and so on in item order, which Xlsx
            // relies on to match each sheet's r:id; for example
            // Rels("officeDocument|xl/workbook.xml") gives one relationship r1 of type
            // .../relationships/officeDocument.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                string.Concat(items.Select((t, i) => string.Format("<Relationship Id=\"r{0}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/{1}\" Target=\"{2}\"/>", 
                i + 1, t.Split('|')[0], t.Split('|')[1]))) + "</Relationships>";
        }

        static void Zip(string path, params string[] nameAndText)
        {
            // Expects an even-length array of name and text pairs; an odd length would index past
            // the end.
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                for (int i = 0; i < nameAndText.Length; i += 2)
                    using (var w = new StreamWriter(zip.CreateEntry(nameAndText[i]).Open(), new UTF8Encoding(false)))
                        w.Write(nameAndText[i + 1]);
        }

        /// <summary>Sheets as "name" followed by rows of cells separated by '|', rows by '/'</summary>
        public static void Xlsx(string path, params string[] sheets)
        {
            var parts = new System.Collections.Generic.List<string>();
            string ov = "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>";
            string wb = "", rels = "";
            // sheets comes in pairs of name and row text; n numbers the sheets from 1 and serves
            // both in the sheet part name and in its relationship id.
            for (int s = 0; s < sheets.Length; s += 2)
            {
                int n = s / 2 + 1;
                ov += string.Format("<Override PartName=\"/xl/worksheets/sheet{0}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>", n);
                wb += string.Format("<sheet name=\"{0}\" sheetId=\"{1}\" r:id=\"r{1}\"/>", sheets[s], n);
                // Relationship items are gathered comma-separated and split again below; only
                // worksheets go in this part, so sheet n gets id rn.
                rels += "worksheet|worksheets/sheet" + n + ".xml,";
                // Cell references are column letter plus row number, counting from A1, and empty
                // values emit no cell, so "1||3" as the second row gives cells A2 and C2 only;
                // letters come from 'A' + index, which covers 26 columns.
                var rows = sheets[s + 1].Split('/').Select((row, r) => string.Format("<row r=\"{0}\">{1}</row>", r + 1, string.Concat(row.Split('|').Select((v, c) => 
                    v.Length == 0 ? "" : string.Format("<c r=\"{0}{1}\" t=\"inlineStr\"><is><t>{2}</t></is></c>", (char)('A' + c), r + 1, v)))));
                parts.Add("xl/worksheets/sheet" + n + ".xml");
                parts.Add("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + string.Concat(rows) + "</sheetData></worksheet>");
            }
            // The fixed parts go in front of the sheet parts, so the package starts with its
            // content types and then the package and workbook relationships.
            parts.InsertRange(0, new[] { "[Content_Types].xml", string.Format(Ct, ov), "_rels/.rels", Rels("officeDocument|xl/workbook.xml"),
                "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>" + wb + "</sheets></workbook>",
                "xl/_rels/workbook.xml.rels", Rels(rels.TrimEnd(',').Split(',')) });
            Zip(path, parts.ToArray());
        }

        /// <summary>A paragraph of WordprocessingML</summary>
        public static string P(string text, string runProps = "")
        {
            // xml:space="preserve" keeps leading and trailing spaces of the text; runProps goes
            // before the text, for example "<w:rPr><w:b/></w:rPr>" for bold.
            return string.Format("<w:p><w:r>{1}<w:t xml:space=\"preserve\">{0}</w:t></w:r></w:p>", text, runProps);
        }

        /// <summary>A table; cells separated by '|', rows by '/'</summary>
        public static string Tbl(string rows)
        {
            // Each cell holds one paragraph made by P.
            return "<w:tbl>" + string.Concat(rows.Split('/').Select(r => "<w:tr>" + string.Concat(r.Split('|').Select(c => "<w:tc>" + P(c) + "</w:tc>")) + "</w:tr>")) + "</w:tbl>";
        }

        /// <summary>A docx; numbering: the w:abstractNum and w:num elements of its numbering part, if any</summary>
        public static void Docx(string path, string body, string numbering = null)
        {
            const string w = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
            // The content types always list a numbering part, but that part and the document
            // relationships pointing to it are written only when numbering is given.
            var parts = new System.Collections.Generic.List<string> {
                "[Content_Types].xml", string.Format(Ct, "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/>" +
                "<Override PartName=\"/word/numbering.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.numbering+xml\"/>"),
                "_rels/.rels", Rels("officeDocument|word/document.xml"),
                "word/document.xml", "<w:document " + w + "><w:body>" + body + "</w:body></w:document>" };
            if (numbering != null)
                parts.AddRange(new[] { "word/_rels/document.xml.rels", Rels("numbering|numbering.xml"), "word/numbering.xml", "<w:numbering " + w + ">" + numbering + "</w:numbering>" });
            Zip(path, parts.ToArray());
        }

        /// <summary>A one-page pdf with lines of Helvetica text, each at (x, y) in points</summary>
        public static byte[] Pdf(params string[] lines)
        {
            var content = new StringBuilder("BT /F1 12 Tf\n");
            for (int i = 0; i < lines.Length; i++)
                content.AppendFormat("1 0 0 1 72 {0} Tm ({1}) Tj\n", 700 - 20 * i, lines[i]);
            content.Append("ET");
            string[] objs = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", content.Length, content),
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offs = new int[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                // Each object's offset is the builder length before the object is written; after
                // the 9-character header the first object starts at offset 9.
                offs[i] = pdf.Length;
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objs[i]);
            }
            int xref = pdf.Length;
            // The cross-reference table has the free entry for object 0 and one entry per object,
            // each exactly 20 bytes: a 10-digit offset, generation 00000, the n flag and a
            // two-character line end.
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objs.Length + 1);
            foreach (int o in offs)
                pdf.AppendFormat("{0:D10} 00000 n \n", o);
            // startxref gives the offset where the xref keyword begins, and Size counts object 0
            // too, so it is six here.
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF", objs.Length + 1, xref);
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
