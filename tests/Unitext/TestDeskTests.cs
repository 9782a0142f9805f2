/*
 * Checks that the desktop test form, given a PDF path through its private _process method, fills
 * its title, text box, tree and HTML views, page list, page view and info box from one loaded
 * document. The form's private fields and method are reached by reflection, so renaming any of
 * them breaks this test only at run time. A temporary PDF with two text lines is written first
 * because _process takes a file path.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dratalix.Unitext;
using Dratalix.Unitext.Gui;
using Xunit;

namespace Dratalix.Tests.Unitext
{
    /// <summary>
    /// The TestTextExtraction desk (run under Xvfb): a pdf goes through the form into its views
    /// </summary>
    public class TestDeskTests
    {
        /// <summary>
        /// Reads a non-public instance field by name and casts it to T; an unknown name makes
        /// GetField return null, so the GetValue call throws NullReferenceException.
        /// </summary>
        static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void OpeningAPdfFillsTextTreesPagesAndInfo()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            File.WriteAllBytes(path, Samples.Pdf("Hello world", "Second line"));
            using (var form = new TestTextExtraction.MainForm())
            {
                Assert.StartsWith("TestDesk Unitext, version ", form.Text);
                // Invoke wraps any exception thrown inside _process in a
                // TargetInvocationException, so a load failure shows up here rather than at the
                // asserts.
                form.GetType().GetMethod("_process", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { path });
                Assert.Contains("real format: Pdf", form.Text);
                // Every line, the last one included, ends with CRLF, so the two PDF lines give two
                // CRLF pairs.
                Assert.Equal("Hello world\r\nSecond line\r\n", Field<TextBox>(form, "textBox1").Text);
                UnitextDocument doc = Field<UnitextTreeControl>(form, "uniTextTreeControl1").Target;
                // Same, not Equal: the tree and HTML views must share one document instance.
                Assert.Same(doc, Field<UnitextHtmlControl>(form, "uniTextHtmlControl1").Target);
                // After loading, the first page is both the selected item in the page list and the
                // page shown in the page view.
                Assert.Same(doc.Pages[0], Field<UnilayPageListControl>(form, "unilayPageListControl1").Current);
                Assert.Same(doc.Pages[0], Field<UnilayPageControl>(form, "unilayPageControl1").Target);
                Assert.Contains("FileFormat: Pdf", Field<RichTextBox>(form, "richTextBoxInfo").Text);
            }
        }
    }
}
