/*
 * Analyzes a single text and shows the result. Text comes from files or the text pane and runs
 * through a Processor built for the chosen specific analyzer, language and correction mode. The
 * AnalysisResult is kept in Result, shown as highlighted entity occurrences in the text pane, and
 * handed only to the view on the selected tab. Local runs and server runs finish with the same
 * steps: filter entities, collect their occurrences, call SetText, then call UpdateTabData while
 * m_IgnoreCurrentChanged is raised. Selection events from each tab are turned back into character
 * ranges highlighted in the text pane. m_Proc is set only during a local run, so the stop button
 * can break it.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Dratalix.Unitext;
using Dratalix.Semantic;
using Dratalix.Util;
using Dratalix.Ner.GUI.SemanticNew;
using Dratalix.Ner.Test;
using Dratalix.Ner.GUI;
using Dratalix.Ner.Decree;
using Dratalix.Ner.Org;

namespace Dratalix.Ner
{
    public partial class OneTextMinControl : UserControl
    {
        
        /// <summary>
        /// Builds the designer layout. Outside design mode it then hides the server button and
        /// progress items, picks a start folder for the open dialog, fills the analyzer combo and
        /// shows a sample text.
        /// </summary>
        public OneTextMinControl()
        {
            InitializeComponent();
            
            // Designer hosts also construct the control, and returning here keeps settings and
            // ProcessorService out of design time.
            if (this.DesignMode) 
                return;

            tsbRunOnServer.Visible = false;

            semObjectListControl1.SmallNodeSize = true;

            try 
            {
                // Uses the saved text folder when it exists. A null setting becomes "", for which
                // Directory.Exists returns false. In that case, and on any exception while reading
                // settings, the Texts folder under the application base directory is used.
                if (Directory.Exists(Dratalix.Ner.Properties.Settings.Default.TextDir ?? "")) 
                    openFileDialog1.InitialDirectory = Dratalix.Ner.Properties.Settings.Default.TextDir;
                else openFileDialog1.InitialDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Texts");
            }
            catch (Exception) 
            {
                openFileDialog1.InitialDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Texts");
            }

            // Entry 0 is empty and means no specific analyzer. For it, the lookup in Run normally
            // fails and leaves the analyzer name null.
            toolStripComboBoxTextType.Items.Add("");
            foreach (Dratalix.Ner.Analyzer an in ProcessorService.Analyzers) 
            {
                // Only specific analyzers are listed, keyed by caption. A later analyzer with a
                // caption already seen is skipped, because Dictionary.Add throws on a duplicate
                // key.
                if (an.IsSpecific && !m_SpecAnals.ContainsKey(an.Caption)) 
                {
                    toolStripComboBoxTextType.Items.Add(an.Caption);
                    m_SpecAnals.Add(an.Caption, an.Name);
                }
            }
            // Sizes the drop-down to show every entry without scrolling; for example, 4 entries
            // give 5.
            toolStripComboBoxTextType.MaxDropDownItems = toolStripComboBoxTextType.Items.Count + 1;
            // Sample text for startup. With no annotations and no language passed, nothing is
            // highlighted until the first run.
            this.textControl1.SetText("SDK Dratalix разрабатывается с 2011 года российским программистом " + 
                "Иваном Петровым, проживающим в Москве на Красной площади в доме номер один на " + 
                "втором этаже. Конкурентов у него много: Abbyy, Yandex, ООО \"Russian Context Optimizer\" " + 
                "(RCO) и другие компании. Он планирует продать SDK за 1.120.000.001,99 (миллиард сто двадцать " + 
                "миллионов один рубль 99 копеек) рублей, без НДС.", null, null);

            this.toolStripProgressBar1.Visible = false;
            this.toolStripLabel1.Visible = false;
            this.tsbStop.Visible = false;
            // Index 1 selects the part-whole tree in UpdateTabData. Setting it fires
            // comboBoxTreeType_SelectedIndexChanged, which changes nothing yet because Result is
            // still null.
            this.tsbObjTreeType.SelectedIndex = 1;
            // Index 1 makes Run enable word merging only.
            this.tsbCorr.SelectedIndex = 1;
        }

        /// <summary>
        /// Joins the plain text of every file that was read, then analyzes the joined text. The
        /// control's Text becomes the first file name, with a suffix added once a second file is
        /// read.
        /// </summary>
        private void bOpen_Click(object sender, EventArgs e)
        {
            // Reopens the dialog in the folder of the previous selection.
            if (!string.IsNullOrEmpty(this.openFileDialog1.FileName)) 
                this.openFileDialog1.InitialDirectory = Path.GetDirectoryName(this.openFileDialog1.FileName);
            if (this.openFileDialog1.ShowDialog() != DialogResult.OK) 
                return;
            try 
            {
                // Saving the last folder is best effort, so a settings failure does not stop the
                // loading.
                try 
                {
                    Dratalix.Ner.Properties.Settings.Default.TextDir = Path.GetDirectoryName(this.openFileDialog1.FileNames[0]);
                    Dratalix.Ner.Properties.Settings.Default.Save();
                }
                catch (Exception ) 
                {
                }
                StringBuilder tmp = new StringBuilder();
                for (int i = 0; i < this.openFileDialog1.FileNames.Length; i++) 
                {
                    UnitextDocument un = UnitextService.CreateDocument(this.openFileDialog1.FileNames[i], null, null);
                    // Files that UnitextService does not turn into a document are skipped.
                    if (un != null) 
                    {
                        // A blank line separates texts; for example, files A and B give
                        // "A\r\n\r\nB".
                        if (i > 0) 
                            tmp.Append("\r\n\r\n");
                        un.GetPlaintext(tmp, null);
                        if (i == 0) 
                            this.Text = Path.GetFileName(this.openFileDialog1.FileNames[i]);
                        else if (i == 1) 
                            this.Text += " и др.";
                    }
                }
                this.Run(tmp.ToString());
            }
            catch (Exception ex) 
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void bRun_Click(object sender, EventArgs e)
        {
            this.Run(this.textControl1.Text);
        }

        /// <summary>
        /// Choosing a specific analyzer turns sorting off, which refreshes the current tab through
        /// checkBoxSort_CheckedChanged if the box was checked. The current text is then analyzed
        /// again with the new analyzer.
        /// </summary>
        private void toolStripComboBoxTextType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.toolStripComboBoxTextType.SelectedIndex > 0) 
                this.checkBoxSort.Checked = false;
            Run(this.textControl1.Text);
        }

        /// <summary>
        /// Clears every view and Result, builds a Processor, processes the text and redisplays it.
        /// Progress events pump the message loop, so a stop click can reach m_Proc during Process.
        /// On an exception, the text comes back without annotations and the error is shown. On both
        /// paths the processor is disposed and m_Proc is cleared.
        /// </summary>
        private void Run(string txt)
        {
            try 
            {
                this.Cursor = Cursors.WaitCursor;
                this.toolStripProgressBar1.Visible = true;
                this.toolStripProgressBar1.Value = 0;
                this.tsbStop.Visible = true;
                this.tsbStop.Enabled = true;
                this.toolStripLabel1.Visible = true;
                this.toolStripLabel1.Text = "Сброс предыдущего результата...";
                this.toolStrip1.Update();
                // Dropping every reference to the previous result before GC.Collect lets it be
                // reclaimed before the new analysis allocates its own data.
                this.semObjectListControl1.TargetList = null;
                this.semObjectsGraphControl1.TargetList = null;
                this.morphologyControl1.Target = null;
                this.semanticNewControl1.Target = null;
                this.tokensControl1.Target = null;
                this.historyControl1.TargetList = null;
                this.Result = null;
                // The pane stays empty during processing. txt is held in the parameter, and
                // SetText puts it back after success or failure.
                this.textControl1.Text = null;
                GC.Collect();
                this.toolStripLabel1.Text = "Начало обработки...";
                this.toolStrip1.Update();
                
                string an = null;
                // Maps the combo caption back to an analyzer name. For the empty entry, an stays
                // null.
                this.m_SpecAnals.TryGetValue(this.toolStripComboBoxTextType.Text, out an);
                Dratalix.Morph.MorphLang la = new Dratalix.Morph.MorphLang();
                // The ?? covers a null combo text. The empty first entry of tsbLang stands for no
                // chosen language.
                Dratalix.Morph.MorphLang.TryParse(this.tsbLang.Text ?? "", out la);
                Processor proc = ProcessorService.CreateSpecificProcessor(an);
                proc.Progress += proc_Progress;
                // Set before Process so tsbStop_Click can break this run.
                m_Proc = proc;
                
                Dratalix.Ner.SourceOfAnalysis sofa = new Dratalix.Ner.SourceOfAnalysis(txt);
                // tsbCorr indexes: 0 no correction, 1 merging only, 2 word correction only, 3
                // both. Index 3 therefore sets both flags. A typed value (SelectedIndex -1) sets
                // neither.
                if (this.tsbCorr.SelectedIndex == 1 || this.tsbCorr.SelectedIndex == 3) 
                    sofa.DoWordsMergingByMorph = true;
                if (this.tsbCorr.SelectedIndex == 2 || this.tsbCorr.SelectedIndex == 3) 
                    sofa.DoWordCorrectionByMorph = true;
                this.Result = proc.Process(sofa, null, la);
                proc.Progress -= proc_Progress;

                List<Dratalix.Ner.TextAnnotation> t1 = new List<Dratalix.Ner.TextAnnotation>();
                // Skips entities hidden from the graph and the listed container-like types, so
                // only other entities' occurrences are highlighted. tsbRunOnServer_Click uses the
                // same filter, so the two must change together.
                foreach (Dratalix.Ner.Referent r in this.Result.Entities) 
                {
                    if (r.InstanceOf.HideInGraph) 
                        continue;
                    if (r.TypeName == "INSTRUMENT" || r.TypeName == "INSTRBLOCK" || r.TypeName == "TEXTPEACE" || r.TypeName == "BLOCK" || r.TypeName == "FRAGMENT") 
                        continue;
                    t1.AddRange(r.Occurrence);
                }
                this.textControl1.SetText(txt, t1, this.Result.BaseLanguage);
                // While the views are refilled, the counter makes their CurrentChanged handlers
                // return early so filling a view does not move the highlight. A counter rather
                // than a bool keeps nested suppression correct.
                this.m_IgnoreCurrentChanged++;
                this.UpdateTabData(false);
                this.m_IgnoreCurrentChanged--;
            }
            catch (Exception ex) 
            {
                this.Cursor = Cursors.Default;
                this.textControl1.SetText(txt, null, null);
                MessageBox.Show(ex.ToString());
            }
            // Runs after both success and failure. The cursor is reset by UpdateTabData on success
            // or by the catch block on failure.
            this.toolStripProgressBar1.Visible = false;
            this.tsbStop.Visible = false;
            if (this.m_Proc != null) 
            {
                this.m_Proc.Dispose();
                this.m_Proc = null;
            }

            GC.Collect();
        }

        /// <summary>
        /// Maps the caption shown in the combo to the analyzer name given to
        /// CreateSpecificProcessor.
        /// </summary>
        private Dictionary<string, string> m_SpecAnals = new Dictionary<string, string>();

        /// <summary>
        /// The latest analysis. It is null from the start of a local run until Process returns, and
        /// it stays null after a failed local run.
        /// </summary>
        public AnalysisResult Result;

        /// <summary>
        /// First checks the server version. A null version means the server is unreachable, and a
        /// mismatch must be confirmed with Yes. The current text is then sent with a processor for
        /// the chosen text type and language, and the result is shown as in Run. Unlike Run, it
        /// does not clear the views first and shows no progress. The constructor hides this button.
        /// </summary>
        private void tsbRunOnServer_Click(object sender, EventArgs e)
        {
            string ep0 = "http://localhost:1111";
            this.Cursor = Cursors.WaitCursor;
            string ver;
            try
            {
                ver = ServerService.GetServerVersion(ep0);
                this.Cursor = Cursors.Default;
                if (ver == null)
                {
                    MessageBox.Show(string.Format("Сервер по {0} недоступен", ep0), 
                        "Ошибка");
                    return;
                }
                // Any answer other than Yes, Cancel included, stops here.
                if (ver != ProcessorService.Version)
                {
                    if (MessageBox.Show(string.Format(
                        "Версия на сервере {0} отличается от текущей версии {1}.\r\nВыполнить на сервере?", 
                        ver, ProcessorService.Version), "?", 
                        MessageBoxButtons.YesNoCancel) != DialogResult.Yes)
                        return;
                }
            }
            catch(Exception ex)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show(ex.Message, 
                    "Ошибка");
                return;
            }
            string txt = this.textControl1.Text;
            // With empty text nothing is sent, and Result and the views keep the previous
            // analysis.
            if (string.IsNullOrEmpty(txt))
                return;
            
            Dratalix.Morph.MorphLang la = new Dratalix.Morph.MorphLang();
            Dratalix.Morph.MorphLang.TryParse(this.tsbLang.Text ?? "", out la);

            this.Cursor = Cursors.WaitCursor;
            try
            {
                // m_Proc lives only during a local run: the server gets the analyzers of the chosen text type
                string an = null;
                this.m_SpecAnals.TryGetValue(this.toolStripComboBoxTextType.Text, out an);
                using (Processor proc = ProcessorService.CreateSpecificProcessor(an))
                    this.Result = ServerService.ProcessOnServer(ep0, proc, txt, la);
                List<Dratalix.Ner.TextAnnotation> res = new List<Dratalix.Ner.TextAnnotation>();
                foreach (Dratalix.Ner.Referent r in this.Result.Entities)
                {
                    if (r.InstanceOf.HideInGraph)
                        continue;
                    if (r.TypeName == "INSTRUMENT" || r.TypeName == "INSTRBLOCK" || 
                        r.TypeName == "TEXTPEACE" || r.TypeName == "BLOCK" ||
                        r.TypeName == "FRAGMENT")
                        continue;
                    res.AddRange(r.Occurrence);
                }
                this.textControl1.SetText(txt, res, this.Result.BaseLanguage);
                this.m_IgnoreCurrentChanged++;
                this.UpdateTabData(false);
                this.m_IgnoreCurrentChanged--;
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show(ex.Message, 
                    "Ошибка");
                return;
            }
        }

        /// <summary>
        /// Has effect only while a local run is in progress, since m_Proc is null otherwise.
        /// Disabling the button keeps a second click from being sent.
        /// </summary>
        private void tsbStop_Click(object sender, EventArgs e)
        {
            if (this.m_Proc != null) 
            {
                this.m_Proc.BreakProcess();
                this.tsbStop.Enabled = false;
            }
        }

        /// <summary>
        /// Gives Result only to the view on the selected tab. A view is reassigned only when its
        /// target differs by reference from Result or its Entities or Log, so switching tabs back
        /// and forth does not rebuild views that have not changed. updateAlwais forces a rebuild on
        /// tab 0 only. Case numbers follow the order the pages were added to tabControl1, not their
        /// TabIndex values.
        /// </summary>
        private void UpdateTabData(bool updateAlwais = false)
        {
            if (this.Result == null) 
                return;
            this.Cursor = Cursors.WaitCursor;

            int tabIndex = this.tabControl1.SelectedIndex;

            switch (tabIndex) 
            {
                case 0:
                    // The flags are reset to defaults, then one is set from tsbObjTreeType: 0 no
                    // grouping, 1 ownership tree, 2 general tree, 3 group by types. For example,
                    // index 1 keeps GroupByTypes true and adds DrawOwnershipTree. TargetList is
                    // assigned last, so the view builds with the final settings.
                    if (!object.ReferenceEquals(this.semObjectListControl1.TargetList, this.Result.Entities) || updateAlwais) 
                    {
                        semObjectListControl1.BaseLanguage = this.Result.BaseLanguage;
                        this.semObjectListControl1.DrawGeneralTree = false;
                        this.semObjectListControl1.DrawOwnershipTree = false;
                        this.semObjectListControl1.GroupByTypes = true;
                        this.semObjectListControl1.SortingObjects = this.checkBoxSort.Checked;
                        switch (this.tsbObjTreeType.SelectedIndex) 
                        {
                            case 0:
                                this.semObjectListControl1.GroupByTypes = false;
                                break;
                            case 1:
                                this.semObjectListControl1.DrawOwnershipTree = true;
                                break;
                            case 2:
                                this.semObjectListControl1.DrawGeneralTree = true;
                                break;
                            case 3:
                                this.semObjectListControl1.GroupByTypes = true;
                                break;
                        }
                        semObjectListControl1.BaseLanguage = this.Result.BaseLanguage;
                        this.semObjectListControl1.TargetList = this.Result.Entities;
                    }
                    break;
                case 1:
                    if (!object.ReferenceEquals(this.semObjectsGraphControl1.TargetList, this.Result.Entities)) 
                    {
                        semObjectsGraphControl1.BaseLanguage = this.Result.BaseLanguage;
                        this.semObjectsGraphControl1.TargetList = this.Result.Entities;
                    }
                    break;
                case 2:
                    if (!object.ReferenceEquals(this.morphologyControl1.Target, this.Result)) 
                        this.morphologyControl1.Target = this.Result;
                    break;
                case 3:
                    if (this.Result != null && !object.ReferenceEquals(this.tokensControl1.Target, this.Result)) 
                        this.tokensControl1.Target = this.Result;
                    break;
                case 4:
                    if (this.Result != null && !object.ReferenceEquals(this.historyControl1.TargetList, this.Result.Log)) 
                        this.historyControl1.TargetList = this.Result.Log;
                    break;
                case 5:
                    if (this.Result != null && !object.ReferenceEquals(this.semanticNewControl1.Target, this.Result)) 
                        this.semanticNewControl1.Target = this.Result;
                    break;
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Negative percentages leave the bar as it is, and a non-null UserState becomes the label
        /// text. The bar keeps its default 0..100 range, so percentages are expected within it.
        /// Application.DoEvents lets the UI repaint and handle the stop click while Process runs on
        /// this same thread.
        /// </summary>
        private void proc_Progress(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage >= 0) 
                this.toolStripProgressBar1.Value = e.ProgressPercentage;
            if (e.UserState != null) 
            {
                this.toolStripLabel1.Text = e.UserState.ToString();
                this.toolStrip1.Update();
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Highlights occurrences only when the chosen graph item is a Referent. Other items leave
        /// the current highlight as it is.
        /// </summary>
        private void semObjectsGraphControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (this.m_IgnoreCurrentChanged > 0) 
                return;
            this.Cursor = Cursors.WaitCursor;
            if (this.semObjectsGraphControl1.CurrentItem is Dratalix.Ner.Referent) 
                this.textControl1.HighlightTextFragments((this.semObjectsGraphControl1.CurrentItem as Dratalix.Ner.Referent).Occurrence);
            this.Cursor = Cursors.Default;
        }

        private void semObjectListControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (this.m_IgnoreCurrentChanged > 0) 
                return;
            this.Cursor = Cursors.WaitCursor;
            // A null selection leaves the previous highlight in place.
            if (this.semObjectListControl1.CurrentItem != null) 
                this.textControl1.HighlightTextFragments(this.semObjectListControl1.CurrentItem.Occurrence);
            this.Cursor = Cursors.Default;
        }

        private void morphologyControl1_CurrentSelectionChanged(object sender, EventArgs e)
        {
            if (this.m_IgnoreCurrentChanged > 0) 
                return;
            this.Cursor = Cursors.WaitCursor;
            if (this.morphologyControl1.CurrentSelection != null) 
                this.textControl1.HighlightTextFragments(this.morphologyControl1.CurrentSelection);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Semantic objects and containers carry only a character span. A temporary TextAnnotation
        /// built from BeginChar and EndChar is highlighted instead; other kinds of item leave the
        /// highlight unchanged.
        /// </summary>
        private void semanticNewControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) 
                return;
            this.Cursor = Cursors.WaitCursor;
            object cur = semanticNewControl1.Current;
            if (cur is Dratalix.Semantic.SemObject) 
                textControl1.HighlightTextFragments(new Dratalix.Ner.TextAnnotation(null, null, null) { BeginChar = (cur as Dratalix.Semantic.SemObject).BeginChar, 
                    EndChar = (cur as Dratalix.Semantic.SemObject).EndChar });
            else if (cur is Dratalix.Semantic.ISemContainer) 
                textControl1.HighlightTextFragments(new Dratalix.Ner.TextAnnotation(null, null, null) { BeginChar = (cur as Dratalix.Semantic.ISemContainer).BeginChar, 
                    EndChar = (cur as Dratalix.Semantic.ISemContainer).EndChar });
            this.Cursor = Cursors.Default;
        }

        private void historyControl1_HighlightItemChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) 
                return;
            this.Cursor = Cursors.WaitCursor;
            if (this.historyControl1.CurrentItemForHighlighting != null) 
                this.textControl1.HighlightTextFragments(this.historyControl1.CurrentItemForHighlighting.Occurrence);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Tokens also give only a span, so they are wrapped in a temporary TextAnnotation the same
        /// way as semantic items.
        /// </summary>
        private void tokensControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) 
                return;
            this.Cursor = Cursors.WaitCursor;
            if (this.tokensControl1.Current != null) 
                this.textControl1.HighlightTextFragments(new Dratalix.Ner.TextAnnotation(null, null, null) { BeginChar = this.tokensControl1.Current.BeginChar, 
                    EndChar = this.tokensControl1.Current.EndChar });
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// When exactly one file was opened, its name becomes the default save name. The text pane
        /// content is then written through TextHelper.WriteString1251ToFile, and errors are shown
        /// in a message box.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
        {
            if (this.openFileDialog1.FileNames != null && this.openFileDialog1.FileNames.Length == 1) 
                this.saveFileDialog1.FileName = this.openFileDialog1.FileNames[0];
            if (this.saveFileDialog1.ShowDialog() != DialogResult.OK) 
                return;
            try 
            {
                TextHelper.WriteString1251ToFile(this.textControl1.Text, this.saveFileDialog1.FileName);
            }
            catch (Exception ex) 
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateTabData(false);
        }

        /// <summary>
        /// Clearing TargetList makes the reference check in UpdateTabData fail, so the list is
        /// rebuilt with the new grouping if tab 0 is shown.
        /// </summary>
        private void comboBoxTreeType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.semObjectListControl1.TargetList = null;
            this.UpdateTabData(false);
        }

        public event EventHandler ToRepositoryClick;

        /// <summary>
        /// Sorting changes only how the same Entities list is displayed, so the reference check
        /// alone would skip it; passing true forces the rebuild.
        /// </summary>
        private void checkBoxSort_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateTabData(true);
        }

        private Processor m_Proc = null;
        /// <summary>
        /// Above zero while views are refilled after a run. Every selection handler returns early
        /// while it is above zero.
        /// </summary>
        private int m_IgnoreCurrentChanged = 0;

        private void semObjectListControl1_Load(object sender, EventArgs e)
        {

        }
    }
}
