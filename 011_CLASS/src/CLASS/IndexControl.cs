/*
 * Loads training texts into the engine from a CSV/ISS file or from a folder whose subfolders each
 * hold one rubric's files, then commits, which rebuilds the index, and refreshes the view. Picking
 * a rubric fills the two side lists with that rubric's terms and bigrams, taken from the internal
 * engine. The Terms and Bigrams tabs are rebuilt lazily: _onIndexChanged marks both stale and
 * refreshes only the visible one, and tabControl1_SelectedIndexChanged refreshes a stale tab when
 * it is shown. Edits in either tab save the engine config.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Dratalix.Util;
using Dratalix.Unitext;
using ITS;
using ITS.GUI;
using CLASS.GUI;
using CLASS.Internal;
using EP.Gui;

namespace CLASS
{
    /// <summary>
    /// Индекс для классификаци.
    /// </summary>
    public partial class IndexControl : UserControl
    {
        /// <summary>
        /// Индекс изменился.
        /// </summary>
        bool m_IndexChanged;
        /// <summary>
        /// Индекс изменился.
        /// </summary>
        bool m_IndexChanged2;

        /// <summary>
        /// Создать контрол
        /// </summary>
        public IndexControl()
        {
            // InitializeComponent must run first, since every later step touches designer-created
            // controls; in the designer the runtime setup below is skipped.
            InitializeComponent();
            if (DesignMode) return;

            // Ставим режимы, которые ускоряют работу,
            // ведь рубрины уже закодированы
            termsControl1.RubricRegime = true;
            itemListControl1.RubricRegime = true;
            itemListControl2.RubricRegime = true;
            bigramsControl1.RubricRegime = true;

            // Переводим
            MultilangGuiService.Translate(this);
            MultilangGuiService.Translate(tabControl1);

            // Подсказки
            SetTooltips();

            // Чтобы можно было несколько раз добавлять, сразу 
            // вводим подпапку с прошлого раза
            if (System.IO.Directory.Exists(Properties.Settings.Default.LastIndexPath ?? ""))
                folderBrowserDialog1.SelectedPath = Properties.Settings.Default.LastIndexPath;
        }

        /// <summary>
        /// Обновить всё, что можно.
        /// </summary>
        public void UpdateAll()
        {
            // Список рубрик
            rubricListControl1.Target = Program.Engine.GetRubrics();

            // Отображаемый индекс
            _onIndexChanged();
        }

        /// <summary>
        /// Passed as the second argument of GetPersonSignificItems: WORD_SIGNIFIC_MAX for the term
        /// query, CASE_SIGNIFIC_MAX for the bigram query.
        /// </summary>
        const int CASE_SIGNIFIC_MAX = 2;
        const int WORD_SIGNIFIC_MAX = 1;

        /// <summary>
        /// Изменилась рубрика, отображаем для неё слова
        /// </summary>
        private void rubricListControl1_CurrentChanged(object sender, EventArgs e)
        {
            // With no current rubric both lists stay empty, so the side panels are cleared rather
            // than left showing the previous rubric.
            RubricInfo rubric = rubricListControl1.Current;

            List<Term> terms = new List<Term>();
            List<Bigram> bigrams = new List<Bigram>();

            if (rubric != null)
            {
                // Только важные, если меньше 20, ещё немного добавляем по порогу
                List<DataItem> items = ((IEngine)EngineService.GetInternalEngine(Program.Engine)).GetPersonSignificItems(rubric.Id, WORD_SIGNIFIC_MAX, 5000, 1.0f);
                // The fallback query replaces the first result rather than adding to it: if the
                // (5000, 1.0f) call returns 12 items, those 12 are discarded and only the (500,
                // 0.1f) result is used.
                if ((items == null || items.Count < 20))
                    items = ((IEngine)EngineService.GetInternalEngine(Program.Engine)).GetPersonSignificItems(rubric.Id, WORD_SIGNIFIC_MAX, 500, 0.1f);
                // Only Term instances are kept from this query; any other DataItem kinds it
                // returns are dropped.
                if (items != null)
                    foreach (DataItem item in items)
                        if (item is Term) terms.Add(item as Term);

                // Только важные, если меньше 20, ещё немного добавляем по порогу
                items = ((IEngine)EngineService.GetInternalEngine(Program.Engine)).GetPersonSignificItems(rubric.Id, CASE_SIGNIFIC_MAX, 2000, 0.5f);
                if ((items == null || items.Count < 20))
                    items = ((IEngine)EngineService.GetInternalEngine(Program.Engine)).GetPersonSignificItems(rubric.Id, CASE_SIGNIFIC_MAX, 500, 0.1f);
                // Mirror of the term step: only Bigram instances are kept from the
                // CASE_SIGNIFIC_MAX query.
                if (items != null)
                    foreach (DataItem item in items)
                        if (item is Bigram) bigrams.Add(item as Bigram);
            }

            // В списки
            itemListControl1.Set(terms);
            itemListControl2.Set(bigrams);
        }

        /// <summary>
        /// Обновить контролы в зависимости от того, что выбрано
        /// </summary>
        void _onIndexChanged()
        {
            // Both tabs are first marked stale; the visible one is then refreshed at once and
            // unmarked, so the hidden one reloads on its next selection.
            m_IndexChanged = true; // вобще надо обновиться
            m_IndexChanged2 = true; // вобще надо обновиться
            if (tabControl1.SelectedTab == tabPageTerms)
            {
                m_IndexChanged = false;
                termsControl1.Correction = Program.Engine.Config.Correction;
                termsControl1.Target = EngineService.GetInternalEngine(Program.Engine);
            }
            if (tabControl1.SelectedTab == tabPageBigr)
            {
                m_IndexChanged2 = false;
                bigramsControl1.Correction = Program.Engine.Config.Correction;
                bigramsControl1.Target = EngineService.GetInternalEngine(Program.Engine);
            }
        }

        /// <summary>
        /// Reloads a tab only if it is stale, so switching back and forth without an index change
        /// does not rebuild Target each time.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab == tabPageTerms && m_IndexChanged)
            {
                m_IndexChanged = false;
                termsControl1.Correction = Program.Engine.Config.Correction;
                termsControl1.Target = EngineService.GetInternalEngine(Program.Engine);
            }
            if (tabControl1.SelectedTab == tabPageBigr && m_IndexChanged2)
            {
                m_IndexChanged2 = false;
                bigramsControl1.Correction = Program.Engine.Config.Correction;
                bigramsControl1.Target = EngineService.GetInternalEngine(Program.Engine);
            }
        }

        private void tsbAddCsv_Click(object sender, EventArgs e)
        {
            // Чтобы можно было несколько раз добавлять, сразу 
            // вводим файл с прошлого раза
            if (System.IO.File.Exists(Properties.Settings.Default.LastCsvFile ?? ""))
                openFileDialogCsv.FileName = Properties.Settings.Default.LastCsvFile;
            // Cancelling leaves LastCsvFile unchanged; it is saved only once the file's format is
            // accepted.
            if (openFileDialogCsv.ShowDialog() != DialogResult.OK) return;

            // Only files detected as CSV or ISS are loaded; any other format just reports the
            // detected value and loads nothing.
            FileFormat format = FileFormatsHelper.AnalizeFileFormat(openFileDialogCsv.FileName, null);
            switch (format)
            {
                case FileFormat.CSV:
                case FileFormat.ISS:
                    Properties.Settings.Default.LastCsvFile = openFileDialogCsv.FileName;
                    Properties.Settings.Default.Save();
                    System.Diagnostics.Stopwatch stw = new System.Diagnostics.Stopwatch();
                    stw.Start();
                    GuiHelper.WaitBegin(MultilangGuiService.GetString("Загрузка из ") + System.IO.Path.GetFileName(openFileDialogCsv.FileName), true);
                    int count = 0;
                    long charCount = 0;
                    try
                    {
                        using (var reader = new Internal.CsvReader(openFileDialogCsv.FileName))
                        {
                            while (reader.Read())
                            {
                                // WaitPercent returning false stops reading; records already added
                                // stay and are still committed below.
                                if (!GuiHelper.WaitPercent(reader.Percent, null))
                                    break;
                                Program.Engine.AddText(reader.Rubric, reader.Text);
                                count++;
                                charCount += reader.Text.Length;
                                // Forces a garbage collection every 4096 records, since 4095 masks
                                // the low 12 bits; e.g. after record 4096 and 8192.
                                if ((count & 4095) == 0)
                                    GC.Collect();
                            }
                        }
                        GuiHelper.WaitEnd();
                        // Commit runs only if some text was added, so an empty file or a cancel
                        // before the first record skips the index rebuild.
                        if (charCount > 0)
                        {
                            GuiHelper.WaitBegin(MultilangGuiService.GetString("Перестройка индекса"), false);
                            Program.Engine.Commit();
                            GuiHelper.WaitEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        // On an exception the wait window is closed and the full exception shown,
                        // but the method still refreshes and reports the counts reached so far.
                        GuiHelper.WaitEnd();
                        MessageBox.Show(ex.ToString());
                    }
                    stw.Stop();

                    UpdateAll();

                    // Elapsed time is truncated to whole seconds, so a 2.9 s load reports 2.
                    MessageBox.Show(string.Format(MultilangGuiService.GetString("Загружено {0} записей общей длины\r\n{1} знаков за {2} сек."),
                        count, charCount, (int)stw.Elapsed.TotalSeconds));
                    break;

                default:
                    MessageBox.Show(string.Format(MultilangGuiService.GetString("Данный формат ({0}) не поддержан: нужен CSV"), format));
                    break;
            }
        }

        private void tsbAddFolders_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK) return;

            // Чтобы можно было несколько раз добавлять, сразу 
            // вводим папку с прошлого раза
            Properties.Settings.Default.LastIndexPath = folderBrowserDialog1.SelectedPath;
            // The folder is remembered before scanning, even if it turns out to have no subfolders
            // or files.
            Properties.Settings.Default.Save();

            // Список
            Dictionary<string, List<string>> allFiles = new Dictionary<string, List<string>>();
            int allCount = 0;
            // Only first-level subfolders are read, and only files directly inside each; deeper
            // folders are ignored. Keys are full subfolder paths.
            foreach (string dir in System.IO.Directory.GetDirectories(folderBrowserDialog1.SelectedPath))
            {
                List<string> files = new List<string>(System.IO.Directory.GetFiles(dir));
                allFiles.Add(dir, files);
                allCount += files.Count;
            }

            // Нет папок
            if (allFiles.Count == 0)
            {
                MessageBox.Show(string.Format(MultilangGuiService.GetString("Папка '{0}' не содержит подпапок\r\n(каждая подпапка содержит файлы для своей рубрики)"), folderBrowserDialog1.SelectedPath), MultilangGuiService.GetString("Ошибка"));
                return;
            }
            // Нет файлов
            if (allCount == 0)
            {
                MessageBox.Show(string.Format(MultilangGuiService.GetString("Папка '{0}' содержит \r\n{1} подпапок, но файлов в них нет"), folderBrowserDialog1.SelectedPath, allFiles.Count), MultilangGuiService.GetString("Ошибка"));
                return;
            }

            // Спросить
            if (MessageBox.Show(string.Format(MultilangGuiService.GetString("Загрузить {0} файлов для {1} папок-рубрик?"),
                allCount, allFiles.Count), MultilangGuiService.GetString("Обучение"), MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return;

            // Пошла строгая отчётность
            GuiHelper.WaitBegin(MultilangGuiService.GetString("Загрузка из ") + System.IO.Path.GetFileName(folderBrowserDialog1.SelectedPath), true);

            int n = 0;
            bool cancelled = false;
            long sumLength = 0;
            // Идём, как по списку
            foreach (KeyValuePair<string, List<string>> pair in allFiles)
            {
                if (cancelled) break;
                // The rubric name is the subfolder's own name, the last segment of its path.
                string rubric = System.IO.Path.GetFileName(pair.Key);
                foreach (string file in pair.Value)
                {
                    // Progress is computed before n is incremented, with integer division: for n =
                    // 50 and allCount = 200 it shows 25% and the label "51 of 200".
                    if (!GuiHelper.WaitPercent((n * 100) / allCount, string.Format("{0} of {1}: {2}", n + 1, allCount, System.IO.Path.GetFileName(file))))
                    {
                        cancelled = true;
                        break;
                    }
                    n++;
                    // Same 4096-step forced collection as the CSV loader, counted per file
                    // including files that later prove empty.
                    if ((n & 4095) == 0) GC.Collect();
                    try
                    {
                        string text = TextHelper.ExtractText(file, null, true);
                        // Files yielding no text are skipped without error and add nothing to
                        // sumLength.
                        if (string.IsNullOrEmpty(text)) continue;
                        sumLength += text.Length;
                        Program.Engine.AddText(rubric, text);
                    }
                    catch (Exception ex)
                    {
                        // Only Yes aborts the whole load; No or Cancel skip the failing file and
                        // continue with the next.
                        if (MessageBox.Show(string.Format(MultilangGuiService.GetString("Ошибка: {0}\r\nПрервать процесс?"),
                            ex.Message), MultilangGuiService.GetString("Ошибка"), MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                        {
                            cancelled = true;
                            break;
                        }
                    }
                }
            }
            GuiHelper.WaitEnd();

            // As with CSV, the index is rebuilt only when some text was actually added.
            if (sumLength > 0)
            {
                GuiHelper.WaitBegin(MultilangGuiService.GetString("Перестройка индекса"), false);
                Program.Engine.Commit();
                GuiHelper.WaitEnd();
            }

            UpdateAll();

            // The file count shown is allCount, the number found before loading, while the length
            // is sumLength, the text actually added.
            MessageBox.Show(string.Format(MultilangGuiService.GetString("Для {0} рубрик Загружено {1} файлов\r\n общей длины {2} знаков"), allFiles.Count, allCount, sumLength));
        }

        /// <summary>
        /// Handles Modified from both termsControl1 and bigramsControl1; exceptions from saving the
        /// config are caught and dropped without a message.
        /// </summary>
        private void termsControl1_Modified(object sender, EventArgs e)
        {
            try
            {
                Program.Engine.Config.Save();
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Устанавливаем подсказки
        /// </summary>
        private void SetTooltips()
        {
            // Загрузка файла
            string s = MultilangGuiService.GetString(@"Добавить из CSV-файла - это просто текстовой файл,\r\nв котором строки содержат имя рубрики, затем\r\nточка с запятой, затем текст в одну строку.\r\nРубрики могут повторяться.");
            // The key is a verbatim string, so it holds the two-character sequences \r and \n;
            // these replacements turn them into real line breaks, and translations can use the
            // same sequences.
            s = s.Replace("\\r", "\r");
            s = s.Replace("\\n", "\n");
            this.tsbAddCsv.ToolTipText = s;

            // Загрузка папки
            s = MultilangGuiService.GetString(@"Указать папку, в подпапках у которых лежат\r\nфайлы с текстами (формат файлов любой).\r\nКаждая подпапка соответствует своей рубрике,\r\nназвание которой берётся из названия папки.\r\nИерархия не поддержана - берётся только\r\nпервый уровень папок.");
            // Same escape-to-line-break conversion for the folder button's tooltip text.
            s = s.Replace("\\r", "\r");
            s = s.Replace("\\n", "\n");
            this.tsbAddFolders.ToolTipText = s;
        }
    }
}
