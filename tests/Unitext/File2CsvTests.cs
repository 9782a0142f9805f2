/*
 * Runs File2Csv.exe under mono as a separate process in a fresh temp folder and checks the CSV and
 * text files it writes there. Inputs are built by Samples, Run returns standard output followed by
 * standard error, and Read checks that each output file starts with the UTF-8 byte order mark
 * before decoding the rest.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Dratalix.Tests.Unitext
{
    /// <summary>
    /// File2Csv.exe started the way a user starts it, in a fresh working folder
    /// </summary>
    public class File2CsvTests
    {
        readonly string m_Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "f2c" + Path.GetRandomFileName())).FullName;

        string Run(params string[] args)
        {
            string exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "File2Csv.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = m_Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8
            };
            using (var p = Process.Start(psi))
            {
                // Output and error are both read to the end before waiting, so the returned text
                // holds everything the process printed.
                string res = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return res;
            }
        }

        string Read(string name)
        {
            byte[] data = File.ReadAllBytes(Path.Combine(m_Dir, name));
            // Fails on a file without the EF BB BF prefix, and a file shorter than three bytes
            // throws on indexing.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new[] { data[0], data[1], data[2] });
            return Encoding.UTF8.GetString(data, 3, data.Length - 3);
        }

        [Fact]
        public void WorkbookSheetsBecomeCsvFilesAlsoFromAFolder()
        {
            Directory.CreateDirectory(Path.Combine(m_Dir, "in"));
            // book.xlsx has two table sheets, and one.xlsx has a table sheet and a one-row sheet;
            // passing the folder converts each workbook in it.
            Samples.Xlsx(Path.Combine(m_Dir, "in", "book.xlsx"), "Лист 1", "Город|Улица/Москва|Тверская; 1", "Data", "a|b|c/1||3/single row only");
            Samples.Xlsx(Path.Combine(m_Dir, "in", "one.xlsx"), "S", "a|b/c|d", "Empty", "x");
            string outp = Run("in");
            Assert.Contains("OK", outp);
            // Each sheet of a workbook with several tables goes to name_sheet.csv with the space
            // in the sheet name turned into '_'; every cell ends with ';', a value containing ';'
            // is quoted, and missing cells give empty fields up to the widest row.
            Assert.Equal("Город;Улица;\r\nМосква;\"Тверская; 1\";\r\n", Read("in/book_Лист_1.csv"));
            Assert.Equal("a;b;c;\r\n1;;3;\r\nsingle row only;;;\r\n", Read("in/book_Data.csv"));
            // a one-row sheet is no table: one table is left, written to one.csv
            Assert.Equal("a;b;\r\nc;d;\r\n", Read("in/one.csv"));
        }

        [Fact]
        public void DocxWritesItsTableRowsOrItsTextLines()
        {
            Samples.Docx(Path.Combine(m_Dir, "tab.docx"), Samples.P("Заголовок") + Samples.Tbl("Имя|Возраст/Иван|30"));
            Samples.Docx(Path.Combine(m_Dir, "text.docx"), Samples.P("Первая") + Samples.P("Жирная", "<w:rPr><w:b/></w:rPr>") + Samples.P("Третья"));
            Run("tab.docx");
            Run("text.docx");
            // A docx with a table writes only the table rows, and without a table each paragraph
            // becomes a line with its formatting dropped.
            Assert.Equal("Имя;Возраст;\r\nИван;30;\r\n", Read("tab.csv"));
            Assert.Equal("Первая\r\nЖирная\r\nТретья\r\n", Read("text.csv"));
        }

        [Fact]
        public void FieldModeSplitsValuesIntoChunksOnOneLineEach()
        {
            File.WriteAllText(Path.Combine(m_Dir, "addrs.csv"), "ID;Адрес\n1;Москва\n2;\"Казань,\nБаумана 5\"\n3;\n4;Самара\n5;Омск\n6;Тула\n7;Уфа\n", new UTF8Encoding(false));
            // Six of the seven rows have a value, the empty third one skipped; with -max 3 they
            // are split into res_1.txt and res_2.txt of three lines each, and the quoted line
            // break becomes two spaces.
            Assert.Contains("6 addrs", Run("addrs.csv", "-field", "Адрес", "-max", "3"));
            Assert.Equal("Москва\r\nКазань,  Баумана 5\r\nСамара\r\n", Read("res_1.txt"));
            Assert.Equal("Омск\r\nТула\r\nУфа\r\n", Read("res_2.txt"));
            // Naming a column the header lacks prints an error instead of writing files.
            Assert.Contains("not contains field", Run("addrs.csv", "-field", "Нет"));
        }

        [Fact]
        public void NoArgumentPrintsUsageAndAMissingPathItsMessage()
        {
            Assert.StartsWith("Usage: File2csv.exe", Run());
            Assert.Contains("Input 'nothere.xlsx' not directory or xls filename", Run("nothere.xlsx"));
        }
    }
}
