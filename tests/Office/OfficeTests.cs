/*
 * Exercises the Office helpers and the hosted Word and Excel controls against a live Office
 * install through interop, working in a per-instance temp folder. Word inputs come from Docx,
 * which writes plain-text paragraphs and has Word convert them, and are read back with the Open
 * XML SDK through Paragraphs. WithWordVersion registers a fake Word executable and product version
 * for the span of one call, which the xls conversion and version tests need. Dispose deinitializes
 * the helper and then deletes the folder with everything in it.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.CSharp;
using Microsoft.Win32;
using TALSADEX.Office;
using Xunit;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Word = Microsoft.Office.Interop.Word;

namespace Dratalix.Tests.Office
{
    public class OfficeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder under the
        /// temp path.
        /// </summary>
        readonly string m_Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "office-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            OfficeHelper.Deinitialize();
            Directory.Delete(m_Dir, true);
        }

        string Docx(string name, params string[] paragraphs)
        {
            // Each paragraph becomes one line of the .txt file, which Word turns into one
            // paragraph of the .docx, as ConvertsOpensAndClonesDocuments checks.
            string txt = Path.Combine(m_Dir, name + ".txt"), docx = Path.Combine(m_Dir, name + ".docx");
            File.WriteAllLines(txt, paragraphs);
            OfficeHelper.ConvertDocToDocx(txt, docx);
            return docx;
        }

        static string[] Paragraphs(string docx)
        {
            using (var pkg = WordprocessingDocument.Open(docx, false))
                return pkg.MainDocumentPart.Document.Body.Descendants<W.Paragraph>().Select(p => p.InnerText).ToArray();
        }

        static Form Host(Control control)
        {
            var form = new Form();
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            // DoEvents lets the shown form process its pending window messages before the test
            // goes on.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void WordControlOpensBlankClosesAndQuits()
        {
            string a = Docx("a", "first", "second");
            var ctl = new MSWordControl();
            int opened = 0;
            ctl.DocumentOpened += (s, e) => opened++;
            using (Host(ctl))
            {
                ctl.TargetFile = a;
                // Setting TargetFile opens the file and raises DocumentOpened once.
                Assert.Equal(1, opened);
                Assert.Equal(a, ctl.Document.FullName);
                ctl.Activate();
                Assert.True(ctl.Document.ActiveWindow.Selection.Active);
                ctl.BanUpdating();
                Assert.False(ctl.Application.ScreenUpdating);
                ctl.Update();
                Assert.True(ctl.Application.ScreenUpdating);

                // An empty TargetFile opens a blank, unsaved document without raising
                // DocumentOpened, and null closes the document and leaves Document null.
                ctl.TargetFile = "";
                Assert.Equal(1, opened);
                Assert.False(File.Exists(ctl.Document.FullName));
                ctl.TargetFile = null;
                Assert.Null(ctl.Document);
                // a file that fails to load does not stop the control from following later opens
                ctl.TargetFile = Path.Combine(m_Dir, "missing.docx");

                // a document the user opens inside Word is closed and reloaded through TargetFile
                Word.Application app = ctl.Application;
                // Documents.Open takes sixteen optional parameters by ref; Type.Missing fills
                // every one except the file name.
                object b = Docx("b", "other"), m = Type.Missing;
                app.Documents.Open(ref b, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
                // After a document is opened inside Word, the control's TargetFile and Document
                // must both follow it, and DocumentOpened must have fired again.
                Assert.Equal(b, ctl.TargetFile);
                Assert.Equal(b, ctl.Document.FullName);
                Assert.True(opened > 1);

                // Disposing the control quits Word, so any later call through the old Application
                // object fails with COMException.
                ctl.Dispose();
                Assert.Throws<COMException>(() => app.Documents);
            }
        }

        [Fact]
        public void WordControlReplacesProtectedDocumentByUnprotectedCopy()
        {
            string p = Docx("p", "locked", "text");
            // Adds a settings part that enforces read-only protection, making the file a protected
            // document.
            using (var pkg = WordprocessingDocument.Open(p, true))
                pkg.MainDocumentPart.AddNewPart<DocumentSettingsPart>().Settings = new W.Settings(
                    new W.DocumentProtection { Edit = W.DocumentProtectionValues.ReadOnly, Enforcement = true });
            var ctl = new MSWordControl();
            using (Host(ctl))
            {
                ctl.TargetFile = p;
                // The control must end up with an unprotected document at a different path whose
                // text still matches the original, as the clipboard copy shows.
                Assert.Equal(Word.WdProtectionType.wdNoProtection, ctl.Document.ProtectionType);
                Assert.NotEqual(p, ctl.Document.FullName);
                ctl.Document.Range().Copy();
                Assert.Equal("locked\r\ntext", Clipboard.GetText());
            }
        }

        [Fact]
        public void ExcelControlOpensClosesAndQuits()
        {
            string x = Path.Combine(m_Dir, "x.xlsx");
            // The xls conversion succeeds only while a Word version is registered, so the xlsx
            // input is made inside WithWordVersion.
            Assert.True(WithWordVersion("12.0.6425", () => OfficeHelper.ConvertXlsToXslx(Path.Combine("Office", "book.xls"), x)));
            var ctl = new MSExcelControl();
            int opened = 0;
            ctl.DocumentOpened += (s, e) => opened++;
            using (Host(ctl))
            {
                ctl.TargetFile = x;
                Assert.Equal(1, opened);
                Assert.Equal(x, ctl.Document.FullName);
                ctl.TargetFile = null;
                Assert.Null(ctl.Document);
                ctl.TargetFile = x;
                var book = ctl.Document;
                ctl.Dispose();
                // After Dispose the workbook's Excel instance is gone, so closing the workbook
                // throws.
                Assert.Throws<COMException>(() => book.Close());
            }
        }

        [Fact]
        public void ConvertsOpensAndClonesDocuments()
        {
            string a = Docx("a", "one & two", "three");
            Assert.Equal(new[] { "one & two", "three" }, Paragraphs(a));
            string html = Path.Combine(m_Dir, "a.html");
            OfficeHelper.ConvertDocToHtml(a, html);
            // The & in the paragraph must come out escaped as &amp; in the HTML.
            Assert.Contains("<p>one &amp; two</p>", File.ReadAllText(html));

            Word.Document doc = OfficeHelper.OpenDoc(a);
            string b = Path.Combine(m_Dir, "b.docx");
            // The document from OpenDoc cannot be saved, yet CloneDoc must still write it to a new
            // file with the same paragraphs.
            Assert.True(OfficeHelper.CloneDoc(doc, b));
            Assert.Equal(Paragraphs(a), Paragraphs(b));
            // a read-only document cannot be saved
            Assert.Throws<COMException>(() => doc.Save());
            OfficeHelper.CloseDoc(doc, true);
            // Converting a file that does not exist must surface a COMException rather than fail
            // quietly.
            Assert.Throws<COMException>(() => OfficeHelper.ConvertDocToDocx(Path.Combine(m_Dir, "none.doc"), b));
        }

        [Fact]
        public void WordVersionComesFromRegistryAndGatesXlsConversion()
        {
            string xlsx = Path.Combine(m_Dir, "x.xlsx"), xls = Path.Combine("Office", "book.xls");
            // With nothing registered the version is null, and the xls conversion returns false
            // without writing the output.
            Assert.Null(OfficeHelper.MSWordVersion);
            Assert.False(OfficeHelper.ConvertXlsToXslx(xls, xlsx));
            Assert.Equal(new Version(12, 0, 6425), WithWordVersion("12.0.6425", () => OfficeHelper.MSWordVersion));
            // a product version of another major is not trusted
            Assert.Equal(new Version(12, 0), WithWordVersion("11.0.1", () => OfficeHelper.MSWordVersion));
            Assert.False(File.Exists(xlsx));
            Assert.True(WithWordVersion("12.0.6425", () => OfficeHelper.ConvertXlsToXslx(xls, xlsx)));
            using (var pkg = SpreadsheetDocument.Open(xlsx, false))
            {
                // The converted workbook has one sheet, and its cells joined in order give the
                // header row and then the data row.
                Assert.Equal("Prices", pkg.WorkbookPart.Workbook.Descendants<S.Sheet>().Single().Name.Value);
                Assert.Equal("Item Price Tea 2.5", string.Join(" ", pkg.WorkbookPart.WorksheetParts.Single().Worksheet
                    .Descendants<S.Cell>().Select(c => c.InnerText)));
            }
        }

        /// <summary>Registers a Word 12 executable and its product version while func runs.</summary>
        T WithWordVersion<T>(string lastProduct, Func<T> func)
        {
            const string appKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\winword.exe";
            const string officeKey = @"Software\Microsoft\Office\12.0";
            string exe = Path.Combine(m_Dir, "winword.exe");
            // The fake executable is compiled only once per folder; it is an assembly whose only
            // content is a file version attribute of 12.0.6425.1000.
            if (!File.Exists(exe))
                new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = exe },
                    "[assembly: System.Reflection.AssemblyFileVersion(\"12.0.6425.1000\")]");
            // The App Paths default value points at the fake executable, and the product version
            // goes under the machine-wide Office 12.0 key.
            Registry.CurrentUser.CreateSubKey(appKey).SetValue("", exe);
            Registry.LocalMachine.CreateSubKey(officeKey + @"\Common\ProductVersion").SetValue("LastProduct", lastProduct);
            try
            {
                return func();
            }
            finally
            {
                // Both keys are removed whatever func does; deleting the whole 12.0 key also
                // removes every other value under it.
                Registry.CurrentUser.DeleteSubKeyTree(appKey);
                Registry.LocalMachine.DeleteSubKeyTree(officeKey);
            }
        }
    }
}
