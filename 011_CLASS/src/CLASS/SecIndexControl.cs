/*
 * Provides a user control for building, browsing and exporting a secondary rubric index held by
 * the shared Program.Engine. One loader reads rubric-and-text records from a CSV file and the
 * other reads every file in each first-level subfolder. Both clear the existing secondary index,
 * feed texts rubric by rubric, commit only when some text arrived, and then refresh the view
 * through UpdateAll. Picking a rubric fills the term and bigram lists from the inner engine.
 * GuiHelper wraps the wait and progress windows, and the loaders follow its WaitBegin,
 * WaitPercent, WaitEnd sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ITS;

using CLASS.GUI;
using System.Diagnostics;


namespace CLASS
{
    public partial class SecIndexControl : UserControl
    {
        public SecIndexControl()
        {
            InitializeComponent();

// Runs after InitializeComponent so the localized, multi-line tooltips replace the designer's
// fixed text.
SetTooltips();

            if (this.DesignMode) return;

            itemListControl1.RubricRegime = true;
            itemListControl2.RubricRegime = true;

            // A null setting is coalesced to an empty path; only a folder that still exists is
            // preselected in the dialog.
            if (System.IO.Directory.Exists(Properties.Settings.Default.LastIndexPath ?? ""))
                folderBrowserDialog1.SelectedPath = Properties.Settings.Default.LastIndexPath;
        }

        /// <summary>
        /// Reloads the rubric list from the engine and raises both index-changed flags; the loaders
        /// call it after every load, even one that failed.
        /// </summary>
        public void UpdateAll()
        {
            rubricListControl1.Target = Program.Engine.GetRubrics();
            _onIndexChanged();
        }

        private void rubricListControl1_CurrentChanged(object sender, EventArgs e)
        {
            RubricInfo rub = rubricListControl1.Current;

            // With no rubric selected these stay empty, so both item lists are cleared.
            List<ITS.Term> terms = new List<ITS.Term>();
            List<ITS.Bigram> bigrams = new List<ITS.Bigram>();

            if (rub != null)
            {
                List<ITS.DataItem> cur =
                    ((ITS.IEngine)EngineService.GetInternalEngine(Program.Engine)).GetPersonSignificItems(rub.Id, 1, 1000, 1);
                if (cur != null)
                {
                    // Only Term instances are kept from whatever items the call returns; the
                    // bigram query below is filtered the same way.
                    foreach (ITS.DataItem di in cur)
                        if (di is ITS.Term) terms.Add(di as ITS.Term);
                }

                cur =
                    ((ITS.IEngine)EngineService.GetInternalEngine(Program.Engine)).GetPersonSignificItems(rub.Id, 2, 1000, 0.5f);
                if (cur != null)
                {
                    foreach (ITS.DataItem di in cur)
                        if (di is ITS.Bigram) bigrams.Add(di as ITS.Bigram);
                }
            }

            itemListControl1.Set(terms);
            itemListControl2.Set(bigrams);
        }

        bool m_IndexChanged;
        void _onIndexChanged()
        {
            m_IndexChanged = true;
            m_IndexChanged2 = true;
        }

        bool m_IndexChanged2;
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        #region Загрузка из CSV

        private void tsbAddCsv_Click(object sender, EventArgs e)
        {
            // The same guard opens all three toolbar handlers: a SecIndexCoef of 1 or less stops
            // here before any dialog appears.
            if (Program.Engine.Config.SecIndexCoef <= 1)
            { 
                MessageBox.Show(EP.Gui.MultilangGuiService.GetString("В конфигурации не задан параметр для вторичного индекса")); 
                return; 
            }

            if (System.IO.File.Exists(Properties.Settings.Default.LastCsvFile ?? ""))
                openFileDialogCsv.FileName = Properties.Settings.Default.LastCsvFile;

            if (openFileDialogCsv.ShowDialog() != DialogResult.OK) return;

            Dratalix.Unitext.FileFormat ff = Dratalix.Util.FileFormatsHelper.AnalizeFileFormat(openFileDialogCsv.FileName, null);
            // Only the Csv and Test formats pass; anything else is reported with the detected
            // format name and nothing is loaded.
            if (ff != Dratalix.Unitext.FileFormat.Csv && ff != Dratalix.Unitext.FileFormat.Test)
            {
                MessageBox.Show(string.Format(EP.Gui.MultilangGuiService.GetString("Данный формат ({0}) не поддержан: нужен CSV"), ff));
                return;
            }

            // The path is stored only after the format check, so a rejected file is not offered
            // next time.
            Properties.Settings.Default.LastCsvFile = openFileDialogCsv.FileName;
            Properties.Settings.Default.Save();

            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            GuiHelper.WaitBegin("Загрузка из " + System.IO.Path.GetFileName(openFileDialogCsv.FileName), true);

            int recordsCount = 0;
            long textsLength = 0;
            try
            {
                Internal.IClassificatorSec clf = Program.Engine as Internal.IClassificatorSec;
                // The old secondary index is discarded first, so a load that stops early leaves
                // only what this load added.
                clf.ClearSec();
                using (Internal.CsvReader reader = new Internal.CsvReader(openFileDialogCsv.FileName))
                {
                    while (reader.Read())
                    {
                        // A false return ends reading; records already added remain and are still
                        // committed below.
                        if (!GuiHelper.WaitPercent(reader.Percent, null)) break;

                        clf.AddTextSec(reader.Rubric, reader.Text);
                        recordsCount++;

                        textsLength += reader.Text.Length;

                        // The mask keeps the low twelve bits, so a collection runs once every 4096
                        // records, e.g. at 4096 and 8192.
                        if ((recordsCount & 0xFFF) == 0)
                        {
                            System.GC.Collect();
                        }
                    }
                }
                GuiHelper.WaitEnd();

                // No commit when all texts were empty or none was read; on an exception the catch
                // skips it too.
                if (textsLength > 0) clf.CommitSec();
            }
            catch (Exception ex)
            {
                GuiHelper.WaitEnd();
                MessageBox.Show(ex.ToString());
            }

            stopWatch.Stop();

            UpdateAll();

            // Seconds are truncated, so 2.9 s is shown as 2; the summary appears even after an
            // error.
            MessageBox.Show(string.Format(EP.Gui.MultilangGuiService.GetString("Загружено {0} записей общей длины\r\n{1} знаков за {2} сек."), 
                recordsCount, textsLength, (int)stopWatch.Elapsed.TotalSeconds));

        }
        #endregion


        private void tsbAddFolders_Click(object sender, EventArgs e)
        {
            if (Program.Engine.Config.SecIndexCoef <= 1)
            { 
                MessageBox.Show(EP.Gui.MultilangGuiService.GetString("В конфигурации не задан параметр для вторичного индекса")); 
                return; 
            }

            // Выбор папки с папками
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK) return;
            Properties.Settings.Default.LastIndexPath = folderBrowserDialog1.SelectedPath;
            Properties.Settings.Default.Save();

            Dictionary<string, List<string>> folder_files = new Dictionary<string, List<string>>();
            int cnt = 0;
            // Only direct subfolders and the files directly inside them are collected; deeper
            // levels are ignored.
            foreach (string path in System.IO.Directory.GetDirectories(folderBrowserDialog1.SelectedPath))
            {
                List<string> l = new List<string>(System.IO.Directory.GetFiles(path));
                folder_files.Add(path, l);
                cnt += l.Count;
            }

            if (folder_files.Count == 0)
            {
                MessageBox.Show(string.Format(EP.Gui.MultilangGuiService.GetString("Папка '{0}' не содержит подпапок\r\n(каждая подпапка содержит файлы для своей рубрики)"), folderBrowserDialog1.SelectedPath), EP.Gui.MultilangGuiService.GetString("Ошибка"));
                return;
            }

            if (cnt == 0)
            {
                MessageBox.Show(string.Format(EP.Gui.MultilangGuiService.GetString("Папка '{0}' содержит \r\n{1} подпапок, но файлов в них нет"), folderBrowserDialog1.SelectedPath, folder_files.Count), EP.Gui.MultilangGuiService.GetString("Ошибка"));
                return;
            }

            // Only Yes continues; No and Cancel both leave the index untouched.
            if (MessageBox.Show(string.Format(EP.Gui.MultilangGuiService.GetString("Загрузить {0} файлов для {1} папок-рубрик?"), cnt, folder_files.Count), EP.Gui.MultilangGuiService.GetString("Обучение"), MessageBoxButtons.YesNoCancel) != DialogResult.Yes)
            {
                return;
            }

            GuiHelper.WaitBegin(EP.Gui.MultilangGuiService.GetString("Загрузка из ") + System.IO.Path.GetFileName(folderBrowserDialog1.SelectedPath), true);

            Internal.IClassificatorSec clf = Program.Engine as Internal.IClassificatorSec;
            clf.ClearSec();

            int k = 0;
            bool isBreak = false;
            long totalLength = 0;
            foreach (KeyValuePair<string, List<string>> kp in folder_files)
            {
                if (isBreak) break;

                // The rubric name is the last segment of the subfolder path, so a subfolder named
                // Sport yields rubric Sport.
                string rubric = System.IO.Path.GetFileName(kp.Key);
                foreach (string fn in kp.Value)
                {
                    // Percent uses k before it is incremented: with cnt 200 and k 50 it shows 25
                    // while labelling the file as 51 of 200.
                    if (!GuiHelper.WaitPercent((k * 100) / cnt, string.Format("{0} of {1}: {2}",  k + 1, cnt, System.IO.Path.GetFileName(fn))))
                    {
                        // Setting isBreak also stops the outer loop over folders.
                        isBreak = true;
                        break;
                    }

                    k++;

                    if ((k & 0xFFF) == 0)
                    {
                        System.GC.Collect();
                    }

                    try
                    {
                        string txt = Dratalix.Util.TextHelper.ExtractText(fn, null, true);
                        // Empty or null text skips the file, though it still counts in k.
                        if (string.IsNullOrEmpty(txt)) continue;
                        totalLength += txt.Length;

                        clf.AddTextSec(rubric, txt);

                    }
                    catch (Exception ex)
                    {
                        // Yes stops the whole load; No or Cancel goes on with the next file.
                        if (MessageBox.Show(string.Format(EP.Gui.MultilangGuiService.GetString("Ошибка: {0}\r\nПрервать процесс?"), ex.Message), EP.Gui.MultilangGuiService.GetString("Ошибка"), MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                        {
                            isBreak = true;
                            break;
                        }
                    }

                }

            }

            GuiHelper.WaitEnd();
            // Committed after a stop as well, as long as some text was added.
            if (totalLength > 0) clf.CommitSec();

            UpdateAll();

            // cnt is the number of files found before loading, so it does not drop when files are
            // skipped or the load stops.
            MessageBox.Show(string.Format(EP.Gui.MultilangGuiService.GetString("Для {0} рубрик Загружено {1} файлов\r\n общей длины {2} знаков"), folder_files.Count, cnt, totalLength));

        }

        private void termsControl1_Modified(object sender, EventArgs e)
        {
            try
            {
                // Any failure while saving the configuration is ignored.
                Program.Engine.Config.Save();
            }
            catch (Exception)
            {
            }
        }

        private void tsbSave_Click(object sender, EventArgs e)
        {
            if (Program.Engine.Config.SecIndexCoef <= 1)
            {
                MessageBox.Show(EP.Gui.MultilangGuiService.GetString("В конфигурации не задан параметр для вторичного индекса")); 
                return; 
            }

            if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;

            try
            {
                Internal.IClassificatorSec clf = Program.Engine as Internal.IClassificatorSec;
                // Writes the secondary index to the chosen CSV file; Process.Start then opens it
                // with whatever program the system associates with that file.
                clf.ExportSec(saveFileDialog1.FileName);

                if (MessageBox.Show(EP.Gui.MultilangGuiService.GetString("Открыть MS Excel для просмотра?"), "?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    System.Diagnostics.Process.Start(saveFileDialog1.FileName);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Установка Tooltips
        /// </summary>
        private void SetTooltips()
        {
            string tooltip = EP.Gui.MultilangGuiService.GetString("Добавить из CSV-файла - это просто текстовой файл,\\r\\nв котором строки содержат имя рубрики, затем\\r\\nточка с запятой, затем текст в одну строку.\\r\\nРубрики могут повторяться.");
            // The looked-up text keeps two-character escape sequences, a backslash plus r or n;
            // these replacements turn them into real carriage returns and line feeds.
            tooltip = tooltip.Replace("\\r", "\r");
            tooltip = tooltip.Replace("\\n", "\n");
            this.tsbAddCsv.ToolTipText = tooltip;
            tooltip = EP.Gui.MultilangGuiService.GetString("Указать папку, в подпапках у которых лежат\\r\\nфайлы с текстами (формат файлов любой).\\r\\nКаждая подпапка соответствует своей рубрике,\\r\\nназвание которой берётся из названия папки.\\r\\nИерархия не поддержана - берётся только\\r\\nпервый уровень папок.");
            tooltip = tooltip.Replace("\\r", "\r");
            tooltip = tooltip.Replace("\\n", "\n");
            this.tsbAddFolders.ToolTipText = tooltip;
		}

    }

    internal static class GuiHelper
    {
        public static void SetWinForm(Form frm)
        {
            // Manual start position is needed, or the Location set below would be ignored.
            frm.StartPosition = FormStartPosition.Manual;

            // Centers on the primary screen: an 800-pixel-wide form on a 1920-pixel screen lands
            // at x 560.
            frm.Location = new System.Drawing.Point(
                (Screen.PrimaryScreen.Bounds.Width - frm.Width) / 2,
                (Screen.PrimaryScreen.Bounds.Height - frm.Height) / 2);
        }

        public static void WaitBegin(string msg, bool useProgress = false)
        {
            if (!useProgress)
                WaitForm.WaitBegin(msg, useProgress);
            else
                ProgressForm.WaitBegin(msg);

            // Remembered so WaitEnd closes the same kind of window that WaitBegin opened.
            m_UseProgress = useProgress;
        }

        public static bool WaitPercent(int percent, string msg = null)
        {
            // Always goes to the progress window, whichever kind WaitBegin opened.
            return ProgressForm.WaitPercent(percent, msg);
        }

        public static void WaitEnd()
        {
            if (m_UseProgress)
                ProgressForm.WaitEnd();
            else
                WaitForm.WaitEnd();
        }

        public static string ProgramName = "Classify.Demo";

        private static bool m_UseProgress = false;
    }
}
