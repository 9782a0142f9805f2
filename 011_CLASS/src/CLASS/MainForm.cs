using System;
using System.IO;
using System.Windows.Forms;

namespace CLASS
{
    /// <summary>
    /// Главное окно: экраны программы над одним классификатором
    /// </summary>
    public class MainForm : Form
    {
        ToolStripLabel m_Index = new ToolStripLabel();
        TabControl m_Tabs = new TabControl { Dock = DockStyle.Fill, Enabled = false };
        IndexControl m_IndexControl = new IndexControl { Dock = DockStyle.Fill };
        SecIndexControl m_SecIndexControl = new SecIndexControl { Dock = DockStyle.Fill };
        ClassManyControl m_ClassMany = new ClassManyControl { Dock = DockStyle.Fill };
        PropertyGrid m_Config = new PropertyGrid { Dock = DockStyle.Fill };
        FolderBrowserDialog m_Folder = new FolderBrowserDialog { Description = "Папка индекса" };

        public MainForm(string indexPath)
        {
            this.Text = GuiHelper.ProgramName + " " + EngineService.Version;
            this.Size = new System.Drawing.Size(1250, 850);
            ToolStrip ts = new ToolStrip();
            ts.Items.Add("Открыть индекс", null, (s, e) => this._openIndex());
            ts.Items.Add(this.m_Index);
            this._addTab("Обучение", this.m_IndexControl);
            this._addTab("Вторичный индекс", this.m_SecIndexControl);
            this._addTab("Тестирование", this.m_ClassMany);
            this._addTab("Настройки", this.m_Config);
            // Вторичный индекс показывает рубрики, обученные на первой вкладке
            this.m_Tabs.SelectedIndexChanged += (s, e) => { if (this.m_Tabs.SelectedIndex == 1) this.m_SecIndexControl.UpdateAll(); };
            // Изменённые настройки сразу сохраняются в индексе
            this.m_Config.PropertyValueChanged += (s, e) => Program.Engine.Config.Save();
            this.Controls.Add(this.m_Tabs);
            this.Controls.Add(ts);
            if (!string.IsNullOrEmpty(indexPath) && Directory.Exists(indexPath))
                this.Load += (s, e) => this.OpenIndex(indexPath);
        }

        void _addTab(string title, Control ctrl)
        {
            TabPage page = new TabPage(title);
            page.Controls.Add(ctrl);
            this.m_Tabs.TabPages.Add(page);
        }

        void _openIndex()
        {
            if (Directory.Exists(Properties.Settings.Default.LastIndex ?? ""))
                this.m_Folder.SelectedPath = Properties.Settings.Default.LastIndex;
            if (this.m_Folder.ShowDialog() == DialogResult.OK)
                this.OpenIndex(this.m_Folder.SelectedPath);
        }

        /// <summary>
        /// Открыть индекс (папка создаётся, если её нет)
        /// </summary>
        public void OpenIndex(string path)
        {
            try
            {
                if (Program.Engine != null)
                    Program.Engine.Dispose();
                Program.Engine = null;
                IClassificator eng = EngineService.CreateClassificator();
                eng.Open(path);
                Program.Engine = eng;
            }
            catch (Exception ex)
            {
                this.m_Tabs.Enabled = false;
                this.m_Index.Text = "";
                MessageBox.Show(ex.Message);
                return;
            }
            Properties.Settings.Default.LastIndex = path;
            Properties.Settings.Default.Save();
            this.m_Index.Text = path;
            this.m_Tabs.Enabled = true;
            this.m_Config.SelectedObject = Program.Engine.Config;
            this.m_IndexControl.UpdateAll();
            this.m_SecIndexControl.UpdateAll();
        }
    }
}
