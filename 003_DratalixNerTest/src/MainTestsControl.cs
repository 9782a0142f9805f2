/*
 * Keeps a session-long list of root test trees, each opened from XML files or created empty, and
 * lets the user edit, run and save them. The tree control owns the selection. Selection changes go
 * from the tree to the editor, and edits go from the editor into the IsChanged flag and then into
 * the button states. Running collects tests children-first with _getTests and runs them in
 * _runTests, which pumps messages between tests so the Stop button can set b_Stop. MainFormClosing
 * gives the host form a chance to save unsaved roots or to cancel closing.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;

using Dratalix.Morph;
using Dratalix.Ner;
using Dratalix.Ner.Testing;
using Dratalix.Semantic.Utils;
using Dratalix.Ner.Test.GUI;
using Dratalix.Util;

namespace Dratalix.Ner.Test
{
    using Test = Dratalix.Ner.Testing.Test;

    public partial class MainTestsControl : UserControl
    {
        string DataDir;
        string DocDir;

        /// <summary>
        /// Holds every root opened or created in this session; nothing here removes one.
        /// RefreshInfo hands this list to the tree control, and MainFormClosing scans it for
        /// unsaved roots.
        /// </summary>
        List<RootTest> AllTests = new List<RootTest>();

        public MainTestsControl()
        {
            InitializeComponent();
            if (this.DesignMode)
                return;
            // With no roots loaded and nothing selected, this leaves save, add, remove, run and
            // run-current all disabled, so only open, new and update remain usable.
            this.UpdateControls();
            // A null setting becomes "", which Exists rejects. So an unset or vanished folder
            // falls back to the Tests folder under the application's base directory.
            if (System.IO.Directory.Exists(Properties.Settings.Default.InitialDir ?? ""))
                this.openFileDialog1.InitialDirectory = Properties.Settings.Default.InitialDir;
            else
                this.openFileDialog1.InitialDirectory = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests");
            if (System.IO.Directory.Exists(Properties.Settings.Default.InitialDocDir ?? ""))
                this.openFileDialog2.InitialDirectory = Properties.Settings.Default.InitialDocDir;

            // The stop button and progress bar are shown only while _runTests is looping.
            tsbStop.Visible = tsbProgress.Visible = false;
            DataDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            DocDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Doc");
        }

        /// <summary>
        /// Reads the tree control's selection each time instead of caching it, so every handler
        /// sees the tree's latest choice.
        /// </summary>
        Test CurrentTest
        {
            get { return this.testTreeControl1.CurrentTest; }
        }

        /// <summary>
        /// Save needs the current test's root to be flagged changed. Remove excludes roots because
        /// bRemoveTest_Click detaches through Parent. Run-all needs at least one loaded root.
        /// </summary>
        void UpdateControls()
        {
            this.bSave.Enabled = CurrentTest != null && CurrentTest.Root.IsChanged;
            this.bAddTest.Enabled = CurrentTest != null;
            this.bRemoveTest.Enabled = CurrentTest != null && !(CurrentTest is RootTest);
            this.bRun.Enabled = AllTests.Count > 0;
            this.bRunCurrent.Enabled = CurrentTest != null;
        }

        /// <summary>
        /// The fallback selection is read before TargetList is reassigned, so the test selected
        /// beforehand is the one that gets reselected after the tree is rebound.
        /// </summary>
        void RefreshInfo(Test curTest)
        {
            if (curTest == null)
                curTest = CurrentTest;
            this.testTreeControl1.TargetList = this.AllTests;
            if (curTest != null)
                this.testTreeControl1.CurrentTest = curTest;
        }

        private void bOpen_Click(object sender, EventArgs e)
        {
            // Reopens the dialog in the folder of the previously chosen file.
            if (!string.IsNullOrEmpty(this.openFileDialog1.FileName))
                this.openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(this.openFileDialog1.FileName);
            if (this.openFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            // Stores the folder of the first chosen file so that the next session's constructor
            // starts there.
            Properties.Settings.Default.InitialDir = System.IO.Path.GetDirectoryName(this.openFileDialog1.FileNames[0]);
            Properties.Settings.Default.Save();
            this.Cursor = Cursors.WaitCursor;
            try
            {
                RootTest first = null;
                foreach (string fn in this.openFileDialog1.FileNames)
                {
                    // Each file has its own try block. A file whose OpenFromFile throws is
                    // reported and never added, while one that fails later, during its run, stays
                    // in AllTests. Either way the remaining files still load.
                    try
                    {
                        RootTest root = new RootTest();
                        root.OpenFromFile(fn);
                        AllTests.Add(root);
                        List<Test> tests = new List<Test>();
                        // Each loaded tree is run right away, with children before their parents.
                        _getTests(root, tests);
                        _runTests(tests);
                        // The first root that loads becomes the selection. If none load, first
                        // stays null and RefreshInfo keeps the existing selection.
                        if (first == null)
                            first = root;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
                this.RefreshInfo(first);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            this.Cursor = Cursors.Default;
        }

        private void bNew_Click(object sender, EventArgs e)
        {
            // A new root has no source file, so its first save asks for a file name.
            RootTest root = new RootTest();
            AllTests.Add(root);
            this.RefreshInfo(root);
        }

        private void testTreeControl1_CurrentChanged(object sender, EventArgs e)
        {
            this.testControl1.TargetTest = this.testTreeControl1.CurrentTest;
            this.UpdateControls();
        }

        /// <summary>
        /// Only the first edit after a save sets the flag and refreshes the buttons. Later edits
        /// return early while the root is still flagged.
        /// </summary>
        private void testControl1_ContentChanged(object sender, EventArgs e)
        {
            if (CurrentTest == null)
                return;
            if (CurrentTest.Root.IsChanged)
                return;
            CurrentTest.IsChanged = true;
            this.UpdateControls();
        }


        private void testTreeControl1_ContentChanged(object sender, EventArgs e)
        {
            this.RefreshInfo(CurrentTest);
        }

        /// <summary>
        /// Saves the whole root that contains the current test. For an untitled root, cancelling
        /// the file dialog aborts before any editor changes are accepted.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
        {
            if (CurrentTest == null)
                return;
            string fileName = CurrentTest.Root.SourceFileName;
            if (fileName == null)
            {
                if (this.saveFileDialog1.ShowDialog() != DialogResult.OK)
                    return;
                fileName = this.saveFileDialog1.FileName;
            }
            try
            {
                // Pushes pending editor edits into the tree so they are included in the file.
                this.testControl1.AcceptChanges();
                CurrentTest.Root.Save(fileName);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            // Runs whether the save succeeded or failed, rebinding the editor and refreshing the
            // save button's state.
            this.testControl1.TargetTest = this.testTreeControl1.CurrentTest;
            this.UpdateControls();
        }

        private void bAddTest_Click(object sender, EventArgs e)
        {
            if (CurrentTest == null)
                return;
            // The new test becomes a child of the current selection and is then selected.
            Test test = new Test();
            CurrentTest.AddChild(test);
            this.RefreshInfo(test);
        }

        private void bRemoveTest_Click(object sender, EventArgs e)
        {
            if (this.CurrentTest == null || this.CurrentTest is RootTest)
                return;
            // Only Yes removes the test; No and Cancel both leave it in place.
            if (MessageBox.Show(string.Format("Удалить тест '{0}'?", this.CurrentTest.ToString()), "?", 
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                return;
            // The parent is captured before detaching and is selected afterwards.
            Test parent = this.CurrentTest.Parent;
            parent.RemoveChild(this.CurrentTest);
            this.RefreshInfo(parent);
        }

        /// <summary>
        /// Collects tests in post-order, children before parents. For example, root R with children
        /// A (which has child A1) and B gives A1, A, B, R.
        /// </summary>
        void _getTests(Test t, List<Test> res)
        {
            foreach (Test ch in t.Children)
                _getTests(ch, res);
            res.Add(t);
        }

        private void bRun_Click(object sender, EventArgs e)
        {
            // Accepts editor edits first so the run uses them, then gathers tests from every root
            // in AllTests order.
            this.testControl1.AcceptChanges();
            List<Test> tests = new List<Test>();
            foreach (RootTest rt in AllTests)
                _getTests(rt, tests);
            _runTests(tests);
        }

        /// <summary>
        /// Shows a progress bar whose maximum is the test count. Before each test, the value is set
        /// to the number already finished and messages are pumped so a Stop click can be handled.
        /// The flag is checked before each test, so a test in progress always finishes. For
        /// example, with 3 tests and Stop clicked during test 0, the click is handled at i=1, the
        /// loop breaks, and tests 1 and 2 are skipped.
        /// </summary>
        void _runTests(List<Test> tests)
        {
            this.Cursor = Cursors.WaitCursor;
            // Clears any stop left over from an earlier run.
            b_Stop = false;
            tsbStop.Visible = tsbProgress.Visible = true;
            tsbProgress.Value = 0;
            tsbProgress.Maximum = tests.Count;
            for (int i = 0; i < tests.Count; i++)
            {
                tsbProgress.Value = i;
                Application.DoEvents();
                if (b_Stop)
                    break;
                tests[i].Run(true, false);
            }
            tsbStop.Visible = tsbProgress.Visible = false;
            // Rebinds the tree with the same selection so the results of the run are shown.
            this.RefreshInfo(null);
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Runs the selected test together with its whole subtree.
        /// </summary>
        private void bRunCurrent_Click(object sender, EventArgs e)
        {
            if (CurrentTest == null)
                return;
            this.testControl1.AcceptChanges();
            List<Test> tests = new List<Test>();
            _getTests(CurrentTest, tests);
            _runTests(tests);    
        }

        private void bSaveInRep_Click(object sender, EventArgs e)
        {
            MessageBox.Show("ЭТА ВОЗМОЖНОСТЬ ОТКЛЮЧЕНА");
            this.testControl1.AcceptChanges();
        }

        /// <summary>
        /// Returns true to let the form close and false to keep it open. Yes saves each changed
        /// root in turn, prompting for untitled ones. A cancelled dialog or a save error stops the
        /// loop and returns false, keeping any saves already made. No closes without saving.
        /// </summary>
        public bool MainFormClosing()
        {
            // Moves edits still in the editor into the tree before the changed roots are
            // collected.
            this.testControl1.AcceptChanges();
            List<RootTest> changed = new List<RootTest>();
            foreach (RootTest ch in this.AllTests)
            {
                if (ch.IsChanged)
                    changed.Add(ch);
            }
            if (changed.Count == 0)
                return true;
            StringBuilder tmp = new StringBuilder();
            if (changed.Count == 1)
                tmp.AppendFormat("Изменения не сохранены для теста '{0}'.", changed[0].ToString());
            else
            {
                tmp.Append("Изменения не сохранены для тестов:");
                foreach (RootTest ch in changed)
                    tmp.AppendFormat("\r\n{0}", ch.ToString());
            }
            tmp.Append("\r\nСохранить изменения?");
            DialogResult res = MessageBox.Show(tmp.ToString(), "Выход", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (res == DialogResult.Cancel)
                return false;
            if (res != DialogResult.Yes)
                return true;
            foreach (RootTest ch in changed)
            {
                string fileName = ch.SourceFileName;
                if (fileName == null)
                {
                    if (this.saveFileDialog1.ShowDialog() != DialogResult.OK)
                        return false;
                    fileName = this.saveFileDialog1.FileName;
                }
                try
                {
                    ch.Save(fileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Set by tsbStop_Click and polled by _runTests between tests.
        /// </summary>
        bool b_Stop;

        private void tsbGenDoc_Click(object sender, EventArgs e)
        {
            DocGenDialog.Run(this.AllTests, this.CurrentTest == null ? null : this.CurrentTest.Root);
        }

        private void tsbDoc_Click(object sender, EventArgs e)
        {
            if (this.openFileDialog2.ShowDialog() != DialogResult.OK)
                return;
            Properties.Settings.Default.InitialDocDir = System.IO.Path.GetDirectoryName(this.openFileDialog2.FileNames[0]);
            Properties.Settings.Default.Save();
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = this.openFileDialog2.FileName;
                    p.Start();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void bNews_Click(object sender, EventArgs e)
        {
            try
            {
                string fil = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Data\News.txt");
                string news = TextHelper.ReadStringFromFile(fil, false);
                news = EditorDialog.Run(news, "Новости и сообщения");
                if (news == null)
                    return;
                TextHelper.WriteString1251ToFile(news, fil);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void bSettings_Click(object sender, EventArgs e)
        {
            SettingsDialog.GlobalInstance.ShowDialog();
        }

        private void tsbStop_Click(object sender, EventArgs e)
        {
            this.b_Stop = true;
        }

        /// <summary>
        /// Resolves a data file five directories above the application's base directory. If it is
        /// missing, the handler reports this and stops. Otherwise it loads the file's bytes into
        /// DerivateService. Errors are shown, and the cursor is reset after both success and
        /// failure.
        /// </summary>
        private void tsbUpdateDerivates_Click(object sender, EventArgs e)
        {
            string fn = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\..\..\Public\TALSADEX.Explanatory\Internal\d_ru.dat"));
            if (!File.Exists(fn))
            {
                MessageBox.Show(string.Format("Файл {0} не найден", fn), "Ошибка");
                return;
            }
            try
            {
                this.Cursor= Cursors.WaitCursor;
                byte[] dat = File.ReadAllBytes(fn);
                DerivateService.LoadDictionaryRu(dat);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            this.Cursor = Cursors.Default;
        }
    }
}
