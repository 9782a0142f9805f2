/*
 * Hosts one text and its analysis. Text comes from files or the editor and goes through a
 * Processor, either locally in Run or on a local server in tsbRunOnServer_Click. Both paths store
 * Result, mark the visible entities' occurrences in textControl1, and call UpdateTabData while
 * m_IgnoreCurrentChanged is raised. UpdateTabData binds only the view on the selected tab, so
 * other views are filled when their tab is opened, and selecting an item in a view highlights its
 * text range. m_Proc is replaced when the text type changes, and its Progress event drives the
 * toolstrip progress bar, label and stop button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Dratalix.Ner.Test
{
    public partial class OneTextControl : UserControl
    {
        /// <summary>
        /// Latest analysis result. Run sets it to null before processing and only stores a new one
        /// on success, so while it is null UpdateTabData does nothing.
        /// </summary>
        public AnalysisResult Result;

        /// <summary>
        /// Processor used by Run, tsbStop_Click and tsbChooseAnals_Click, and passed to the server
        /// call. proc_Progress is subscribed to it, and the handler is removed from the old
        /// instance before a replacement is hooked up.
        /// </summary>
        Processor m_Proc;

        /// <summary>
        /// Counter rather than a flag, so nested increments and decrements balance. While it is
        /// above zero, every view selection handler returns at once, so rebinding views does not
        /// move the highlight in the text.
        /// </summary>
        int m_IgnoreCurrentChanged;

        /// <summary>
        /// Maps a caption shown in toolStripComboBoxTextType to the analyzer name passed to
        /// CreateSpecificProcessor. When captions repeat, the first analyzer keeps the entry.
        /// </summary>
        Dictionary<string, string> m_SpecAnals = new Dictionary<string, string>();

        /// <summary>
        /// Builds the UI, fills the text-type list with specific analyzers, restores the last text,
        /// and creates the default processor.
        /// </summary>
        public OneTextControl()
        {
            InitializeComponent ();

            // In the designer, skip everything that reads settings or calls the processor
            // services.
            if (this.DesignMode)
                return;
            this.semObjectListControl1.SmallNodeSize = true;

            // Use the saved text folder if it still exists, otherwise the Texts subfolder of the
            // application base directory. The ?? "" turns a null setting into a path that
            // Directory.Exists reports as missing.
            if (System.IO.Directory.Exists(Properties.Settings.Default.TextDir ?? ""))
                this.openFileDialog1.InitialDirectory = Properties.Settings.Default.TextDir;
            else
                this.openFileDialog1.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "Texts\\";
            // The empty item sits at index 0 and means no specific analyzer. The selection handler
            // treats only index > 0 as specific, and TryGetValue for "" leaves the name null.
            this.toolStripComboBoxTextType.Items.Add("");
            foreach (Analyzer a in ProcessorService.Analyzers)
            {
                // Only analyzers with IsSpecific are listed. A caption already in the dictionary
                // is skipped so that Add does not throw on a duplicate key.
                if (!a.IsSpecific)
                    continue;
                if (m_SpecAnals.ContainsKey(a.Caption))
                    continue;
                this.toolStripComboBoxTextType.Items.Add(a.Caption);
                m_SpecAnals.Add(a.Caption, a.Name);
            }
            // Lets the whole list show without scrolling; for example, three specific analyzers
            // plus the empty item give 4 items and a limit of 5.
            this.toolStripComboBoxTextType.MaxDropDownItems = this.toolStripComboBoxTextType.Items.Count + 1;

            // Restore the previous text, which Run saves only when it is under 1000 characters;
            // otherwise show a built-in sample. Null annotations and language show plain text.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LastText))
                this.textControl1.SetText(Properties.Settings.Default.LastText, null, null);
            else
            {
                this.textControl1.SetText("Единственным конкурентом «Трансмаша» на этом тендере было ООО «Плассер Алека Рейл Сервис», основным владельцами которого является австрийская компания «СТЦ-Холдинг ГМБХ». До конца 2011 г. эта же фирма была совладельцем «Трансмаша» вместе с «Тако» Смирнова. Зато совладельцем «Плассера», также до конца 2011 г., был тот самый Ганс Мюллер, который имеет четверть акций «Трансмаша». ", null, null);
            }

            // The progress bar, status label and stop button stay hidden until Run shows them.
            this.toolStripProgressBar1.Visible = false;
            this.toolStripLabel1.Visible = false;
            this.tsbStop.Visible = false;

            // Tree type 1 is the ownership tree in UpdateTabData, and correction index 1 turns on
            // word merging only in Run. The tree-type change fires its handler, but UpdateTabData
            // returns because Result is still null.
            this.comboBoxTreeType.SelectedIndex = 1;
            this.tsbCorr.SelectedIndex = 1;

            // Creates the default processor and hooks progress reporting.
            m_Proc = ProcessorService.CreateProcessor();
            m_Proc.Progress += new ProgressChangedEventHandler(proc_Progress);
        }

        /// <summary>
        /// Joins the plain text of every selected file and runs the analysis on the result.
        /// </summary>
        void bOpen_Click(object sender, EventArgs e)
        {
            // Reopen the dialog in the folder of the previously opened file.
            if(!string.IsNullOrEmpty(this.openFileDialog1.FileName))
                openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(this.openFileDialog1.FileName);
            if (this.openFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                // Remember the first file's folder for the next session.
                Dratalix.Ner.Test.Properties.Settings.Default.TextDir = System.IO.Path.GetDirectoryName(this.openFileDialog1.FileNames[0]);
                Dratalix.Ner.Test.Properties.Settings.Default.Save();
                StringBuilder txt = new StringBuilder();
                for (int ii = 0; ii < this.openFileDialog1.FileNames.Length; ii++)
                {
                    Unitext.UnitextDocument doc = Unitext.UnitextService.CreateDocument(this.openFileDialog1.FileNames[ii], null, null);
                    // Files for which CreateDocument returns null add no text.
                    if (doc == null)
                        continue;
                    // Two line breaks go before each file's text except the one at index 0.
                    if (ii > 0)
                        txt.Append("\r\n\r\n");
                    doc.GetPlaintext(txt, null);
                    // The title is the first file's name, with a suffix appended once, at the
                    // second file, when several files are opened.
                    if (ii == 0)
                        this.Text = System.IO.Path.GetFileName(this.openFileDialog1.FileNames[ii]);
                    else if (ii == 1)
                        Text += " и др.";
                }
                Run(txt.ToString());
            }
            catch (System.Exception ex)
            {
                // Any failure while reading or processing is shown as the full exception text.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Reruns the analysis on the editor's current text.
        /// </summary>
        void bRun_Click(object sender, EventArgs e)
        {
            Run(this.textControl1.Text);
        }

        /// <summary>
        /// Picking a specific type clears sorting, which fires checkBoxSort_CheckedChanged on the
        /// old result. The processor is then swapped and the text is reprocessed.
        /// </summary>
        void toolStripComboBoxTextType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.toolStripComboBoxTextType.SelectedIndex > 0)
                this.checkBoxSort.Checked = false;
            string name = null;
            // A caption missing from the map, such as the empty item, leaves name null for
            // CreateSpecificProcessor.
            m_SpecAnals.TryGetValue(this.toolStripComboBoxTextType.Text, out name);
            // Unhook from the old processor so it no longer drives the progress UI.
            if (m_Proc != null)
                m_Proc.Progress -= new ProgressChangedEventHandler(proc_Progress);
            m_Proc = ProcessorService.CreateSpecificProcessor(name);
            m_Proc.Progress += new ProgressChangedEventHandler(proc_Progress);

            Run(this.textControl1.Text);
        }

        /// <summary>
        /// Opens a form to choose analyzers on the current m_Proc; a later text-type change creates
        /// a new processor.
        /// </summary>
        void tsbChooseAnals_Click(object sender, EventArgs e)
        {
            Test.GUI.ChooseAnalyzersForm.Process(m_Proc);
        }


        /// <summary>
        /// Processes txt synchronously on the UI thread, then shows the annotated text and
        /// refreshes the selected view.
        /// </summary>
        void Run(string txt)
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
                // Forces a repaint now, because the thread stays busy until processing ends.
                this.toolStrip1.Update();

                // Drop every reference to the previous result, both in the views and in Result, so
                // that the GC.Collect below can reclaim it before the new run.
                this.semObjectListControl1.TargetList = null;
                this.semObjectsGraphControl1.TargetList = null;
                this.semanticNewControl1.Target = null;
                this.morphologyControl1.Target = null;
                this.tokensControl1.Target = null;
                this.historyControl1.TargetList = null;
                Result = null;
                this.textControl1.Text = null;

                System.GC.Collect();
                this.toolStripLabel1.Text = "Начало обработки...";
                this.toolStrip1.Update();

                Dratalix.Morph.MorphLang lang = new Dratalix.Morph.MorphLang();
                // The language comes from tsbLang's text; ?? "" keeps a null Text away from
                // TryParse.
                Dratalix.Morph.MorphLang.TryParse(this.tsbLang.Text ?? "", out lang);

                // Only texts shorter than 1000 characters are saved for the constructor to
                // restore.
                if (txt.Length < 1000)
                {
                    Dratalix.Ner.Test.Properties.Settings.Default.LastText = txt;
                    Dratalix.Ner.Test.Properties.Settings.Default.Save();
                }
                // объект анализа
                SourceOfAnalysis sofa = new SourceOfAnalysis(txt);
                // tsbCorr indices map to 0 no correction, 1 merging, 2 correction, 3 both; for
                // example, index 3 sets both flags. Any other index, such as -1 when the user
                // typed into the combo, sets neither flag.
                if (this.tsbCorr.SelectedIndex == 1 || this.tsbCorr.SelectedIndex == 3)
                    sofa.DoWordsMergingByMorph = true;
                if (this.tsbCorr.SelectedIndex == 2 || this.tsbCorr.SelectedIndex == 3)
                    sofa.DoWordCorrectionByMorph = true;

                // Blocks until processing ends. proc_Progress pumps messages meanwhile, so a Stop
                // click can reach BreakProcess.
                Result = m_Proc.Process(sofa, null, lang);

                List<TextAnnotation> ann = new List<TextAnnotation>();
                // Every occurrence of each entity becomes a text mark, except entities whose type
                // is hidden in the graph and the listed structural type names.
                foreach (Dratalix.Ner.Referent r in this.Result.Entities)
                {
                    // скрытые сущности - исключаем
                    if (r.InstanceOf.HideInGraph)
                        continue;
                    if (r.TypeName == "INSTRUMENT" || r.TypeName == "INSTRBLOCK" || r.TypeName == "TEXTPEACE" || r.TypeName == "BLOCK" ||
                        r.TypeName == "FRAGMENT")
                        continue;
                    foreach (TextAnnotation ta in r.Occurrence)
                    {
                        ann.Add(ta);
                    }
                }

                // Put back the processed text, now with annotations and the result's base
                // language.
                textControl1.SetText(txt, ann, this.Result.BaseLanguage);

                // Mute the selection handlers while a view is rebound to the new result.
                m_IgnoreCurrentChanged++;
                UpdateTabData();
                m_IgnoreCurrentChanged--;

            }
            catch (System.Exception ex)
            {
                // On failure, show the text unmarked and report the exception. On success,
                // UpdateTabData resets the cursor.
                this.Cursor = Cursors.Default;
                textControl1.SetText(txt, null, null);
                MessageBox.Show(ex.ToString());
            }
            // Runs on both paths; the status label stays visible with its last message.
            this.toolStripProgressBar1.Visible = false;
            this.tsbStop.Visible = false;
            System.GC.Collect();
        }

        /// <summary>
        /// Checks the server's version before sending the text. A null version means unreachable,
        /// and a mismatch continues only when the user answers Yes.
        /// </summary>
        void tsbRunOnServer_Click(object sender, EventArgs e)
        {
            string url = "http://localhost:1111";
            this.Cursor = Cursors.WaitCursor;
            string ver;
            try
            {
                ver = ServerService.GetServerVersion(url);
                this.Cursor = Cursors.Default;
                if (ver == null)
                {
                    MessageBox.Show(string.Format("Сервер по {0} недоступен", url), "Ошибка");
                    return;
                }
                else if (ver != ProcessorService.Version)
                {
                    if (MessageBox.Show(string.Format("Версия на сервере {0} отличается от текущей версии {1}.\r\nВыполнить на сервере?", ver, ProcessorService.Version), "?", MessageBoxButtons.YesNoCancel) != DialogResult.Yes)
                        return;
                }
            }
            catch (System.Exception ex)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show(ex.Message, "Ошибка");
                return;
            }
            // An empty editor sends nothing.
            string text = this.textControl1.Text;
            if (string.IsNullOrEmpty(text))
                return;
            // Same under-1000-character rule as Run for saving the last text.
            if (text.Length < 1000)
            {
                Dratalix.Ner.Test.Properties.Settings.Default.LastText = text;
                Dratalix.Ner.Test.Properties.Settings.Default.Save();
            }
            Dratalix.Morph.MorphLang lang = new Dratalix.Morph.MorphLang();
            Dratalix.Morph.MorphLang.TryParse(this.tsbLang.Text ?? "", out lang);
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // Unlike Run, the views and Result are not cleared first, so if this call throws
                // the previous result stays shown.
                this.Result = ServerService.ProcessOnServer(url, this.m_Proc, text, lang);
                List<TextAnnotation> ann = new List<TextAnnotation>();
                foreach (Dratalix.Ner.Referent r in this.Result.Entities)
                {
                    // скрытые сущности - исключаем
                    if (r.InstanceOf.HideInGraph)
                        continue;
                    if (r.TypeName == "INSTRUMENT" || r.TypeName == "INSTRBLOCK" || r.TypeName == "TEXTPEACE" || r.TypeName == "BLOCK" ||
                        r.TypeName == "FRAGMENT")
                        continue;
                    foreach (TextAnnotation ta in r.Occurrence)
                    {
                        ann.Add(ta);
                    }
                }
                textControl1.SetText(text, ann, this.Result.BaseLanguage);

                // Same muted rebinding as in Run.
                m_IgnoreCurrentChanged++;
                UpdateTabData();
                m_IgnoreCurrentChanged--;
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show(ex.Message, "Ошибка");
            }
        }

        /// <summary>
        /// Asks the current processor to stop. The button is disabled so it works once per run, and
        /// Run enables it again.
        /// </summary>
        void tsbStop_Click(object sender, EventArgs e)
        {
            if (m_Proc != null)
            {
                m_Proc.BreakProcess();
                tsbStop.Enabled = false;
            }
        }


        /// <summary>
        /// Binds the selected tab's view to Result. Tabs are indexed in the order they were added:
        /// entity list, graph, morphology, tokens, history, semantics. A view is only rebound when
        /// it does not already hold this Result, compared by reference; updateAlwais forces the
        /// rebind for the list tab only.
        /// </summary>
        void UpdateTabData(bool updateAlwais = false)
        {
            if (Result == null)
                return;
            this.Cursor = Cursors.WaitCursor;
            switch (tabControl1.SelectedIndex)
            {
                case 0:
                    // All three layout flags are reset first, then the tree-type choice changes
                    // one of them. For example, index 2 leaves GroupByTypes true and sets
                    // DrawGeneralTree, while index 0 turns grouping off.
                    if (semObjectListControl1.TargetList != Result.Entities || updateAlwais)
                    {
                        semObjectListControl1.BaseLanguage = Result.BaseLanguage;
                        semObjectListControl1.DrawGeneralTree = false;
                        semObjectListControl1.DrawOwnershipTree = false;
                        semObjectListControl1.GroupByTypes = true;
                        semObjectListControl1.SortingObjects = this.checkBoxSort.Checked;
                        switch (this.comboBoxTreeType.SelectedIndex)
                        {
                            case 0: semObjectListControl1.GroupByTypes = false; break;
                            case 1: semObjectListControl1.DrawOwnershipTree = true; break;
                            case 2: semObjectListControl1.DrawGeneralTree = true; break;
                            case 3: semObjectListControl1.GroupByTypes = true; break;
                        }
                        semObjectListControl1.BaseLanguage = Result.BaseLanguage;
                        semObjectListControl1.TargetList = Result.Entities;
                    }
                    break;
                case 1:
                    if (semObjectsGraphControl1.TargetList != Result.Entities)
                    {
                        semObjectsGraphControl1.BaseLanguage = Result.BaseLanguage;
                        semObjectsGraphControl1.TargetList = Result.Entities;
                    }
                    break;
                case 2:
                    if (morphologyControl1.Target != Result)
                        morphologyControl1.Target = Result;
                    break;
                case 3:
                    if (Result != null && tokensControl1.Target != Result)
                        tokensControl1.Target = Result;
                    break;
                case 4:
                    if (Result != null && historyControl1.TargetList != this.Result.Log)
                        historyControl1.TargetList = this.Result.Log;
                    break;
                case 5:
                    if (this.semanticNewControl1.Target != this.Result)
                        this.semanticNewControl1.Target = this.Result;
                    break;
            }
            // Sorting and tree type only affect the entity list, so they show only on that tab.
            this.checkBoxSort.Visible = tabControl1.SelectedIndex == 0;
            this.comboBoxTreeType.Visible = tabControl1.SelectedIndex == 0;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Negative percentages leave the bar where it is, and a non-null UserState becomes the
        /// status text. DoEvents lets the UI handle input, such as Stop, during synchronous
        /// processing.
        /// </summary>
        void proc_Progress(object sender, ProgressChangedEventArgs e)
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
        /// Only Referent items from the graph have occurrences to highlight.
        /// </summary>
        private void semObjectsGraphControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0)
                return;
            this.Cursor = Cursors.WaitCursor;
            if (semObjectsGraphControl1.CurrentItem is Referent)
                this.textControl1.HighlightTextFragments((semObjectsGraphControl1.CurrentItem as Referent).Occurrence);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Highlights all occurrences of the selected entity in the list.
        /// </summary>
        private void semObjectListControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0)
                return;
            this.Cursor = Cursors.WaitCursor;
            if(semObjectListControl1.CurrentItem != null)
                this.textControl1.HighlightTextFragments(semObjectListControl1.CurrentItem.Occurrence);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Morphology selection is passed to the text control as it is.
        /// </summary>
        private void morphologyControl1_CurrentSelectionChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0)
                return;
            this.Cursor = Cursors.WaitCursor;
            if (morphologyControl1.CurrentSelection != null)
                this.textControl1.HighlightTextFragments(morphologyControl1.CurrentSelection);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Highlights the occurrences of the history item chosen for highlighting.
        /// </summary>
        void historyControl1_HighlightItemChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0)
                return;
            this.Cursor = Cursors.WaitCursor;
            if (historyControl1.CurrentItemForHighlighting != null)
                this.textControl1.HighlightTextFragments(historyControl1.CurrentItemForHighlighting.Occurrence);
            this.Cursor = Cursors.Default;
        }

        private void tokensControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0)
                return;
            this.Cursor = Cursors.WaitCursor;
            // Wraps the token's character range in a temporary annotation so the text control can
            // highlight it.
            if (this.tokensControl1.Current != null)
                this.textControl1.HighlightTextFragments(new TextAnnotation(null, null, null) { BeginChar = this.tokensControl1.Current.BeginChar, EndChar = tokensControl1.Current.EndChar });
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Containers use their own range, and a SemObject uses its first token's range. The
        /// variable len holds an end character, and nothing is highlighted when it is 0, for
        /// example for a SemObject without tokens.
        /// </summary>
        private void semanticNewControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0)
                return;
            this.Cursor = Cursors.WaitCursor;
            if (this.semanticNewControl1.Current != null)
            {
                int pos = 0;
                int len = 0;
                if (this.semanticNewControl1.Current is Dratalix.Semantic.ISemContainer)
                {
                    pos = (this.semanticNewControl1.Current as Dratalix.Semantic.ISemContainer).BeginChar;
                    len = (this.semanticNewControl1.Current as Dratalix.Semantic.ISemContainer).EndChar;
                }
                else if (this.semanticNewControl1.Current is Dratalix.Semantic.SemObject)
                {
                    Dratalix.Semantic.SemObject obj = this.semanticNewControl1.Current as Dratalix.Semantic.SemObject;
                    if (obj.Tokens.Count > 0)
                    {
                        pos = obj.Tokens[0].BeginChar;
                        len = obj.Tokens[0].EndChar;
                    }
                }
                if (len > 0)
                    this.textControl1.HighlightTextFragments(new TextAnnotation(null, null, null) { BeginChar = pos, EndChar = len });
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Suggests the opened file's name only when exactly one file was loaded, then writes the
        /// editor text through TextHelper.
        /// </summary>
        void bSave_Click(object sender, EventArgs e)
        {
            if (this.openFileDialog1.FileNames != null && this.openFileDialog1.FileNames.Length == 1)
                this.saveFileDialog1.FileName = this.openFileDialog1.FileNames[0];
            if (this.saveFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                Dratalix.Util.TextHelper.WriteString1251ToFile(this.textControl1.Text, this.saveFileDialog1.FileName);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTabData();
        }

        /// <summary>
        /// Clearing TargetList makes UpdateTabData's reference check fail, so the list is rebuilt
        /// with the new tree type.
        /// </summary>
        void comboBoxTreeType_SelectedIndexChanged(object sender, EventArgs e)
        {
            semObjectListControl1.TargetList = null;
            UpdateTabData();
        }

        void bAddToRepository_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reinterprets the text: it is encoded with code page 1252 and the bytes are decoded as
        /// code page 1251.
        /// </summary>
        void tsbTransform1251_Click(object sender, EventArgs e)
        {
            string str = this.textControl1.Text;
            if (string.IsNullOrEmpty(str))
                return;
            try
            {
                byte[] b = Encoding.GetEncoding(1252).GetBytes(str);
                str = Encoding.GetEncoding(1251).GetString(b);
                this.textControl1.Text = str;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Forces the entity list to rebuild with the new sort setting.
        /// </summary>
        void checkBoxSort_CheckedChanged(object sender, EventArgs e)
        {
            UpdateTabData(true);
        }

        /// <summary>
        /// After a folder is chosen, shows a status message, pumps messages so it paints, disables
        /// the button, then hides the message.
        /// </summary>
        void tsbKladr_Click(object sender, EventArgs e)
        {
            if (this.folderBrowserDialogKladr.ShowDialog() != DialogResult.OK)
                return;
            this.Cursor = Cursors.WaitCursor;
            this.toolStripLabel1.Visible = true;
            this.toolStripLabel1.Text = "Идёт загрузка КЛАДР...";
            Application.DoEvents();
            try
            {
                this.tsbKladr.Enabled = false;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            this.toolStripLabel1.Visible = false;
            this.Cursor = Cursors.Default;

        }
    }
}
