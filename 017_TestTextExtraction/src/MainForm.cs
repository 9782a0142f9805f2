/*
 * Loads a file into a UnitextDocument through UnitextService.CreateDocument and shows the result
 * in several views: a plain-text box, two tree controls, an HTML control, a page list with a page
 * view, an XML browser tab and an info box. _process does the extraction, times it and reports it
 * in the title. _showDoc then hands the document to every view, and _updateInfo fills the info
 * box. m_FileName holds the path that is processed again when the correction checkbox changes.
 * uniTextTreeControl1.Target serves as the current document for the serialization round trip and
 * for saving XML. The selection handlers keep the second tree, the page views and the HTML view
 * pointing at the same element.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Dratalix.Unitext;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Dratalix.Unitext.Gui;

namespace TestTextExtraction
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Runs the designer setup first, then chooses where the open dialog starts, hides three
        /// toolbar buttons, sets the display modes of the two trees and puts the library version in
        /// the title.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            // The rest touches user settings and the file system, so it is skipped when the form
            // is hosted by the designer.
            if (this.DesignMode) 
                return;
            // Mono gives a TextBox a ContextMenu of its own, which hides the ContextMenuStrip.
            this.textBox1.ContextMenu = null;
            // The null fallback sends a LastFile setting that was never set to the else branch,
            // because File.Exists returns false for an empty path.
            if (File.Exists(TestTextExtraction.Properties.Settings.Default.LastFile ?? ""))
            {
                this.openFileDialog1.InitialDirectory = Path.GetDirectoryName(TestTextExtraction.Properties.Settings.Default.LastFile);
                this.openFileDialog1.FileName = TestTextExtraction.Properties.Settings.Default.LastFile;
            }
            else
            {
                // Tries a Samples folder next to the executable, then one two levels up. For a
                // base directory of C:\p\bin\Debug\, the second candidate resolves to
                // C:\p\Samples.
                string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples");
                if (!Directory.Exists(sample))
                    sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\..\\Samples"));
                if (Directory.Exists(sample))
                    this.openFileDialog1.InitialDirectory = sample;
            }
            // The hidden buttons stay wired to their handlers. toolStripButton2_Click is still
            // reached through cbNoCorr_CheckedChanged.
            this.tsbSerialize.Visible = false;
            this.tsbProcess.Visible = false;
            this.tsnTestCreateFromText.Visible = false;
            this.uniTextTreeControl1.UnitextsOnly = true;
            // unitextTreeControl2_CurrentChanged treats this tree's current item as a
            // UnilayRectangle or a UnilayPage.
            this.unitextTreeControl2.UnilaysOnly = true;
            this.Text = string.Format("TestDesk Unitext, version {0}.", UnitextService.Version);
        }

        /// <summary>
        /// Both parameter objects are built once and reused on every run. _process picks one of
        /// them according to cbNoCorr.
        /// </summary>
        readonly CorrectDocumentParam m_CorrParams = new CorrectDocumentParam() { ChooseAll = true };
        readonly CorrectDocumentParam m_NoCorrParams = new CorrectDocumentParam() { ChooseAll = false };

        /// <summary>
        /// Starts the dialog in the folder of the previous choice. After OK it saves the path to
        /// settings, keeps it in m_FileName and processes the file.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.openFileDialog1.FileName))
                this.openFileDialog1.InitialDirectory = Path.GetDirectoryName(this.openFileDialog1.FileName);

            if (this.openFileDialog1.ShowDialog() != DialogResult.OK) 
                return;
            TestTextExtraction.Properties.Settings.Default.LastFile = this.openFileDialog1.FileName;
            TestTextExtraction.Properties.Settings.Default.Save();
            this.m_FileName = this.openFileDialog1.FileName;
            _process(this.openFileDialog1.FileName);
        }

        /// <summary>
        /// Path of the last file opened through the dialog. It is null until the first open, and
        /// until then reprocessing does nothing.
        /// </summary>
        private string m_FileName;

        /// <summary>
        /// Reprocesses the remembered file, so changed checkbox options apply to it. The
        /// no-correction checkbox also calls this handler.
        /// </summary>
        void toolStripButton2_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.m_FileName))
                return;
            _process(this.m_FileName);
        }

        /// <summary>
        /// Clears every view, runs extraction synchronously on the UI thread with the toolbar
        /// disabled, then calls _showDoc. Any exception goes to a message box and into the text
        /// box, and the HTML view is cleared.
        /// </summary>
        void _process(string fname)
        {
            try
            {
                FileInfo _fi = new FileInfo(fname);
                byte[] data = null;
                int MAXLEN = 500000;
                // Only a lower-case ".csv" extension matches this ordinal comparison. Yes reads
                // the first MAXLEN bytes into data, No leaves data null so the whole file is used,
                // and Cancel aborts before any view is cleared.
                if (Path.GetExtension(fname) == ".csv" && _fi.Length > MAXLEN)
                {
                    DialogResult res = MessageBox.Show(string.Format("Файл имеет размер {0} и может не поместиться в память.\r\nОбрезать его до размера {1}?", _fi.Length, MAXLEN), "Внимание", MessageBoxButtons.YesNoCancel);
                    if (res == DialogResult.Cancel)
                        return;
                    if (res == DialogResult.Yes)
                    {
                        data = new byte[MAXLEN];
                        using (System.IO.FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
                        {
                            // For an 800000-byte file with Yes chosen, data holds 500000 bytes and
                            // the title later adds "(truncated to 500000 bytes)".
                            fs.Read(data, 0, data.Length);
                        }
                    }
                }
                // Views are cleared before the blocking call. DoEvents lets the cleared views, the
                // disabled toolbar and the wait cursor paint first, and GC.Collect lets the
                // previous document's memory be reclaimed.
                this.Text = string.Format("Файл: {0} обрабатывается...", fname);
                this.toolStrip1.Enabled = false;
                this.Cursor = Cursors.WaitCursor;
                this.uniTextTreeControl1.Target = null;
                this.unitextTreeControl2.Target = null;
                this.textBox1.Text = "";
                this.richTextBoxInfo.Text = "";
                this.unilayPageControl1.Target = null;
                this.unilayPageListControl1.Target = null;
                this.uniTextHtmlControl1.Target = null;
                // A failure to blank the browser is ignored so that processing still goes on.
                try { webBrowserXml.Url = new Uri("about:blank"); }
                catch (Exception) { }
                System.Windows.Forms.Application.DoEvents();
                GC.Collect();
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                // data is either null or the truncated bytes, and the options carry the correction
                // choice, page-image extraction and the structure checkbox.
                UnitextDocument doc = UnitextService.CreateDocument(
                    fname,
                    data,
                    new CreateDocumentParam()
                    {
                        CorrectParams = this.cbNoCorr.Checked ? this.m_NoCorrParams : this.m_CorrParams,
                        ExtractPageImageContent = true,
                        MaxImageSize = 5000000,
                        LoadDocumentStructure = checkBoxLoadStruct.Checked
                    }
                );
                sw.Stop();
                // The size uses integer division: 800000 bytes shows as 781Kb.
                this.Text = string.Format("TestDesk Unitext, version {0}. File {1}, real format: {2}, size {3}Kb processed by {4}sec", UnitextService.Version, fname, doc.SourceFormat, _fi.Length / 1024, sw.Elapsed.TotalSeconds);
                if (data != null)
                    this.Text = string.Format("{0} (truncated to {1} bytes)", this.Text, data.Length);
                if (doc.ErrorMessage != null)
                    this.Text = string.Format("{0} - {1}", this.Text, doc.ErrorMessage);
                GC.Collect();
                this._showDoc(doc);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                GC.Collect();
                // This message names the dialog's current file name, not the fname argument.
                this.Text = string.Format("TestDesk Unitext, version {0}. File {1}, error: {2}", UnitextService.Version, this.openFileDialog1.FileName, ex.Message);
                this.textBox1.Text = ex.ToString();
                this.uniTextHtmlControl1.Target = null;
            }
            // These lines follow the try/catch, so the toolbar and cursor are restored after both
            // success and failure.
            this.toolStrip1.Enabled = true;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Shared by file processing, XML loading and the CreateFromText test. It fills the trees,
        /// the text box, the HTML view, the pages and the info box from one document.
        /// </summary>
        void _showDoc(UnitextDocument doc)
        {
            StringBuilder sb = new StringBuilder();
            // Positions are set on the document's items while its plain text is collected, inner
            // documents included.
            doc.GetPlaintext(sb, new GetPlaintextParam() { MaxTextLength = 200000, UseInnerDocuments = true, SetPositions = true });
            try
            {
                 // temp.xml in the application folder is overwritten on every call. Any XML or
                 // browser failure is ignored so the other views are still filled.
                 string fname = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp.xml");
                XmlWriter wrt = XmlWriter.Create(fname, new XmlWriterSettings() { Encoding = Encoding.UTF8, Indent = true });
                doc.GetXml(wrt);
                wrt.Close();
                webBrowserXml.Url = new Uri(fname);
            }
            catch (Exception) { }

            // The tree gets the plain text before its Target is set.
            this.uniTextTreeControl1.Plaintext = sb.ToString();
            this.uniTextTreeControl1.Target = doc;
            this.unitextTreeControl2.Target = doc;
            // Empty text shows the document's error message, or "Text not found" when there is
            // none. Text longer than 200000 characters is cut to 200000, followed by a note with
            // the full length.
            if (sb.Length == 0)
                this.textBox1.Text = doc.ErrorMessage ?? "Text not found";
            else if (sb.Length > 200000)
            {
                int fullLength = sb.Length;
                sb.Length = 200000;
                this.textBox1.Text = sb.ToString() + string.Format("\r\n\r\n... Text too long ({0} chars) - truncated!", fullLength);
            }
            else this.textBox1.Text = sb.ToString();
            this.textBox1.SelectionStart = 0;
            this.textBox1.ScrollToCaret();


            // OutStyles is set before Target, so the document is shown with the checkbox's current
            // setting.
            this.uniTextHtmlControl1.OutStyles = checkBoxOutStyle.Checked;
            this.uniTextHtmlControl1.Target = doc;
            // Without pages the page list and the page view are cleared.
            if (doc.Pages.Count > 0)
                this.unilayPageListControl1.Target = doc.Pages;
            else
            {
                this.unilayPageControl1.Target = null;
                this.unilayPageListControl1.Target = null;
            }
            this._updateInfo(doc);
        }

        /// <summary>
        /// Round-trips the current document through XML in memory: GetXml into a string, parse it,
        /// rebuild it with FromXml into a new document. The result goes to the first tree, the HTML
        /// view and the info box. The second tree, the pages and the text box keep the original
        /// document.
        /// </summary>
        private void tsbSerialize_Click(object sender, EventArgs e)
        {
            UnitextDocument doc = this.uniTextTreeControl1.Target;
            if (doc == null)
                return;
            this.Enabled = false;
            this.Text = string.Format("File: {0} processing...", this.openFileDialog1.FileName);
            this.Cursor = Cursors.WaitCursor;
            try
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings() { Indent = true }))
                {
                    doc.GetXml(writer);
                }
                string xml = sb.ToString();
                XmlDocument xmld = new XmlDocument();
                xmld.LoadXml(xml);
                UnitextDocument doc1 = new UnitextDocument();
                doc1.FromXml(xmld.DocumentElement);
                this.uniTextTreeControl1.Target = doc1;
                this.uniTextHtmlControl1.Target = doc1;
                this._updateInfo(doc1);
            }
            catch (Exception ex)
            {
                // Enabled is restored here before the message box and again after the try, so the
                // form is usable whichever path is taken.
                this.Enabled = true;
                MessageBox.Show(ex.ToString());
            }
            this.Enabled = true;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Rebuilds the info text from the source name, the format, the inner-document count, any
        /// error message and each attribute as "key : value". A null document leaves the box
        /// unchanged.
        /// </summary>
        void _updateInfo(UnitextDocument doc)
        {
            if (doc == null)
                return;
            StringBuilder tmp = new StringBuilder();
            tmp.AppendFormat("FileName: {0} ", doc.SourceFileName ?? "?");
            tmp.AppendFormat("\r\nFileFormat: {0} ", doc.SourceFormat);
            if (doc.InnerDocuments.Count > 0)
                tmp.AppendFormat("\r\nInternal docs: {0} ", doc.InnerDocuments.Count);
            if (doc.ErrorMessage != null)
                tmp.AppendFormat("\r\nERROR: {0} ", doc.ErrorMessage);
            if (doc.Attrs.Count > 0)
            {
                tmp.AppendFormat("\r\n\r\nAttributes:\r\n==================");
                foreach (var a in doc.Attrs)
                {
                    tmp.AppendFormat("\r\n\r\n{0} : {1}", a.Key, a.Value ?? "");
                }
            }
            this.richTextBoxInfo.Text = tmp.ToString();
        }

        /// <summary>
        /// Reprocesses the remembered file so the other correction parameter set takes effect at
        /// once.
        /// </summary>
        private void cbNoCorr_CheckedChanged(object sender, EventArgs e)
        {
            this.toolStripButton2_Click(sender, e);
        }

        /// <summary>
        /// Lets the HTML control run its own closing step before the form goes away.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.uniTextHtmlControl1.BeforeClosing();
        }

        /// <summary>
        /// Turns the selected text into tab-separated rows for the clipboard. Each line is trimmed,
        /// non-breaking spaces and tabs become spaces, and space runs collapse to one. The
        /// delimiter is '|' when it occurs after the first character, otherwise a space. The first
        /// line's field count fixes cols. On each later line, only the first cols-1 delimiters
        /// become tabs.
        /// </summary>
        private void таблицуВБуферToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string text = this.textBox1.SelectedText;
            if (string.IsNullOrEmpty(text))
            {
                MessageBox.Show("Текст не выбран");
                return;
            }
            try
            {
                StringBuilder tmp = new StringBuilder();
                int rows = 0;
                int cols = 0;
                foreach (string ln0 in text.Split('\n'))
                {
                    // Splitting on '\n' alone leaves any '\r' at the end of the line, and Trim
                    // removes it.
                    string ln = ln0.Trim().Replace('\u00A0', ' ').Replace('\t', ' ');
                    for (; ln.Contains("  "); ln = ln.Replace("  ", " "))
                    { }
                    char del = ' ';
                    if (ln.IndexOf('|') > 0)
                        del = '|';
                    // An empty first line still yields one field, so cols becomes 1 and no
                    // delimiter on a later line becomes a tab.
                    if (cols == 0)
                    {
                        string[] nums = ln.Split(del);
                        if (nums.Length < 1)
                            continue;
                        for (int i = 0; i < nums.Length; i++)
                        {
                            if (i > 0)
                                tmp.Append('\t');
                            tmp.Append(nums[i]);
                        }
                        cols = nums.Length;
                    }
                    else
                    {
                        // Worked case with cols = 3 and the line "a b c d": the first two spaces
                        // become tabs and the third stays a space, giving "a\tb\tc d".
                        int delcount = cols;
                        for (int i = 0; i < ln.Length; i++)
                        {
                            if (ln[i] == del)
                            {
                                // A delimiter right after another delimiter is dropped. "x||y"
                                // with '|' becomes "x\ty".
                                if (i == 0 || ln[i - 1] != del)
                                {
                                    if ((--delcount) > 0)
                                    {
                                        tmp.Append('\t');
                                        continue;
                                    }
                                    else tmp.Append(ln[i]);
                                }
                            }
                            else tmp.Append(ln[i]);
                        }
                    }
                    tmp.Append("\r\n");
                    // Every line is counted, empty ones included, so the reported row count can
                    // exceed the number of data lines.
                    rows++;
                }
                Clipboard.SetText(tmp.ToString());
                MessageBox.Show(string.Format("Таблица из {0} строк и {1} столбцов вставлена в буфер", rows, cols));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// When a layout rectangle is selected, it is shown on the Pages tab if that tab is
        /// visible. The HTML view then scrolls to the first plaintext item whose Layout contains
        /// that exact rectangle. When a page is selected, it only becomes the page list's current
        /// page.
        /// </summary>
        private void unitextTreeControl2_CurrentChanged(object sender, EventArgs e)
        {
            if (this.unitextTreeControl2.Current is UnilayRectangle)
            {
                UnilayRectangle rt = this.unitextTreeControl2.Current as UnilayRectangle;
                // Errors while syncing the pages are ignored so the HTML navigation below still
                // runs.
                try
                {
                    if (this.tabControl2.SelectedTab == this.tabPagePages)
                    {
                        if (this.unilayPageListControl1.Current != rt.Page)
                            this.unilayPageListControl1.Current = rt.Page;
                        this.unilayPageControl1.CurrentRect = rt;
                    }
                }
                catch (Exception) { }
                List<UnitextItem> all = new List<UnitextItem>();
                this.unitextTreeControl2.Target.GetAllItems(all, 0);
                foreach (UnitextItem it in all)
                {
                    if (it is UnitextPlaintext && (it as UnitextPlaintext).Layout != null)
                    {
                        foreach (UnilayRectangle r0 in (it as UnitextPlaintext).Layout)
                        {
                            if (r0 == rt)
                            {
                                this.uniTextHtmlControl1.Goto(it.Id, true, true, null);
                                return;
                            }
                        }
                    }
                }
                return;
            }
            if (this.unitextTreeControl2.Current is UnilayPage)
            {
                try
                {
                    if (this.tabControl2.SelectedTab == this.tabPagePages)
                    {
                        if (this.unilayPageListControl1.Current != (this.unitextTreeControl2.Current as UnilayPage))
                            this.unilayPageListControl1.Current = (this.unitextTreeControl2.Current as UnilayPage);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Clears the HTML highlight, then walks from the selected item up through at most 10
        /// ancestors. It goes to the first one with an Id and stops without navigating at a
        /// whitespace item. If the nearest Id lies 11 levels up, nothing is selected.
        /// </summary>
        private void uniTextTreeControl1_CurrentChanged(object sender, EventArgs e)
        {
            UnitextItem it = this.uniTextTreeControl1.Current as UnitextItem;
            int cou = 0;
            this.uniTextHtmlControl1.Goto(null, false, false, null);
            for (; it != null && cou < 10; it = it.Parent, cou++)
            {
                if (it.IsWhitespaces) return;
                if (it.Id != null)
                {
                    this.uniTextHtmlControl1.Goto(it.Id, false, true, null);
                    return;
                }
            }
        }

        private void tabControl2_SelectedIndexChanged(object sender, EventArgs e)
        { }

        /// <summary>
        /// The page view always shows the page currently chosen in the list.
        /// </summary>
        private void unilayPageListControl1_CurrentChanged(object sender, EventArgs e)
        {
            this.unilayPageControl1.Target = this.unilayPageListControl1.Current;
        }

        /// <summary>
        /// The page view's selected rectangle is mirrored into the second tree only while that
        /// tree's tab is showing.
        /// </summary>
        private void unilayPageControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (this.tabControl1.SelectedTab == this.tabPageUnilays)
                this.unitextTreeControl2.Current = this.unilayPageControl1.CurrentRect;
        }

        /// <summary>
        /// Saves the document held by the first tree, which after a serialization round trip is the
        /// rebuilt copy. The chosen path is stored in the XmlFile setting, which the load button
        /// shares.
        /// </summary>
        private void tsbSaveXml_Click(object sender, EventArgs e)
        {
            if (this.uniTextTreeControl1.Target == null)
            {
                MessageBox.Show("Документ не загружен");
                return;
            }
            if (File.Exists(TestTextExtraction.Properties.Settings.Default.XmlFile ?? ""))
            {
                this.saveFileDialog1.FileName = TestTextExtraction.Properties.Settings.Default.XmlFile;
            }
            if (this.saveFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            TestTextExtraction.Properties.Settings.Default.XmlFile = this.saveFileDialog1.FileName;
            TestTextExtraction.Properties.Settings.Default.Save();
            try
            {
                string fn = this.saveFileDialog1.FileName;

                XmlWriter writer = XmlWriter.Create(fn, new XmlWriterSettings() { Encoding = Encoding.UTF8, Indent = true });
                this.uniTextTreeControl1.Target.GetXml(writer);
                writer.Close();
                MessageBox.Show("Сохранено в файле\r\n" + this.saveFileDialog1.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Opens at the last XML path if it still exists, rebuilds a document with FromXml and
        /// shows it through _showDoc. With XmlResolver null, no external resources are fetched
        /// while parsing. Any failure is ignored with no message, and the previous views stay.
        /// </summary>
        private void tsbLoadXml_Click(object sender, EventArgs e)
        {
            if (File.Exists(TestTextExtraction.Properties.Settings.Default.XmlFile ?? ""))
            {
                this.openFileDialog2.FileName = TestTextExtraction.Properties.Settings.Default.XmlFile;
            }
            if (File.Exists(this.openFileDialog2.FileName ?? ""))
                this.openFileDialog2.InitialDirectory = Path.GetDirectoryName(this.openFileDialog2.FileName);

            if (this.openFileDialog2.ShowDialog() != DialogResult.OK)
                return;
            TestTextExtraction.Properties.Settings.Default.XmlFile = this.openFileDialog2.FileName;
            TestTextExtraction.Properties.Settings.Default.Save();
            try
            {
                UnitextDocument doc = new UnitextDocument();
                XmlDocument d = new XmlDocument();
                d.XmlResolver = null;
                d.Load(this.openFileDialog2.FileName);
                doc.FromXml(d.DocumentElement);
                this.Text = string.Format("Файл {0} (Unitext XML)", this.openFileDialog2.FileName);
                this._showDoc(doc);
            }
            catch(Exception) { }
        }

        private void tsbConvertDocx_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a document from the text box contents. Those can include the truncation note that
        /// _showDoc appends to long text.
        /// </summary>
        private void tsnTestCreateFromText_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.textBox1.Text))
            {
                MessageBox.Show("Плоский текст отсутствует - загрузите любой документ");
                return;
            }
            try
            {
                UnitextDocument doc = Dratalix.Unitext.UnitextService.CreateDocumentFromText(this.textBox1.Text);
                this._showDoc(doc);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Reassigns the same Target after changing OutStyles, so the control's Target setter runs
        /// again with the new setting.
        /// </summary>
        private void checkBoxOutStyle_CheckedChanged(object sender, EventArgs e)
        {
            this.uniTextHtmlControl1.OutStyles = this.checkBoxOutStyle.Checked;
            if (this.uniTextHtmlControl1.Target != null)
                this.uniTextHtmlControl1.Target = this.uniTextHtmlControl1.Target;
        }
    }
}
