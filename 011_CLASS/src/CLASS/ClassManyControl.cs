/*
 * Runs a batch of labelled texts through the classification engine and reports how often the
 * expected rubric came out first, second or further down. Texts come either from a CSV file read
 * with CsvReader or from a folder whose subfolders are named after rubrics. Each text is
 * classified by TextWrapper.Create and stored in the shared m_List. _drawResult reads m_List to
 * build an HTML report in the web browser pane and a graph of frequent confusions in the GLEE
 * viewer; both load handlers call it every 30 seconds and once more at the end. The save, split
 * and quality buttons are enabled only when a load leaves m_List non-empty, and all of them read
 * m_List; split also uses m_LastCsvFile to reread full texts from the CSV by stored position.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using System.ComponentModel;

using System.Text;
using System.Windows.Forms;

using ITS;
using CLASS.Internal;
using CLASS.Properties;
using Dratalix.Util;
using EP.Gui;
using Dratalix.Unitext;

using System.IO;

using Microsoft.Glee.Drawing;
using System.Data;


namespace CLASS
{
    /// <summary>
    /// User control with a toolbar, a checkbox that switches classification to the secondary index,
    /// an HTML report on the left of splitContainer1 and a confusion graph on the right.
    /// </summary>
    internal class ClassManyControl : UserControl 
    {
        /// <summary>
        /// Graph viewer built in the constructor rather than in InitializeComponent, and only when
        /// DesignMode is false at that point.
        /// </summary>
        Microsoft.Glee.GraphViewerGdi.GViewer gViewer;

        #region const and  ctor

        public ClassManyControl()
        {
            // InitializeComponent has to run first, because SetTooltips and the viewer setup below
            // use the toolbar buttons and groupBox1 that it creates.
            InitializeComponent();
            // Replaces the tooltip text set in InitializeComponent with localized text for the
            // load and split buttons.
            SetTooltips();

            // In design mode no viewer is created, so the designer never loads the graph library
            // control.
            if (DesignMode)
                return;

            this.gViewer = new Microsoft.Glee.GraphViewerGdi.GViewer();
            // gViewer
            this.gViewer.AsyncLayout = false;
            this.gViewer.AutoScroll = true;
            this.gViewer.BackwardEnabled = false;
            this.gViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gViewer.ForwardEnabled = false;
            // No graph is shown until the first _drawResult call.
            this.gViewer.Graph = null;
            this.gViewer.Location = new System.Drawing.Point(0, 0);
            this.gViewer.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.gViewer.MouseHitDistance = 0.05;
            this.gViewer.Name = "gViewer";
            this.gViewer.NavigationVisible = true;
            this.gViewer.PanButtonPressed = true;
            this.gViewer.SaveButtonVisible = false;
            this.gViewer.Size = new System.Drawing.Size(448, 310);
            this.gViewer.TabIndex = 1;
            this.gViewer.ZoomF = 1;
            this.gViewer.ZoomFraction = 0.5;
            this.gViewer.ZoomWindowThreshold = 0.05;

            // The viewer's own toolbar is removed, so zooming goes through OnMouseWheel and
            // panning is left on through PanButtonPressed.
            this.gViewer.RemoveToolbar();
            
            this.gViewer.Cursor = Cursors.Default;
            // groupBox1 fills Panel2 of splitContainer1, which is the fixed-width right pane.
            groupBox1.Controls.Add(this.gViewer);

            // The output buttons stay disabled until a load puts at least one classified text into
            // m_List.
            tsbSave.Enabled = tsbSplit.Enabled = tsbSplitCSV.Enabled = tsbSaveQ.Enabled = false;
        }
        #endregion

        /// <summary>
        /// Mouse wheel zoom for the graph: a positive Delta zooms in one step and any other Delta,
        /// zero included, zooms out one step. The zoom factor that results is then copied into
        /// m_Zoom.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Delta > 0)
            {
                gViewer.ZoomInPressed();
            }
            else
            {
                gViewer.ZoomOutPressed();
            }
            m_Zoom = gViewer.ZoomF;
        }
        /// <summary>
        /// Starts at 1 to match the ZoomF given to the viewer in the constructor, and is updated
        /// after each wheel step.
        /// </summary>
        double m_Zoom = 1;

       
        /// <summary>
        /// Every classified text from the most recent load. Each load clears the list before
        /// filling it, and the report, the save, the split and the quality export all read from it.
        /// A text whose classification returned nothing is never added, because TextWrapper.Create
        /// returns null for it.
        /// </summary>
        List<TextWrapper> m_List = new List<TextWrapper>();
       
        /// <summary>
        /// Rebuilds both views from m_List. The HTML pane gets a summary, then a table of right
        /// rubric against first-found rubric, then a per-text table. The graph gets an edge for
        /// each frequent wrong first rubric. The load loops call it partway through and again at
        /// the end, so it must tolerate a list that is still growing.
        /// </summary>
        void _drawResult()
        {
            // With nothing loaded, the graph is reset to an empty graph and the pane shows a short
            // message in place of tables.
            if (m_List.Count == 0)
            {
                gViewer.Graph = new Graph("Empty");
                webBrowser1.DocumentText = MultilangGuiService.GetString("Нет текстов");
                return;
            }
            // The per-text table is built first but placed after the summary in sb1, because the
            // summary counts are known only once the loop has finished.
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n<table border=\"1\">");
            sb.Append(MultilangGuiService.GetString( @"<tr><th>Правильная рубрика</th><th title='Позиция правильной рубрики в списке найденных рубрик'>Позиция</th>"));
            sb.Append(MultilangGuiService.GetString( @"<th>Первая рубрика</th><th>Вероятность</th><th>Текст</th></tr>"));

            // Keyed by right rubric, with null mapped to "". A sorted dictionary keeps the
            // confusion table and the graph in name order. Each value lists how many times each
            // rubric came first for texts of that right rubric.
            SortedDictionary<string, List<RubricStat>> dic = new SortedDictionary<string, List<RubricStat>>();
            dic.Clear();

            // k1, k2 and k3 count automatically decided texts whose right rubric is at position 1,
            // at position 2, or further down or missing. kError counts texts with an empty result
            // list, and kManual counts texts sent to manual review.
            int k1 = 0;
            int k2 = 0;
            int k3 = 0;
            int kError = 0;
            int kManual = 0;

            // Counts the texts with a non-null Result. It drives the 1000-row notice and is the
            // base of the manual-review percentage.
            int processed = 0;

            for (int i = 0; i < m_List.Count; i++)
            {
                TextWrapper tw = m_List[i];
                // A text with a null Result is skipped and left out of every count.
                if (tw.Result == null)
                    continue;

                bool noResults = false;
                bool manual = false;

                // noResults is set true here, when the result list is non-empty, and it stays
                // false only for an empty list, which the tallies below treat as an error.
                if (tw.Result.Count > 0)
                {
                    noResults = true;
                    if (tw.Result[0].InternalInfo != null)
                    {
                        // A positive MinTP on the top rubric requires its RankTP to reach that
                        // threshold, otherwise the text goes to manual review. A zero or negative
                        // MinTP turns this check off.
                        if (tw.Result[0].MinTP > 0 && tw.Result[0].InternalInfo.RankTP < tw.Result[0].MinTP)
                            manual = true;
                        // Same rule for BP: RankBP below a positive MinBP marks the text for
                        // manual review.
                        if (tw.Result[0].MinBP > 0 && tw.Result[0].InternalInfo.RankBP < tw.Result[0].MinBP)
                            manual = true;
                    }
                    if (tw.Result.Count > 1)
                    {
                        // The ratio test uses the configured percentage, overridden by the top
                        // rubric's own Lev when Lev is positive. Example: p = 80, first Rank 10,
                        // second Rank 9; 10 * 80 / 100 = 8 < 9, so the text goes to manual review.
                        // A p of zero or less skips the test.
                        double p = Program.Engine.Config.PercentFirstSecond;
                        if (tw.Result[0].Lev > 0)
                            p = tw.Result[0].Lev;

                        if (p > 0)
                        {
                            if (tw.Result[0].Rank * p / 100 < tw.Result[1].Rank)
                                manual = true;
                        }
                    }
                    // Absolute gap test. It runs only when DeltaFirstSecond is positive and both
                    // of the top two results carry InternalInfo. Example: AbsRank 0.50 and 0.45
                    // give a gap of 0.05; with DeltaFirstSecond 0.1 the text goes to manual
                    // review.
                    if (Program.Engine.Config.DeltaFirstSecond > 0 &&
                        tw.Result.Count > 1 &&
                        tw.Result[0].InternalInfo != null &&
                        tw.Result[1].InternalInfo != null)
                    {
                        double delta = tw.Result[0].InternalInfo.AbsRank - tw.Result[1].InternalInfo.AbsRank;
                        if (delta < Program.Engine.Config.DeltaFirstSecond)
                            manual = true;

                    }
                }

                // Finds the 0-based position of the right rubric among the results by exact,
                // case-sensitive name match. When the right rubric is absent, index ends equal to
                // Result.Count.
                int index = 0;
                for (; index < tw.Result.Count; index++)
                    if (tw.Result[index].Name == m_List[i].RightClass)
                        break;
                // Outcome priority is: empty result counts as an error, then the manual flag wins,
                // and only then does position matter. Position 0 adds to k1, position 1 to k2, and
                // position 2 or beyond, or a missing rubric, adds to k3.
                if (!noResults)
                    kError++;
                else if (manual)
                    kManual++;
                else
                {
                    if (index >= tw.Result.Count)
                        k3++;
                    else if (index == 1)
                        k2++;
                    else if (index == 0)
                        k1++;
                    else
                        k3++;
                }
                // Only automatically decided texts feed the confusion statistics. Correct ones
                // count too, under the right rubric's own name, so the shares within a group add
                // up to 100%.
                if (tw.Result.Count > 0)
                {
                    if (noResults && !manual)
                    {
                        List<RubricStat> li;
                        // A text with no right rubric is grouped under the empty key.
                        if (!dic.TryGetValue(tw.RightClass ?? "", out li))
                        {
                            dic.Add(tw.RightClass ?? "", li = new List<RubricStat>());
                        }

                        bool was = false;
                        // Linear scan for an existing entry for the same first rubric. A match
                        // increments its count; otherwise a new entry starts at 1, so every
                        // entry's Count is at least 1.
                        foreach (RubricStat rs in li)
                        {
                            if (rs.Name == tw.Result[0].Name)
                            {
                                rs.Count++;
                                was = true;
                                break;
                            }
                        }
                        if (!was)
                            li.Add(new RubricStat() { Count = 1, Name = tw.Result[0].Name });
                    }
                }
                // processed keeps counting past the row cap, so the summary reports the true
                // total.
                processed++;
                // The cap is applied to the list index, so only entries in the first 1000
                // positions of m_List get a row.
                if (i < 1000)
                {
                    // Every value taken from names or text is HTML-encoded before it is written
                    // into the table.
                    sb.AppendFormat("\r\n<tr style=\"border-width:3pt\"><td>{0}</td>", System.Net.WebUtility.HtmlEncode(tw.RightClass));
                    // Position cell colours: lightgray for manual, lightpink for an empty result,
                    // magenta for a missing rubric or a position past 2, yellow for position 2,
                    // and lightgreen for position 1. Positions are shown 1-based, so index 1
                    // prints as 2.
                    if (manual)
                        sb.Append("<td style=\"background:lightgray\">?</td>");
                    else if (!noResults)
                        sb.Append("<td style=\"background:lightpink\">?</td>");
                    else if (index >= tw.Result.Count)
                        sb.Append("<td style=\"background:magenta\">?</td>");
                    else if (index > 0)
                        sb.AppendFormat("<td style=\"background:{1}\">{0}</td>", index + 1, index == 1 ? "yellow" : "magenta");
                    else
                        sb.AppendFormat("<td style=\"background:lightgreen\">1</td>");
                    // With no results, the first-rubric and probability cells hold placeholders.
                    if (tw.Result.Count == 0)
                        sb.AppendFormat("<td>?</td><td>?</td>");
                    else
                    {
                        sb.AppendFormat("<td>{0}</td><td>{1}", System.Net.WebUtility.HtmlEncode(tw.Result[0].Name), tw.Result[0].Rank);
                        if (tw.Result[0].InternalInfo != null)
                        {
                            // AbsRank values are rounded to 3 decimals. Abs2 shows the second
                            // result's AbsRank when there is one, and TP and BP belong to the top
                            // result.
                            sb.AppendFormat("<br/>Abs={0}", Math.Round((double)tw.Result[0].InternalInfo.AbsRank, 3));
                            if (tw.Result.Count > 1)
                                sb.AppendFormat("<br/>Abs2={0}", Math.Round((double)tw.Result[1].InternalInfo.AbsRank, 3));
                            sb.AppendFormat("<br/>TP={0}<br/>BP={1}",
                                Math.Round((double)tw.Result[0].InternalInfo.RankTP, 3),
                                Math.Round((double)tw.Result[0].InternalInfo.RankBP, 3));
                        }
                        sb.AppendFormat("</td>");
                    }
                    sb.AppendFormat("<td>");
                    if (m_List[i].FileName != null)
                        sb.AppendFormat("{0}<br/>", System.Net.WebUtility.HtmlEncode(Path.GetFileName(m_List[i].FileName)));
                    // The shown text is the copy stored by TextWrapper.Create, which may be
                    // truncated. Newlines become <br/> after encoding so the line breaks survive
                    // in HTML.
                    sb.AppendFormat("{0}</td>", System.Net.WebUtility.HtmlEncode(m_List[i].Text).Replace("\n", "<br/>"));
                    sb.Append("</tr>");
                }
            }
            sb.Append("\r\n</table>");
            // sb1 collects the summary and the confusion table, which are shown above the per-text
            // table.
            StringBuilder sb1 = new StringBuilder();
            if (checkBoxNeuro.Checked)
                sb1.Append(MultilangGuiService.GetString( "<p>Использовалась классификация по вторичному индексу</p>"));
            if (processed > 1000)
                sb1.AppendFormat(MultilangGuiService.GetString( "<p>Количество текстов ({0}) слишком большое - таблица обрезана до 1000.</p>"), processed);
            // The manual share is guarded against zero processed texts. Example: 200 processed, 30
            // manual gives 15%.
            sb1.AppendFormat(MultilangGuiService.GetString( "<p>Обработано текстов: {0}. Передано на ручную классификацию {1} ({2}%)</p>"), processed, kManual, processed == 0 ? 0 : Math.Round(kManual * 100.0 / processed, 1));
            int k = 0;
            // k is every text not sent to manual review, empty-result errors included, so k1 + k2
            // + k3 can be below k. Example: 100 processed, 10 manual, 5 errors gives k = 90 and k1
            // + k2 + k3 = 85.
            if (processed > kManual)
            {
                k = processed - kManual;
                sb1.AppendFormat(MultilangGuiService.GetString("<p>Автоматически классифицировано {0} текстов. Из них:</p>"), k);
                // Each of the three shares is measured against k and rounded to one decimal.
                sb1.AppendFormat(MultilangGuiService.GetString("<p>Правильная рубрика на 1-й позиции: {0} ({1}%)</p>"), k1, Math.Round(k1 * 100.0 / k, 1));
                sb1.AppendFormat(MultilangGuiService.GetString("<p>Правильная рубрика на 2-й позиции: {0} ({1}%)</p>"), k2, Math.Round(k2 * 100.0 / k, 1));
                sb1.AppendFormat(MultilangGuiService.GetString("<p>Правильная рубрика за 2-й позицией: {0} ({1}%)</p>"), k3, Math.Round(k3 * 100.0 / k, 1));
            }
            sb1.Append("\r\n<br/><table border=\"1\">");
            sb1.Append(MultilangGuiService.GetString("<tr><th>Правильная рубрика</th><th>Определяемая рубрика</th><th>Процент</th><th>Количество</th></tr>"));
           
            // One row group per right rubric. The rubric cell spans as many rows as there are
            // distinct first rubrics for it.
            foreach (KeyValuePair<string, List<RubricStat>> kv in dic)
            {
                // processed is reused as the rowspan value here; the summary that needed its
                // earlier value has already been written.
                processed = kv.Value.Count;
                sb1.AppendFormat("\r\n<tr><td rowspan=\"{0}\" style=\"vertical-align:top\">{1}</td>", processed, System.Net.WebUtility.HtmlEncode(kv.Key));
                List<RubricStat> li = kv.Value;
                int all = 0;
                foreach(RubricStat rs in li)
                    all+=rs.Count;
                // Coef becomes each entry's share of its group. Example: counts 6, 3 and 1 give
                // 0.6, 0.3 and 0.1. Sort then orders the list by descending Coef through
                // RubricStat.CompareTo.
                if (all > 0)
                {
                    foreach (RubricStat rs in li)
                    {
                        rs.Coef = rs.Count;
                        rs.Coef /= all;
                    }
                    li.Sort();
                }

                foreach (RubricStat rs in li)
                {
                    // The first entry shares the row opened by the rowspan cell; every later entry
                    // starts its own row. The test compares references.
                    if (rs != li[0])
                        sb1.Append("\r\n<tr>");
                    // The percent is a whole number, truncated: Coef 0.3337 gives (int)333.7 =
                    // 333, and the integer division 333 / 10 gives 33.
                    sb1.AppendFormat("<td>{0}</td><td>{1}%", System.Net.WebUtility.HtmlEncode(rs.Name), (int)(rs.Coef * 1000) / 10);
                    sb1.AppendFormat("</td><td>{0}</td></tr>", rs.Count);
                }

            }

            sb1.Append("\r\n</table>");


            sb1.Append("\r\n<br/>");

            // The per-text table follows the summary and the confusion table in the same HTML
            // document.
            sb1.Append(sb.ToString());
            webBrowser1.DocumentText = sb1.ToString();

            // Builds the confusion graph. Layers run left to right, and each rubric is a box node.
            Graph graph = new Graph("graph");
            graph.GraphAttr.Orientation = Microsoft.Glee.Drawing.Orientation.Portrait;
            graph.GraphAttr.LayerDirection = Microsoft.Glee.Drawing.LayerDirection.LR;
            Dictionary<string, Node> nodes = new Dictionary<string, Node>();
            Node n, n1;
            Edge edge;
            foreach (KeyValuePair<string, List<RubricStat>> kv in dic)
            {
                // A right rubric with fewer than 10 automatically decided texts adds no edges to
                // the graph.
                int kk = 0;
                foreach(RubricStat rs in kv.Value)
                    kk+=rs.Count;
                if (kk < 10)
                    continue;

                foreach (RubricStat rs in kv.Value)
                {
                    // An edge needs at least 2 occurrences, a share of at least 10%, and a first
                    // rubric that differs from the right one. Example: in a group of 20, a wrong
                    // rubric seen 3 times has Coef 0.15 and gets an edge of default width.
                    if (rs.Count <= 1)
                        continue;
                    if (rs.Coef < 0.10) 
                        continue;
                    if (rs.Name == kv.Key)
                        continue;

                    // The nodes dictionary ensures each rubric gets a single node, whether it
                    // appears as a right rubric or as a wrongly chosen one.
                    if (!nodes.TryGetValue(kv.Key, out n))
                    {
                        n = graph.AddNode(kv.Key);
                        // _getSpelling wraps long multi-word names onto several lines so the boxes
                        // stay narrow.
                        n.Attr.Label = _getSpelling(kv.Key);
                        n.Attr.Shape =  Microsoft.Glee.Drawing.Shape.Box;
                        nodes.Add(kv.Key, n);
                    }
                    if (!nodes.TryGetValue(rs.Name, out n1))
                    {
                        n1 = graph.AddNode(rs.Name);
                        n1.Attr.Label = _getSpelling(rs.Name);
                        n1.Attr.Shape = Microsoft.Glee.Drawing.Shape.Box;
                        nodes.Add(rs.Name, n1);
                    }
                    edge = graph.AddEdge(n.Id, n1.Id);
                    // Line width grows with the share: above 20% it is 3, above 15% it is 2, and
                    // otherwise it keeps the default. The label uses the same truncated whole
                    // percent as the table.
                    if (rs.Coef > 0.20)
                    {
                        edge.EdgeAttr.LineWidth = 3;
                    }else
                        if (rs.Coef > 0.15)
                        {
                            edge.EdgeAttr.LineWidth = 2;
                        }
                    edge.EdgeAttr.Label = string.Format("{0}%", (int)(rs.Coef * 1000) / 10);
                }
            }
            gViewer.Graph = graph;
        }

        /// <summary>
        /// Wraps a name for a node label. The line width target is the length of the longest word.
        /// A break comes before a word when the current line length plus the word length exceeds
        /// that width and the line is already longer than 4 characters. Example: "Department of
        /// Foreign Affairs" (max 10) becomes "Department", "of Foreign", "Affairs" on three lines.
        /// </summary>
        string _getSpelling(string spel)
        {
            // A single-word name is returned as it is.
            if (!spel.Contains(" "))
                return spel;

            string s = spel;

            

            string[] words = s.Split(' ');
            int max = 0;
            foreach (string w in words)
            {
                if (w.Length > max)
                    max = w.Length;
            }

            StringBuilder sb = new StringBuilder();
            int len = 0;
            foreach (string w in words)
            {
                // Once the output passes 40 characters, line breaks included, the remaining words
                // are dropped.
                if (sb.Length > 40)
                    break;
                if (sb.Length == 0)
                {
                    sb.Append(w);
                    len = w.Length;
                }
                else
                {
                    // A two-character word ending in a period, such as an initial, is always
                    // joined with a space and never causes a line break.
                    if (w.Length == 2 && w[1] == '.')
                    {
                        sb.Append(" ");
                        len += w.Length+1;
                    }
                    else if (w.Length + len > max && len > 4)
                    {
                        sb.Append("\r\n");
                        len = w.Length;
                    }
                    else
                    {
                        sb.Append(" ");
                        len += w.Length + 1;
                    }
                    sb.Append(w);
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Secondary-index classification needs SecIndexCoef to be at least 1 in the engine config.
        /// Otherwise the user is told and both load handlers stop before showing any dialog.
        /// </summary>
        bool _check()
        {
            if (checkBoxNeuro.Checked && Program.Engine.Config.SecIndexCoef < 1)
            {
                MessageBox.Show(MultilangGuiService.GetString("Коэф. вторичного индексирования не задан в настройках.\r\nКлассификация Neuro невозможна"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Loads a file, classifies each record and redraws the report. Files detected as Csv or
        /// Excel are both read through CsvReader; any other detected format only shows a message.
        /// </summary>
        private void tsbAddCsv_Click(object sender, EventArgs e)
        {
            if (!_check())
                return;

            // The dialog starts at the previously loaded file if that file still exists.
            if (System.IO.File.Exists(Settings.Default.LastCsvFile ?? ""))
                openFileDialogCsv.FileName = Settings.Default.LastCsvFile;
            if (openFileDialogCsv.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
        
            FileFormat  ft = FileFormatsHelper.AnalizeFileFormat(openFileDialogCsv.FileName);
            switch (ft)
            {
                case FileFormat.Excel:
                case FileFormat.Csv:
                    // The chosen path is saved to settings before loading starts.
                    Settings.Default.LastCsvFile = openFileDialogCsv.FileName;
                    Settings.Default.Save();
                    Stopwatch w = new Stopwatch();
                    w.Start();

                    // The previous results are discarded; records from different files are never
                    // merged.
                    m_List.Clear();
                    
                    GuiHelper.WaitBegin(MultilangGuiService.GetString("Классификация из ") + Path.GetFileName(openFileDialogCsv.FileName), true);
                    int count = 0;
                    long len = 0;

                    // The toolbar is disabled during the load so no other load or export can start
                    // against the list while it changes.
                    toolStrip1.Enabled = false;
                    try
                    {
                        // m_LastCsvFile is set here so split can reopen the same file later. The
                        // using block disposes the reader even when an exception leaves the loop.
                        using (CsvReader cr = new CsvReader(m_LastCsvFile = openFileDialogCsv.FileName))
                        {
                            while (true)
                            {
                                // A false return from WaitPercent ends reading; texts classified
                                // up to that point are kept and drawn.
                                if (!GuiHelper.WaitPercent(cr.Percent))
                                    break;

                                // The position is captured before Read, so it marks the start of
                                // this record. split seeks back to it to reread the full text.
                                long pos = cr.Position;
                                if (!cr.Read())
                                    break;

                                // Every 30 seconds the partial results are drawn, the timer
                                // restarts and a garbage collection is forced.
                                if (w.Elapsed.TotalSeconds > 30)
                                {
                                    _drawResult();
                                    w.Stop();
                                    w.Reset();
                                    w.Start();
                                    System.GC.Collect();
                                }

                                // Classification uses the full text, but only the first 200
                                // characters are stored for display. A record with no
                                // classification result returns null and is skipped.
                                TextWrapper tw = TextWrapper.Create(cr.Text, cr.Rubric, 200, checkBoxNeuro.Checked);
                                if (tw == null)
                                    continue;
                                tw.CsvPos = pos;
                                m_List.Add(tw);
                                count++;
                                len+=cr.Text.Length;
                            }
                        }
                        // WaitEnd is called on both the normal path and the exception path, so the
                        // wait display is always closed.
                        GuiHelper.WaitEnd();
                    }
                    catch (Exception ex)
                    {
                        GuiHelper.WaitEnd();
                        // The exception's full text is shown, and whatever was classified before
                        // it is still drawn below.
                        MessageBox.Show(ex.ToString());
                    }
                    w.Stop();
               
                   
                    // Final redraw. The output buttons are enabled only when at least one text was
                    // kept.
                    _drawResult();
                    tsbSave.Enabled = tsbSplit.Enabled = tsbSplitCSV.Enabled = tsbSaveQ.Enabled = m_List.Count > 0;
                    toolStrip1.Enabled = true;
                    break;
                default:
                    MessageBox.Show(string.Format(MultilangGuiService.GetString("Данный формат ({0}) не поддержан: нужен CSV"), ft));
                    break;
            }
        }
      /// <summary>
      /// Set to null by a folder load, which makes split read texts from each entry's FileName.
      /// </summary>
      string m_LastCsvFile; // нужно для сплита (запись хороших и плохих в CSV)

        /// <summary>
        /// Loads texts from a folder whose immediate subfolders are rubrics, each named after the
        /// rubric it holds. Every file in a subfolder is extracted, classified and stored with that
        /// rubric as the right answer.
        /// </summary>
        private void tsbAddFolders_Click(object sender, EventArgs e)
        {
            if (!_check())
                return;

            if (System.IO.Directory.Exists(Settings.Default.LastTestPath ?? ""))
                folderBrowserDialog1.SelectedPath = Settings.Default.LastTestPath;
            if (folderBrowserDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            Settings.Default.LastTestPath = folderBrowserDialog1.SelectedPath;
            Settings.Default.Save();

            // Only first-level subfolders are read, and only the files directly inside each one.
            string[] dirs = System.IO.Directory.GetDirectories(folderBrowserDialog1.SelectedPath);
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
            int count = 0;
            foreach (string subdir in dirs)
            {
                List<string> li = new List<string>(System.IO.Directory.GetFiles(subdir));
                dic.Add(subdir, li);
                count += li.Count;
            }
            // An empty selection stops here, whether the folder has no subfolders or its
            // subfolders hold no files.
            if (dic.Count == 0)
            {
                MessageBox.Show(string.Format(MultilangGuiService.GetString("Папка '{0}' не содержит подпапок\r\n(каждая подпапка содержит файлы для своей рубрики)"), folderBrowserDialog1.SelectedPath), MultilangGuiService.GetString("Ошибка"));
                return;
            }
            if (count == 0)
            {
                MessageBox.Show(string.Format(MultilangGuiService.GetString("Папка '{0}' содержит \r\n{1} подпапок, но файлов в них нет"), folderBrowserDialog1.SelectedPath, dic.Count), MultilangGuiService.GetString("Ошибка"));
                return;
            }

            // Any answer other than Yes, including No and Cancel, aborts before anything is
            // cleared.
            if (MessageBox.Show(string.Format(MultilangGuiService.GetString("Классифицировать {0} файлов из {1} папок-рубрик?"), count, dic.Count), MultilangGuiService.GetString("Обучение"), System.Windows.Forms.MessageBoxButtons.YesNoCancel) != System.Windows.Forms.DialogResult.Yes)
                return;

            // The CSV path is cleared so a later split does not try to read this load's texts from
            // an old CSV.
            m_LastCsvFile = null;
            toolStrip1.Enabled = false;
            GuiHelper.WaitBegin(MultilangGuiService.GetString("Классификация из ") + Path.GetFileName(folderBrowserDialog1.SelectedPath), true);
            int i = 0;
            bool end = false;
            long allLen = 0;

            m_List.Clear();
            Stopwatch w = new Stopwatch();
            w.Start();

            // The engine's rubric list is fetched once and used for every subfolder.
            List<RubricInfo> all = Program.Engine.GetRubrics();

            foreach (KeyValuePair<string, List<string>> kv in dic)
            {
                if (end)
                    break;
              
                // Folder names are matched to rubrics ignoring case, and the engine's spelling
                // becomes the right class. A subfolder with no matching rubric is skipped without
                // a message.
                string rubName = System.IO.Path.GetFileName(kv.Key);
                RubricInfo ri = null;
                foreach (RubricInfo rin in all)
                {
                    if (string.Compare(rin.Name, rubName, true) == 0)
                    {
                        ri = rin;
                        break;
                    }
                }
                if (ri == null)
                    continue;

                foreach (string f in kv.Value)
                {
                    // Progress is an integer percent of all files found. Example: 37 done of 200
                    // gives 37 * 100 / 200 = 18. The label shows the 1-based file number and the
                    // file name.
                    if (!GuiHelper.WaitPercent(i * 100 / count, string.Format("{0} of {1}: {2}", i + 1, count, Path.GetFileName(f))))
                    {
                        end = true;
                        break;
                    }
                    i++;

                    if (w.Elapsed.TotalSeconds > 30)
                    {
                        _drawResult();
                        w.Stop();
                        w.Reset();
                        w.Start();
                        System.GC.Collect();
                    }

                    try
                    {
                        // Text is extracted from the file whatever its format; a file that yields
                        // empty text is skipped.
                        string txt = TextHelper.ExtractText(f, null, true);
                        if (string.IsNullOrEmpty(txt))
                            continue;

                        allLen += txt.Length;

                        // Up to 500 characters of text are kept for display here, against 200 for
                        // CSV records.
                        TextWrapper tw = TextWrapper.Create(txt, ri.Name, 500, checkBoxNeuro.Checked);
                        if (tw == null)
                            continue;
                        tw.FileName = f;
                        m_List.Add(tw);
                    }
                    catch (Exception ex)
                    {
                        // An error on one file asks whether to abort. Yes stops the whole load,
                        // and No or Cancel moves on to the next file.
                        if (MessageBox.Show(string.Format(MultilangGuiService.GetString("Ошибка: {0}\r\nПрервать процесс?"), ex.Message), MultilangGuiService.GetString("Ошибка"), System.Windows.Forms.MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                        {
                            end = true;
                            break;
                        }
                    }
                }
            }
            GuiHelper.WaitEnd();
            w.Stop();
            _drawResult();
            tsbSave.Enabled = tsbSplit.Enabled = tsbSplitCSV.Enabled = tsbSaveQ.Enabled = m_List.Count > 0;
            toolStrip1.Enabled = true;
        }
        
        /// <summary>
        /// Writes one semicolon-separated row per text: file name, right rubric with its TP and BP,
        /// first rubric with its TP and BP, and the second-to-first rank ratio. Optional per-rubric
        /// TP and BP columns follow.
        /// </summary>
        private void tsbSave_Click(object sender, EventArgs e)
        {
            if (m_List.Count == 0)
            {
                MessageBox.Show(MultilangGuiService.GetString("Пустой результат"));
                return;
            }
            if (System.IO.Directory.Exists(Settings.Default.LastSaveDir ?? ""))
                saveFileDialog1.InitialDirectory = Settings.Default.LastSaveDir;
            if (saveFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            Settings.Default.LastSaveDir = Path.GetDirectoryName(saveFileDialog1.FileName);
            Settings.Default.Save();

            try
            {

                List<RubricInfo> all = Program.Engine.GetRubrics();

                bool fill = false;
                // Per-rubric columns are offered only when secondary-index mode is off. Cancel
                // aborts, No writes the base columns only, and Yes adds them.
                if (!checkBoxNeuro.Checked)
                {
                    DialogResult res = MessageBox.Show(string.Format(MultilangGuiService.GetString("Выводить TP-BP по всем {0} рубрикам?"), all.Count), "?", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                    if (res == DialogResult.Cancel)
                        return;
                    fill = res == DialogResult.Yes;
                }
                


                StringBuilder sb = new StringBuilder();
                // The localized header uses '|' separators, which are turned into ';' to match the
                // data rows.
                sb.Append(MultilangGuiService.GetString("Файл|Правильная рубрика|TP|BP|Первая рубрика|TP|BP|Отношение 2-й к 1-й рубрики|").Replace('|', ';'));
                if (fill)
                {
                    foreach (RubricInfo ri in all)
                        sb.AppendFormat("TP {0};", ri.Name.Length > 20 ? ri.Name.Substring(0, 20) : ri.Name);
                    foreach (RubricInfo ri in all)
                        sb.AppendFormat("BP {0};", ri.Name.Length > 20 ? ri.Name.Substring(0, 20) : ri.Name);
                }
                sb.Append("\r\n");

                foreach (TextWrapper tw in m_List)
                {
                    sb.AppendFormat("\"{0}\";", tw.FileName == null ? "" : Path.GetFileName(tw.FileName));
                    sb.AppendFormat("\"{0}\";", tw.RightClass);

                    // With no results, the rest of the row is filled with placeholders.
                    if (tw.Result.Count == 0)
                    {
                        sb.Append(";?;?;?;?;?;?\r\n");
                        continue;
                    }

                    // TP and BP of the right rubric, if it appears anywhere in the results;
                    // otherwise two placeholders are written.
                    bool was = false;
                    foreach (RubricInfo ri in tw.Result)
                    {
                        if (ri.Name == tw.RightClass)
                        {
                            if (ri.InternalInfo == null)
                                sb.AppendFormat("?;?;");
                            else
                                sb.AppendFormat("{0};{1};",
                                    Math.Round((double)ri.InternalInfo.RankTP, 3),
                                    Math.Round((double)ri.InternalInfo.RankBP, 3));
                            was = true;
                            break;
                        }
                    }
                    if (!was)
                        sb.AppendFormat("?;?;");
                    sb.AppendFormat("\"{0}\";", tw.Result[0].Name);
                    // The ratio is second Rank divided by first Rank, rounded to 4 decimals. It is
                    // 0 when the first Rank is not positive or there is only one result. Example:
                    // ranks 10 and 8 give 0.8.
                    if (tw.Result[0].InternalInfo == null)
                        sb.AppendFormat("?;?;?;");
                    else
                        sb.AppendFormat("{0};{1};{2};",
                            Math.Round((double)tw.Result[0].InternalInfo.RankTP, 3),
                            Math.Round((double)tw.Result[0].InternalInfo.RankBP, 3),
                            Math.Round(tw.Result[0].Rank <= 0 ? 0 : tw.Result.Count <= 1 ? 0 : (double)(tw.Result[1].Rank / tw.Result[0].Rank), 4));
                    if (fill)
                    {
                        // For each engine rubric, its TP is written relative to the largest TP
                        // among this text's results. Example: a maximum of 4 and a rubric TP of 2
                        // give 0.5. When the maximum is 0 the raw value is written, and a rubric
                        // missing from the results gets 0.
                        foreach (RubricInfo ri in all)
                        {
                            was = false;
                            float k = 0;
                            foreach (RubricInfo ri1 in tw.Result)
                            {
                                if (ri1.InternalInfo != null && ri1.InternalInfo.RankTP > k)
                                    k = ri1.InternalInfo.RankTP; 
                            }
                            foreach (RubricInfo ri1 in tw.Result)
                            {
                                if (ri1.Name == ri.Name)
                                {
                                    was = true;
                                    if (ri1.InternalInfo == null)
                                        sb.AppendFormat("?;");
                                    else
                                        sb.AppendFormat("{0};", Math.Round(k == 0 ? (double)ri1.InternalInfo.RankTP : (double)(ri1.InternalInfo.RankTP / k), 3));
                                    break;
                                }

                            }
                            if (!was)
                                sb.AppendFormat("0;");
                        }
                        // Same as the TP block, using BP values and the largest BP among the
                        // results.
                        foreach (RubricInfo ri in all)
                        {
                            was = false;
                            float k = 0;
                            foreach (RubricInfo ri1 in tw.Result)
                            {
                                if (ri1.InternalInfo != null && ri1.InternalInfo.RankBP > k)
                                    k = ri1.InternalInfo.RankBP;
                            }
                            foreach (RubricInfo ri1 in tw.Result)
                            {
                                if (ri1.Name == ri.Name)
                                {
                                    was = true;
                                    if (ri1.InternalInfo == null)
                                        sb.AppendFormat("?;");
                                    else
                                        sb.AppendFormat("{0};", Math.Round(k == 0 ? (double)ri1.InternalInfo.RankBP : (double)(ri1.InternalInfo.RankBP / k), 3));
                                    break;
                                }
                            }
                            if (!was)
                                sb.AppendFormat("0;");
                        }
                    }
                    sb.Append("\r\n");
                }
                // After writing, the user may open the file, which Process.Start does with the
                // application registered for its extension.
                TextHelper.WriteStringToFile(sb.ToString(), saveFileDialog1.FileName);
                if (MessageBox.Show(string.Format(MultilangGuiService.GetString("Сохранено в файле {0},\r\nоткрыть в MS Excel?"), Path.GetFileName(saveFileDialog1.FileName)), MultilangGuiService.GetString("Сохранение"), System.Windows.Forms.MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                    Process.Start(saveFileDialog1.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Split into per-rubric folders of .txt files.
        /// </summary>
        private void tsbSplit_Click(object sender, EventArgs e)
        {
            split(false);
               
        }

        /// <summary>
        /// Splits the loaded texts into a good set, where the top result equals the right rubric,
        /// and a bad set for everything else, empty results included. In folder mode each text
        /// becomes a .txt file under good or bad, then the rubric name. In CSV mode each good/bad
        /// and rubric pair gets one &lt;rubric&gt;.csv file of "rubric;text" lines.
        /// </summary>
        void split(bool toCsv)
        {
            if (m_List.Count == 0)
            {
                MessageBox.Show(MultilangGuiService.GetString("Пустой результат"));
                return;
            }
            // One dialog is used for both prompts. Cancelling either prompt aborts, and choosing
            // the same folder for both is refused.
            if (System.IO.Directory.Exists(Settings.Default.SplitGoodDir ?? "" ))
                folderBrowserDialog2.SelectedPath = Settings.Default.SplitGoodDir;
            folderBrowserDialog2.Description = MultilangGuiService.GetString("Папка для хороших текстов");
            if (folderBrowserDialog2.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            Settings.Default.SplitGoodDir = folderBrowserDialog2.SelectedPath;
            Settings.Default.Save();

            string good = folderBrowserDialog2.SelectedPath;
            if (System.IO.Directory.Exists(Settings.Default.SplitBadDir ?? ""))
                folderBrowserDialog2.SelectedPath = Settings.Default.SplitBadDir;
            folderBrowserDialog2.Description = MultilangGuiService.GetString("Папка для плохих текстов");
            if (folderBrowserDialog2.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            if (good == folderBrowserDialog2.SelectedPath)
            {
                MessageBox.Show(MultilangGuiService.GetString("Папка для плохих текстов не должна совпадать с папкой для хороших"));
                return;
            }
            Settings.Default.SplitBadDir = folderBrowserDialog2.SelectedPath;
            Settings.Default.Save();

            string bad = folderBrowserDialog2.SelectedPath;
            int kGood = 0;
            int kBad = 0;

            GuiHelper.WaitBegin(MultilangGuiService.GetString("Расщепление выборки"), true);

            CsvReader cr = null;

            

            // A reader is opened only after a CSV load. A folder load rereads each text from its
            // source file instead.
            if (m_LastCsvFile != null)
                cr = new CsvReader(m_LastCsvFile);

            // Open streams are keyed by "OK " or "ERR " plus the rubric, so good and bad files for
            // the same rubric stay separate. They remain open until the loop ends.
            Dictionary<string, FileStream> dic = new Dictionary<string, FileStream>();

            for (int i = 0; i < m_List.Count; i++)
            {
                if (!GuiHelper.WaitPercent(i * 100 / m_List.Count))
                    break;
                // A collection is forced every 4096 items, that is whenever the low 12 bits of i
                // are zero, i = 0 included.
                if (((uint)i & 0xfff) == 0)
                    System.GC.Collect();

                TextWrapper tw = m_List[i];

                string path = null;
                string key = null;
                // kGood and kBad are counted before anything is written, so they also include
                // texts skipped later in the loop.
                if (tw.Result.Count > 0 && tw.Result[0].Name == tw.RightClass)
                {
                    path = good;
                    kGood++;
                    key = "OK " + tw.RightClass;
                }
                else
                {
                    path = bad;
                    kBad++;
                    key = "ERR " + tw.RightClass;
                }
                FileStream fs = null;
                if (!toCsv)
                {
                    // The rubric folder is created on first use; a failure to create it stops the
                    // whole split.
                    path = System.IO.Path.Combine(path, tw.RightClass);
                    if (!System.IO.Directory.Exists(path))
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(path);
                        }
                        catch (Exception)
                        {
                            GuiHelper.WaitEnd();
                            MessageBox.Show(MultilangGuiService.GetString( "Не могу создать папку:\r\n") + path);
                            break;
                        }
                    }

                }
                else if (!dic.TryGetValue(key, out fs))
                {
                    string fileName = System.IO.Path.Combine(path, tw.RightClass + ".csv");
                    try
                    {
                        // OpenOrCreate followed by SetLength(0) overwrites an existing file. A
                        // UTF-8 byte order mark is then written before the first line.
                        fs = new System.IO.FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(MultilangGuiService.GetString("Не могу открыть файл:\r\n") + fileName);
                        break;
                    }
                    fs.SetLength(0);
                    fs.Write(Encoding.UTF8.GetPreamble(), 0, Encoding.UTF8.GetPreamble().Length);
                    dic.Add(key, fs);

                }


                try
                {
                    string txt = null;
                    string dest = null;
                    // Texts from a folder load are re-extracted from the source in full. In folder
                    // mode the target is named after the source file with a .txt extension, and an
                    // existing target is left untouched and skipped.
                    if (tw.FileName != null)
                    {
                        if (fs == null)
                        {
                            dest = Path.Combine(path, Path.ChangeExtension(Path.GetFileName(tw.FileName), ".txt"));
                            if (File.Exists(dest))
                                continue;
                        }
                        txt = TextHelper.ExtractText(tw.FileName, null, true);
                    }
                    else if (cr != null)
                    {
                        // Texts from a CSV load are reread by seeking to the stored record start,
                        // which gives the untruncated text. In folder mode the target file is
                        // named after that position.
                        if (fs == null)
                            dest = Path.Combine(path, string.Format("{0}.txt", tw.CsvPos));


                        cr.Position = tw.CsvPos;
                        if (cr.Read())
                            txt = cr.Text;
                    }
                    // Nothing is written for a text that comes back empty.
                    if (string.IsNullOrEmpty(txt))
                        continue;
                    if (fs == null)
                    {
                        TextHelper.WriteStringToFile(txt, dest);
                    }
                    else
                    {
                        // CR and LF become spaces so each text stays on one line, matching the
                        // "rubric;text" layout the CSV loader reads.
                        string txt1 = string.Format("{0};{1}\r\n", tw.RightClass, txt.Replace('\r', ' ').Replace('\n', ' '));
                        byte[] ar = Encoding.UTF8.GetBytes(txt1);
                        fs.Write(ar, 0, ar.Length);
                    }
                }
                catch (Exception ex)
                {
                    // Yes aborts the split; No continues with the next text.
                    if (MessageBox.Show(string.Format(MultilangGuiService.GetString("Ошибка: {0}\r\nПрервать процесс?"), ex.Message), MultilangGuiService.GetString("Ошибка"), System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
                        break;
                }
            }


            // The reader and every CSV stream are closed once the loop ends, whether it finished,
            // was cancelled or broke out early.
            if (cr != null)
                cr.Close();
            foreach (KeyValuePair<string, FileStream> kv in dic)
            {
                kv.Value.Close();
            }

            GuiHelper.WaitEnd();

            MessageBox.Show(string.Format(MultilangGuiService.GetString("Сохранено {0} хороших и {1} плохих текстов"), kGood, kBad));
        }

        /// <summary>
        /// Wired to tsbSplitCSV in InitializeComponent; runs split in CSV mode.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            split(true);
        }

        /// <summary>
        /// Exports quality curves as semicolon-separated rows: group name, bin value rounded to 2
        /// decimals, cumulative text count and cumulative correct count. The groups come from
        /// RubricStat2.Create.
        /// </summary>
        private void tsbSaveQ_Click(object sender, EventArgs e)
        {
            if (m_List.Count == 0)
            {
                MessageBox.Show(MultilangGuiService.GetString("Пустой результат"));
                return;
            }
            if (System.IO.File.Exists(Settings.Default.SaveCsvQ ?? ""))
                saveFileDialog1.FileName = Settings.Default.SaveCsvQ;
            if (saveFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            Settings.Default.SaveCsvQ = saveFileDialog1.FileName;
            Settings.Default.Save();

            try
            {

                StringBuilder sb = new StringBuilder();
                // Each curve is built over 50 bins of top-result AbsRank.
                List<RubricStat2> li = RubricStat2.Create(m_List, 50);
                foreach (RubricStat2 rs in li)
                {
                    // a group whose top ranks are all equal has no curve
                    if (rs.Counts == null)
                        continue;
                    for (int i = 0; i < rs.Counts.Length; i++)
                    {
                        sb.AppendFormat("\"{0}\";{1};{2};{3}\r\n", rs.Name, Math.Round(rs.Values[i],2), rs.Counts[i], rs.OkPers[i]); 
                    }
                }
             
                TextHelper.WriteStringToFile(sb.ToString(), saveFileDialog1.FileName);
                if (MessageBox.Show(string.Format(MultilangGuiService.GetString("Сохранено в файле {0},\r\nоткрыть в MS Excel?"), Path.GetFileName(saveFileDialog1.FileName)), MultilangGuiService.GetString("Сохранение"), System.Windows.Forms.MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                    Process.Start(saveFileDialog1.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }


        /// <summary>
        /// One classified text: its display copy, where it came from, the expected rubric and the
        /// engine's ranked results.
        /// </summary>
        public class TextWrapper
        {
            /// <summary>
            /// The display copy, possibly truncated by Create.
            /// </summary>
            public string Text;
            /// <summary>
            /// Set only by the folder load; null for CSV records.
            /// </summary>
            public string FileName;
            public string RightClass;
            /// <summary>
            /// The engine's results in the order returned; index 0 is treated as the first rubric
            /// everywhere in this class.
            /// </summary>
            public List<RubricInfo> Result;
            /// <summary>
            /// Start of the record in the CSV file, used by split to reread the full text; set only
            /// by the CSV load.
            /// </summary>
            public long CsvPos;

            /// <summary>
            /// Classifies the full text through the secondary index when neuro is true, otherwise
            /// through Classify. Returns null for a null or empty result, so callers skip that
            /// text.
            /// </summary>
            public static TextWrapper Create(string txt, string rubric, int maxTextLen, bool neuro)
            {
                List<RubricInfo> res = neuro ? (Program.Engine as IClassificatorSec).ClassifySec(txt) : Program.Engine.Classify(txt, false);
                if (res == null || res.Count == 0)
                    return null;

                TextWrapper tw = new TextWrapper();
                tw.RightClass = rubric;
                tw.Result = res;
                // Items is cleared on each result and its InternalInfo, so m_List does not keep
                // those collections alive across a large load.
                foreach (RubricInfo ri in res)
                {
                    if (ri.InternalInfo != null)
                        ri.InternalInfo.Items = null;
                    ri.Items = null;
                }
                // Example: with a limit of 500, a 1200-character text is stored as its first 500
                // characters plus "...". A limit of 0 or less keeps the whole text.
                if (maxTextLen > 0 && txt.Length > maxTextLen)
                    tw.Text = txt.Substring(0, maxTextLen) + "...";
                else
                    tw.Text = txt;
                return tw;
            }
        }

        /// <summary>
        /// How often one rubric came first within one right-rubric group, and its share of that
        /// group.
        /// </summary>
        public class RubricStat : IComparable<RubricStat>
        {
            public string Name;
            public float Coef;
            public int Count;

            public override string ToString()
            {
                return string.Format("{0}: {1}", Coef, Name);
            }

            /// <summary>
            /// Orders by descending Coef, so List.Sort puts the most frequent rubric first. Equal
            /// shares compare as 0 and keep no guaranteed order.
            /// </summary>
            public int CompareTo(RubricStat other)
            {
                if (this.Coef < other.Coef)
                    return 1;
                if (this.Coef > other.Coef)
                    return -1;
                return 0;
            }
        }

        /// <summary>
        /// Cumulative histogram of top-result AbsRank for a group of texts, giving how many texts
        /// and how many correct ones lie at or above each rank level.
        /// </summary>
        public class RubricStat2 : IComparable<RubricStat2>
        {
            public string Name;
            /// <summary>
            /// After construction, Counts[i] is the number of texts in bin i or higher, and
            /// OkPers[i] is the number of correct ones among them. All three arrays stay null when
            /// no rank range exists.
            /// </summary>
            public int[] Counts;
            public double[] Values;
            public int[] OkPers;
            public int TotalCount;

            
            /// <summary>
            /// Groups texts with results by non-null right rubric. It adds one entry named Все over
            /// the whole input list, then one per group that has a curve, and finally sorts
            /// everything by descending TotalCount.
            /// </summary>
            public static List<RubricStat2> Create(List<TextWrapper> li, int steps)
            {
                Dictionary<string, List<TextWrapper>> dic = new Dictionary<string, List<TextWrapper>>();

                List<TextWrapper> li1;
                foreach (TextWrapper tw in li)
                {
                    if (tw.Result.Count > 0 && tw.RightClass != null)
                    {
                        if (!dic.TryGetValue(tw.RightClass, out li1))
                        {
                           dic.Add(tw.RightClass, li1 = new List<TextWrapper>());
                        }
                        li1.Add(tw);
                    }
                }

                List<RubricStat2> result = new List<RubricStat2>();

                RubricStat2 rs = new RubricStat2(li, steps) { Name = "Все" };
                result.Add(rs);
                foreach (KeyValuePair<string, List<TextWrapper>> kv in dic)
                {
                    rs = new RubricStat2(kv.Value, steps) { Name = kv.Key };
                    if (rs.Counts != null)
                        result.Add(rs);
                }
                result.Sort();
                return result;
            }

            public RubricStat2(List<TextWrapper> li, int steps)
            {
                // Finds the range of top-result AbsRank, counting only texts whose top result has
                // InternalInfo.
                double? maxRank = null;
                double? minRank = null;
                foreach (TextWrapper tw in li)
                {
                    if (tw.Result.Count > 0 && tw.Result[0].InternalInfo != null)
                    {
                        if (!maxRank.HasValue || tw.Result[0].InternalInfo.AbsRank > maxRank.Value)
                            maxRank = tw.Result[0].InternalInfo.AbsRank;
                        if (!minRank.HasValue || tw.Result[0].InternalInfo.AbsRank < minRank.Value)
                            minRank = tw.Result[0].InternalInfo.AbsRank;
                    }
                }
                // No curve when no rank was found or every rank is equal, because the bin width
                // would be zero.
                if (!maxRank.HasValue || !minRank.HasValue || minRank.Value >= maxRank.Value)
                    return;
                this.Counts = new int[steps];
                this.Values = new double[steps];
                this.OkPers = new int[steps];
                foreach (TextWrapper tw in li)
                {
                    if (tw.Result.Count > 0)
                    {
                        // Maps the rank into one of the bins. Example: min 0.2, max 1.0, 50 steps,
                        // rank 0.6 gives 0.4 * 50 / 0.8 = 25. The maximum rank would give 50, so
                        // it is clamped to 49.
                        int index = (int) ((tw.Result[0].InternalInfo.AbsRank - minRank.Value) * steps / (maxRank.Value - minRank.Value));
                        if (index >= steps)
                            index = steps - 1;
                        Counts[index]++;
                        TotalCount += 1;
                        if (tw.Result[0].Name == tw.RightClass)
                            OkPers[index]++;
                    }
                }

                
                // Suffix sums turn the per-bin counts into counts at or above each bin. Example:
                // [2, 3, 5] becomes [10, 8, 5].
                for (int i = steps - 2; i >= 0; i--)
                {
                    Counts[i] += Counts[i + 1];
                    OkPers[i] += OkPers[i + 1];
                }

                for (int i = 0; i < steps; i++)
                {
                    // Each value is the bin centre. Example: min 0.2, max 1.0, 50 steps gives bin
                    // 0 a value of 0.5 * 0.8 / 50 + 0.2 = 0.208.
                    Values[i] = (i+0.5)*(maxRank.Value -minRank.Value)/steps+minRank.Value;
                }
            }
            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Orders by descending TotalCount, so the largest groups come first.
            /// </summary>
            public int CompareTo(RubricStat2 other)
            {
                if (this.TotalCount < other.TotalCount)
                    return 1;
                if (this.TotalCount > other.TotalCount)
                    return -1;
                return 0;
            }
        }
		
        /// <summary>
        /// The localized tooltip strings are verbatim literals holding backslash-r and backslash-n
        /// as text. After lookup those sequences are turned into real line breaks, so each tooltip
        /// shows on several lines.
        /// </summary>
        private void SetTooltips()
        {
            string tt = MultilangGuiService.GetString( @"CSV-файл - это текстовой файл,\r\nв котором строки содержат имя рубрики, затем\r\nточка с запятой, затем текст в одну строку\r\n(аналогично как при загрузке)");
            tt = tt.Replace(@"\r", "\r");
            tt = tt.Replace(@"\n", "\n");
            tsbAddCsv.ToolTipText = tt;
        
            tt = MultilangGuiService.GetString(@"Указать папку, в подпапках у которых лежат\r\nфайлы с текстами (формат файлов любой).\r\nКаждая подпапка соответствует своей рубрике,\r\nназвание которой берётся из названия папки.\r\nИерархия не поддержана - берётся только\r\nпервый уровень папок.");
            tt = tt.Replace(@"\r", "\r");
            tt = tt.Replace(@"\n", "\n");
            tsbAddFolders.ToolTipText = tt;

            tt = MultilangGuiService.GetString(@"Расщепить тексты на хорошие и плохие\r\nпо директориям - в каждой директории\r\nсоздаются подпапки для рубрик и тексты\r\nпомещаются внутрь этих папок.");
            tt = tt.Replace(@"\r", "\r");
            tt = tt.Replace(@"\n", "\n");
            tsbSplit.ToolTipText = tt;

            tt = MultilangGuiService.GetString(@"Расщепить тексты на хорошие и плохие\r\nпо CSV-файлам по названиям рубрик.\r\nФайлы имеют формат, чтобы можно было бы\r\nих загружать на обучение и классифицирование.");
            tt = tt.Replace(@"\r", "\r");
            tt = tt.Replace(@"\n", "\n");
            tsbSplitCSV.ToolTipText = tt;
         }

        #region Component Designer generated code

        /// <summary>
        /// Holds components created by InitializeComponent; disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbAddCsv;
        private System.Windows.Forms.ToolStripButton tsbAddFolders;
        private System.Windows.Forms.OpenFileDialog openFileDialogCsv;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton tsbSave;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripButton tsbSplit;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog2;
        private System.Windows.Forms.ToolStripButton tsbSplitCSV;
        private System.Windows.Forms.ToolStripButton tsbSaveQ;
        private System.Windows.Forms.CheckBox checkBoxNeuro;

        /// <summary>
        /// components is disposed only on explicit disposal. gViewer sits in groupBox1.Controls, so
        /// it is disposed along with the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the toolbar at the top, splitContainer1 below it with the browser on
        /// the left and the fixed-width group box on the right, and the checkbox anchored top-right
        /// over the toolbar. The Click handlers for all five toolbar buttons are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClassManyControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbAddCsv = new System.Windows.Forms.ToolStripButton();
            this.tsbAddFolders = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.tsbSplit = new System.Windows.Forms.ToolStripButton();
            this.tsbSplitCSV = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveQ = new System.Windows.Forms.ToolStripButton();
            this.openFileDialogCsv = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.folderBrowserDialog2 = new System.Windows.Forms.FolderBrowserDialog();
            this.checkBoxNeuro = new System.Windows.Forms.CheckBox();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // toolStrip1
            this.toolStrip1.Font = new System.Drawing.Font("Tahoma", 10F);
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddCsv,
            this.tsbAddFolders,
            this.toolStripSeparator1,
            this.tsbSave,
            this.tsbSplit,
            this.tsbSplitCSV,
            this.tsbSaveQ});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(827, 31);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // tsbAddCsv
            this.tsbAddCsv.Image = ((System.Drawing.Image)(resources.GetObject("tsbAddCsv.Image")));
            this.tsbAddCsv.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddCsv.Name = "tsbAddCsv";
            this.tsbAddCsv.Size = new System.Drawing.Size(278, 28);
            this.tsbAddCsv.Text = "Классифицировать из CSV";
            this.tsbAddCsv.ToolTipText = "CSV-файл - это текстовой файл,\r\nв котором строки содержат имя рубрики, затем\r\nточка с запятой, затем текст в одну строку\r\n(аналогично как при загрузке)\r\n";
            this.tsbAddCsv.Click += new System.EventHandler(this.tsbAddCsv_Click);
            // tsbAddFolders
            this.tsbAddFolders.Image = ((System.Drawing.Image)(resources.GetObject("tsbAddFolders.Image")));
            this.tsbAddFolders.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddFolders.Name = "tsbAddFolders";
            this.tsbAddFolders.Size = new System.Drawing.Size(297, 28);
            this.tsbAddFolders.Text = "Классифицировать из папок";
            this.tsbAddFolders.ToolTipText = resources.GetString("tsbAddFolders.ToolTipText");
            this.tsbAddFolders.Click += new System.EventHandler(this.tsbAddFolders_Click);
            // toolStripSeparator1
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // tsbSave
            this.tsbSave.Image = ((System.Drawing.Image)(resources.GetObject("tsbSave.Image")));
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(134, 28);
            this.tsbSave.Text = "Сохранить";
            this.tsbSave.ToolTipText = "Сохранить результат в CSV-файл";
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            // tsbSplit
            this.tsbSplit.Image = ((System.Drawing.Image)(resources.GetObject("tsbSplit.Image")));
            this.tsbSplit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSplit.Name = "tsbSplit";
            this.tsbSplit.Size = new System.Drawing.Size(233, 28);
            this.tsbSplit.Text = "Расщепить на файлы";
            this.tsbSplit.ToolTipText = "Расщепить тексты на хорошие и плохие\r\nпо директориям - в каждой директории\r\nсоздаются подпапки для рубрик и тексты\r\nпомещаются внутрь этих папок.";
            this.tsbSplit.Click += new System.EventHandler(this.tsbSplit_Click);
            // tsbSplitCSV
            this.tsbSplitCSV.Image = ((System.Drawing.Image)(resources.GetObject("tsbSplitCSV.Image")));
            this.tsbSplitCSV.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSplitCSV.Name = "tsbSplitCSV";
            this.tsbSplitCSV.Size = new System.Drawing.Size(206, 28);
            this.tsbSplitCSV.Text = "Расщепить на CSV";
            this.tsbSplitCSV.ToolTipText = "Расщепить тексты на хорошие и плохие\r\nпо CSV-файлам по названиям рубрик.\r\nФайлы имеют формат, чтобы можно было бы\r\nих загружать на обучение и классифицирование.";
            this.tsbSplitCSV.Click += new System.EventHandler(this.toolStripButton1_Click);
            // tsbSaveQ
            this.tsbSaveQ.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveQ.Image")));
            this.tsbSaveQ.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveQ.Name = "tsbSaveQ";
            this.tsbSaveQ.Size = new System.Drawing.Size(126, 28);
            this.tsbSaveQ.Text = "Сохр.кач.";
            this.tsbSaveQ.Click += new System.EventHandler(this.tsbSaveQ_Click);
            // openFileDialogCsv
            this.openFileDialogCsv.Filter = "CSV|*.csv|TXT|*.txt";
            this.openFileDialogCsv.Title = "Загрузка CSV-файла";
            // folderBrowserDialog1
            this.folderBrowserDialog1.Description = "Папка с подпапками";
            // webBrowser1
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(581, 456);
            this.webBrowser1.TabIndex = 1;
            // splitContainer1
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(0, 31);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.webBrowser1);
            this.splitContainer1.Panel2.Controls.Add(this.groupBox1);
            this.splitContainer1.Size = new System.Drawing.Size(827, 456);
            this.splitContainer1.SplitterDistance = 581;
            this.splitContainer1.TabIndex = 2;
            // groupBox1
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(242, 456);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Граф типовых ошибок";
            // saveFileDialog1
            this.saveFileDialog1.Filter = "CSV|*.csv";
            this.saveFileDialog1.Title = "Сохранение результата";
            // checkBoxNeuro
            this.checkBoxNeuro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxNeuro.AutoSize = true;
            this.checkBoxNeuro.Location = new System.Drawing.Point(718, 3);
            this.checkBoxNeuro.Name = "checkBoxNeuro";
            this.checkBoxNeuro.Size = new System.Drawing.Size(93, 29);
            this.checkBoxNeuro.TabIndex = 3;
            this.checkBoxNeuro.Text = "нейро";
            this.checkBoxNeuro.UseVisualStyleBackColor = true;
            // ClassManyControl
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxNeuro);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ClassManyControl";
            this.Size = new System.Drawing.Size(827, 487);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
 
    }
}
