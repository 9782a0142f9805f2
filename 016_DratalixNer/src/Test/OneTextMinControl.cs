/*
 * Runs entity extraction on one text and shows the result in a text pane and a set of tabs. Text
 * comes either from loaded files or from the editor, and Run builds a SourceOfAnalysis from the
 * toolbar choices (specific analyzer, language, correction mode). It stores the processor's
 * AnalysisResult in Result and marks entity occurrences in textControl1. UpdateTabData then hands
 * Result only to the control on the selected tab, and tab switches or option changes call it
 * again. Selection events from each view highlight the matching span in the text, except while
 * m_IgnoreCurrentChanged is raised; m_Proc exposes the running processor to the stop button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

using Dratalix.Unitext;
using Dratalix.Ner;
using Dratalix.Morph;

namespace Dratalix.Ner.Test
{
    public partial class OneTextMinControl : UserControl
    {
        /// <summary>
        /// Last analysis result. It is set to null at the start of every run and stays null if
        /// processing throws, and UpdateTabData does nothing while it is null.
        /// </summary>
        public AnalysisResult Result;

        /// <summary>
        /// Processor of the run in progress, set in Run and read by tsbStop_Click; Run disposes it
        /// and sets it back to null before returning.
        /// </summary>
        Processor m_Proc;

        /// <summary>
        /// Maps the analyzer caption shown in toolStripComboBoxTextType to the analyzer Name given
        /// to CreateSpecificProcessor; keying by caption means an analyzer whose caption is already
        /// present is not listed again.
        /// </summary>
        Dictionary<string, string> m_SpecAnals = new Dictionary<string, string>();

        public OneTextMinControl()
        {
            InitializeComponent();
            // Runtime setup below is skipped when DesignMode reports true.
            if (this.DesignMode)
                return;

            semObjectListControl1.SmallNodeSize = true;
            // The open dialog starts in the saved TextDir if that folder exists, otherwise in a
            // Texts folder under the application base directory; an exception while reading the
            // setting also falls back to Texts.
            try
            {
                if (System.IO.Directory.Exists(Properties.Settings.Default.TextDir ?? ""))
                    openFileDialog1.InitialDirectory = Properties.Settings.Default.TextDir;
                else
                    openFileDialog1.InitialDirectory = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Texts");
            }
            catch
            {
                openFileDialog1.InitialDirectory = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Texts");
            }

            // The empty first entry means "no specific analyzer": Run finds no caption "" in
            // m_SpecAnals, so the processor is created with a null name.
            toolStripComboBoxTextType.Items.Add("");
            foreach (Analyzer analyzer in ProcessorService.Analyzers)
            {
                if (analyzer.IsSpecific)
                {
                    if (!m_SpecAnals.ContainsKey(analyzer.Caption))
                    {
                        toolStripComboBoxTextType.Items.Add(analyzer.Caption);
                        m_SpecAnals.Add(analyzer.Caption, analyzer.Name);
                    }
                }
            }
            // Room for every entry, so the list opens without a scrollbar.
            toolStripComboBoxTextType.MaxDropDownItems = toolStripComboBoxTextType.Items.Count + 1;

            // Sample text without annotations, so the control can be run at once without loading a
            // file.
            textControl1.SetText("SDK Dratalix разрабатывается с 2011 года российским программистом Иваном Петровым, проживающим в Москве на Красной площади в доме номер один на втором этаже. Конкурентов у него много: Abbyy, Yandex, ООО \"Russian Context Optimizer\" (RCO) и другие компании. Он планирует продать SDK за 1.120.000.001,99 (миллиард сто двадцать миллионов один рубль 99 копеек) рублей, без НДС.", null, null);

            // Progress widgets stay hidden until Run shows them.
            toolStripProgressBar1.Visible = false;
            toolStripLabel1.Visible = false;
            tsbStop.Visible = false;

            // Index 1 makes UpdateTabData draw the ownership tree. Setting it raises
            // comboBoxTreeType_SelectedIndexChanged, which does nothing yet because Result is
            // still null.
            tsbObjTreeType.SelectedIndex = 1;

            // Index 1 turns on word merging only (see the mapping in Run).
            tsbCorr.SelectedIndex = 1;
        }

        private void bOpen_Click(object sender, EventArgs e)
        {
            // Reopens the dialog in the folder of the last chosen file.
            if (!String.IsNullOrEmpty(openFileDialog1.FileName))
                openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(openFileDialog1.FileName);
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                // Remembering the folder is best effort; a failure here must not stop the files
                // from loading.
                try
                {
                    Properties.Settings.Default.TextDir = System.IO.Path.GetDirectoryName(openFileDialog1.FileNames[0]);
                    Properties.Settings.Default.Save();
                }
                catch
                {
                }
                // Plain text of every file CreateDocument can read is joined, with a blank line
                // (two CRLFs) before each file after the first; unreadable files give null and are
                // skipped. For files a.txt, b.txt and c.txt the title becomes "a.txt и др.".
                StringBuilder all = new StringBuilder();
                for (int i = 0; i < openFileDialog1.FileNames.Length; i++)
                {
                    UnitextDocument doc = UnitextService.CreateDocument(openFileDialog1.FileNames[i], null, null);
                    if (doc != null)
                    {
                        if (i > 0) all.Append("\r\n\r\n");
                        doc.GetPlaintext(all, null);
                        if (i == 0) this.Text = System.IO.Path.GetFileName(openFileDialog1.FileNames[i]);
                        else if (i == 1) this.Text += " и др.";
                    }
                }
                Run(all.ToString());
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void bRun_Click(object sender, EventArgs e)
        {
            Run(textControl1.Text);
        }

        /// <summary>
        /// Picking a specific analyzer unchecks sorting, which raises checkBoxSort_CheckedChanged
        /// and refreshes the views from the old Result before Run reprocesses the editor text.
        /// </summary>
        private void toolStripComboBoxTextType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (toolStripComboBoxTextType.SelectedIndex > 0)
                checkBoxSort.Checked = false;
            Run(textControl1.Text);
        }

        /// <summary>
        /// Old results are detached from every view and Result is cleared before processing, so
        /// GC.Collect can reclaim them before the new run allocates. On an exception the text is
        /// shown again without annotations and the message is displayed.
        /// </summary>
        void Run(string txt)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                toolStripProgressBar1.Visible = true;
                toolStripProgressBar1.Value = 0;
                tsbStop.Visible = true;
                tsbStop.Enabled = true;
                toolStripLabel1.Visible = true;
                toolStripLabel1.Text = "Сброс предыдущего результата...";
                // Processing runs synchronously on the UI thread, so the toolbar is repainted
                // explicitly before the long call.
                toolStrip1.Update();

                semObjectListControl1.TargetList = null;
                semObjectsGraphControl1.TargetList = null;
                morphologyControl1.Target = null;
                semanticNewControl1.Target = null;
                tokensControl1.Target = null;
                historyControl1.TargetList = null;
                Result = null;

                textControl1.Text = null;

                System.GC.Collect();

                String specAnalyzer = null;
                m_SpecAnals.TryGetValue(toolStripComboBoxTextType.Text, out specAnalyzer);
                toolStripLabel1.Text = "Начало обработки...";
                toolStrip1.Update();
                MorphLang lang = new MorphLang();
                MorphLang.TryParse(tsbLang.Text ?? "", out lang);
                Processor proc = ProcessorService.CreateSpecificProcessor(specAnalyzer);
                proc.Progress += new ProgressChangedEventHandler(proc_Progress);
                m_Proc = proc;
                SourceOfAnalysis sourceOf = new SourceOfAnalysis(txt);
                // tsbCorr index mapping: 0 changes nothing, 1 merges words, 2 corrects words, 3
                // does both; for example index 3 sets both flags below.
                if (tsbCorr.SelectedIndex == 1 || tsbCorr.SelectedIndex == 3)
                    sourceOf.DoWordsMergingByMorph = true;
                if (tsbCorr.SelectedIndex == 2 || tsbCorr.SelectedIndex == 3)
                    sourceOf.DoWordCorrectionByMorph = true;
                Result = proc.Process(sourceOf, null, lang);
                proc.Progress -= new ProgressChangedEventHandler(proc_Progress);
                // Collects occurrences of entities to mark in the text, skipping types hidden in
                // the graph and the listed structural type names.
                List<TextAnnotation> anns = new List<TextAnnotation>();
                foreach (Referent ent in Result.Entities)
                {
                    if (ent.InstanceOf.HideInGraph) continue;
                    if (ent.TypeName == "INSTRUMENT") continue;
                    if (ent.TypeName == "INSTRBLOCK") continue;
                    if (ent.TypeName == "TEXTPEACE") continue;
                    if (ent.TypeName == "BLOCK") continue;
                    if (ent.TypeName == "FRAGMENT") continue;
                    anns.AddRange(ent.Occurrence);
                }
                textControl1.SetText(txt, anns, Result.BaseLanguage);
                // Raised while the views are refilled, so CurrentChanged events they fire during
                // loading do not move the highlight.
                m_IgnoreCurrentChanged++;
                UpdateTabData();
                m_IgnoreCurrentChanged--;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                textControl1.SetText(txt, null, null);
                MessageBox.Show(ex.ToString());
            }
            // Runs after success and failure alike: hides the progress widgets and disposes the
            // processor so tsbStop_Click no longer reaches it.
            toolStripProgressBar1.Visible = false;
            tsbStop.Visible = false;
            if (m_Proc != null)
            {
                // очистка
                m_Proc.Dispose();
                m_Proc = null;
            }
            GC.Collect();
        }

        /// <summary>
        /// Clicks can arrive during Run only because proc_Progress pumps messages; the button is
        /// disabled so the break is requested once.
        /// </summary>
        private void tsbStop_Click(object sender, EventArgs e)
        {
            if (m_Proc != null)
            {
                m_Proc.BreakProcess();
                tsbStop.Enabled = false;
            }
        }

        /// <summary>
        /// Only the selected tab's control is filled, so unused views cost nothing until shown.
        /// Each case compares the control's current target with Result and skips reassignment when
        /// equal; updateAlwais forces a rebuild only for the object list on tab 0.
        /// </summary>
        void UpdateTabData(bool updateAlwais=false)
        {
            if (Result == null)
                return;
            this.Cursor = Cursors.WaitCursor;

            int ind = tabControl1.SelectedIndex;
            switch (ind)
            {
                case 0:
                    // All grouping flags are reset first, then tsbObjTreeType picks one: 0 no
                    // grouping, 1 ownership tree, 2 general tree, 3 grouping by types. For indices
                    // 1 and 2 GroupByTypes stays true from the reset.
                    if (semObjectListControl1.TargetList != Result.Entities || updateAlwais)
                    {
                        semObjectListControl1.BaseLanguage = Result.BaseLanguage;
                        semObjectListControl1.DrawGeneralTree = false;
                        semObjectListControl1.DrawOwnershipTree = false;
                        semObjectListControl1.GroupByTypes = true;
                        semObjectListControl1.SortingObjects = checkBoxSort.Checked;
                        switch (tsbObjTreeType.SelectedIndex)
                        {
                            case 0:
                                semObjectListControl1.GroupByTypes = false;
                                break;
                            case 1:
                                semObjectListControl1.DrawOwnershipTree = true;
                                break;
                            case 2:
                                semObjectListControl1.DrawGeneralTree = true;
                                break;
                            case 3:
                                semObjectListControl1.GroupByTypes = true;
                                break;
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
                    if (Result != null )
                    {
                        if (tokensControl1.Target != Result)
                            tokensControl1.Target = Result;
                    }
                    break;
                case 4:
                    if (Result != null)
                    {
                        if (historyControl1.TargetList != Result.Log)
                            historyControl1.TargetList = Result.Log;
                    }
                    break;
                case 5:
                    if (Result != null)
                    {
                        if (semanticNewControl1.Target != Result)
                            semanticNewControl1.Target = Result;
                    }
                    break;
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Negative percentages leave the bar as it is; a non-null UserState becomes the status
        /// text. Application.DoEvents lets the stop button and repaints be handled during the
        /// synchronous run, so other handlers can run inside Process.
        /// </summary>
        void proc_Progress(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage >= 0)
                toolStripProgressBar1.Value = e.ProgressPercentage;
            if (e.UserState != null)
            {
                toolStripLabel1.Text = e.UserState.ToString();
                toolStrip1.Update();
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Highlights the text occurrences of the selected graph item when it is a Referent.
        /// </summary>
        private void semObjectsGraphControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) return;
            this.Cursor = Cursors.WaitCursor;
            if (semObjectsGraphControl1.CurrentItem is Referent)
                textControl1.HighlightTextFragments((semObjectsGraphControl1.CurrentItem as Referent).Occurrence);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Counter rather than flag, so nested raise and lower pairs keep suppression until the
        /// outermost one ends.
        /// </summary>
        int m_IgnoreCurrentChanged;

        /// <summary>
        /// Highlights the occurrences of the selected entity in the text pane.
        /// </summary>
        private void semObjectListControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) return;
            this.Cursor = Cursors.WaitCursor;
            if (semObjectListControl1.CurrentItem != null)
                textControl1.HighlightTextFragments(semObjectListControl1.CurrentItem.Occurrence);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Highlights the text fragments selected in the morphology view.
        /// </summary>
        private void morphologyControl1_CurrentSelectionChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) return;
            this.Cursor = Cursors.WaitCursor;
            if (morphologyControl1.CurrentSelection != null)
                textControl1.HighlightTextFragments(morphologyControl1.CurrentSelection);
            this.Cursor = Cursors.Default;
        }

        private void semanticNewControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) return;
            this.Cursor = Cursors.WaitCursor;
            // Semantic objects and containers expose only a character range, so it is wrapped in
            // an ownerless TextAnnotation for HighlightTextFragments; any other kind of selection
            // highlights nothing.
            object cur = semanticNewControl1.Current;
            if (cur is Dratalix.Semantic.SemObject)
            {
                TextAnnotation ta = new TextAnnotation(null, null, null);
                ta.BeginChar = (cur as Dratalix.Semantic.SemObject).BeginChar;
                ta.EndChar = (cur as Dratalix.Semantic.SemObject).EndChar;
                textControl1.HighlightTextFragments(ta);
            }
            else if (cur is Dratalix.Semantic.ISemContainer)
            {
                TextAnnotation ta = new TextAnnotation(null, null, null);
                ta.BeginChar = (cur as Dratalix.Semantic.ISemContainer).BeginChar;
                ta.EndChar = (cur as Dratalix.Semantic.ISemContainer).EndChar;
                textControl1.HighlightTextFragments(ta);
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Highlights the occurrences of the log item chosen for highlighting.
        /// </summary>
        private void historyControl1_HighlightItemChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) return;
            this.Cursor = Cursors.WaitCursor;
            if (historyControl1.CurrentItemForHighlighting != null)
                textControl1.HighlightTextFragments(historyControl1.CurrentItemForHighlighting.Occurrence);
            this.Cursor = Cursors.Default;
        }

        private void tokensControl1_CurrentChanged(object sender, EventArgs e)
        {
            if (m_IgnoreCurrentChanged > 0) return;
            this.Cursor = Cursors.WaitCursor;
            // Tokens also give only a character range, wrapped the same way as in
            // semanticNewControl1_CurrentChanged.
            if (tokensControl1.Current != null)
                textControl1.HighlightTextFragments(new TextAnnotation(null, null, null) { BeginChar = tokensControl1.Current.BeginChar, EndChar = tokensControl1.Current.EndChar });
            this.Cursor = Cursors.Default;
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            // Proposes the loaded file's name only when exactly one file was opened, then writes
            // the editor text with TextHelper.WriteString1251ToFile.
            if (openFileDialog1.FileNames != null && openFileDialog1.FileNames.Length == 1)
                saveFileDialog1.FileName = openFileDialog1.FileNames[0];
            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                Dratalix.Util.TextHelper.WriteString1251ToFile(textControl1.Text, saveFileDialog1.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTabData();
        }

        /// <summary>
        /// Clearing TargetList makes the identity check in UpdateTabData fail, so the list is
        /// rebuilt with the new grouping.
        /// </summary>
        private void comboBoxTreeType_SelectedIndexChanged(object sender, EventArgs e)
        {
            semObjectListControl1.TargetList = null;
            UpdateTabData();
        }

        public event EventHandler ToRepositoryClick;
        /// <summary>
        /// A sorting change leaves Result.Entities the same object, so the identity check would
        /// skip the rebuild; passing true forces it.
        /// </summary>
        private void checkBoxSort_CheckedChanged(object sender, EventArgs e)
        {
            UpdateTabData(true);
        }

        private void semObjectListControl1_Load(object sender, EventArgs e)
        {

        }
    }
}
