/*
 * AddressRepository keeps a tab-separated file of address elements to which records are only ever
 * appended. The constructor loads the existing lines, Add turns a parsed address into records
 * chained by parent key and skips keys already present, and Commit appends only the records added
 * since the last write. Callers must call Commit after Add, or the new records exist in memory
 * only. RepControl shows the shared static Rep as a tree by linking each record to its parent key,
 * and lets the user open or create a file whose path is saved in settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Dratalix.Address.Gui
{
    /// <summary>
    /// Адрессарий: файл с элементами адресов (строка на элемент: ключ, ключ родителя, уровень, текст, GUID ГАР)
    /// </summary>
    public class AddressRepository
    {
        public readonly string FileName;
        List<string[]> m_Items = new List<string[]>();
        /// <summary>
        /// Holds every key seen so far, both loaded and added, so that each key appears at most
        /// once.
        /// </summary>
        HashSet<string> m_Keys = new HashSet<string>();
        /// <summary>
        /// Lines waiting for the next Commit.
        /// </summary>
        List<string> m_New = new List<string>();

        public AddressRepository(string fileName)
        {
            this.FileName = fileName;
            // A missing file gives an empty repository; the file is created by the first Commit.
            if (File.Exists(fileName))
                foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
                    this._add(line.Split('\t'));
        }

        /// <summary>
        /// Элементы: ключ, ключ родителя, уровень, текст, GUID
        /// </summary>
        public List<string[]> Items
        {
            get { return this.m_Items; }
        }

        bool _add(string[] it)
        {
            // Lines with fewer than five fields are ignored, and for a repeated key the first
            // record wins.
            if (it.Length < 5 || !this.m_Keys.Add(it[0]))
                return false;
            this.m_Items.Add(it);
            return true;
        }

        /// <summary>
        /// Добавить элементы адреса; возвращает количество новых
        /// </summary>
        public int Add(TextAddress ta)
        {
            int res = 0;
            string parent = "";
            foreach (AddrObject it in ta.Items)
            {
                // An item matched to GAR uses the GAR text and GUID as its key. Otherwise the key
                // is the parent key plus "/" plus the upper-case text, so the same unmatched name
                // under different parents gets different keys.
                string text = it.Gars.Count > 0 ? it.Gars[0].ToString() : it.ToString();
                string key = it.Gars.Count > 0 ? it.Gars[0].Guid : string.Format("{0}/{1}", parent, text.ToUpper());
                string[] rec = new string[] { key, parent, AddressHelper.GetAddrLevelString(it.Level), text, it.Gars.Count > 0 ? it.Gars[0].Guid : "" };
                if (this._add(rec))
                {
                    this.m_New.Add(string.Join("\t", rec));
                    res++;
                }
                // The parent moves on even when the record already existed, so the child records
                // still link to it.
                parent = key;
            }
            return res;
        }

        /// <summary>
        /// Записать добавленное в файл
        /// </summary>
        public void Commit()
        {
            if (this.m_New.Count == 0)
                return;
            // Records are written as UTF-8 without a byte order mark, one per line, which is the
            // format the constructor reads back.
            File.AppendAllText(this.FileName, string.Join("\n", this.m_New.ToArray()) + "\n", new UTF8Encoding(false));
            // Clearing prevents a second Commit from appending the same lines again.
            this.m_New.Clear();
        }
    }

    /// <summary>
    /// Просмотр адрессария
    /// </summary>
    public class RepControl : UserControl
    {
        /// <summary>
        /// Открытый адрессарий (или null)
        /// </summary>
        public static AddressRepository Rep;

        ToolStrip m_Tools = new ToolStrip();
        ToolStripLabel m_Info = new ToolStripLabel();
        TreeView m_Tree = new TreeView();

        public RepControl()
        {
            this.m_Tree.Dock = DockStyle.Fill;
            this.m_Tools.Items.Add("Открыть", null, this._openClick).ToolTipText = "Открыть или создать файл адрессария";
            this.m_Tools.Items.Add(this.m_Info);
            this.Controls.Add(this.m_Tree);
            this.Controls.Add(this.m_Tools);
            // The repository is loaded once into the static Rep shared by all instances, and only
            // if the saved file exists.
            if (Rep == null && File.Exists(Properties.Settings.Default.RepPath ?? ""))
                Rep = new AddressRepository(Properties.Settings.Default.RepPath);
            this.RefreshList();
        }

        void _openClick(object sender, EventArgs e)
        {
            // A save dialog with no overwrite prompt lets the user pick either a new file or an
            // existing one, and an existing file is loaded, not overwritten.
            using (SaveFileDialog dlg = new SaveFileDialog() { Filter = "Адрессарий|*.txt", OverwritePrompt = false, FileName = Properties.Settings.Default.RepPath ?? "" })
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                Rep = new AddressRepository(dlg.FileName);
                Properties.Settings.Default.RepPath = dlg.FileName;
                Properties.Settings.Default.Save();
            }
            this.RefreshList();
        }

        /// <summary>
        /// Перечитать дерево адрессария
        /// </summary>
        public void RefreshList()
        {
            this.m_Tree.BeginUpdate();
            this.m_Tree.Nodes.Clear();
            Dictionary<string, TreeNode> nodes = new Dictionary<string, TreeNode>();
            // Records are read in file order, so a record nests under its parent only if the
            // parent came earlier; otherwise it becomes a root node.
            foreach (string[] it in Rep == null ? new List<string[]>() : Rep.Items)
            {
                TreeNode tn = new TreeNode(string.Format("{0}: {1}", it[2], it[3])) { ToolTipText = it[4] };
                // The GAR GUID is shown as the tooltip and is empty for unmatched elements.
                TreeNode par;
                (nodes.TryGetValue(it[1], out par) ? par.Nodes : this.m_Tree.Nodes).Add(tn);
                nodes[it[0]] = tn;
            }
            this.m_Tree.ExpandAll();
            this.m_Tree.EndUpdate();
            this.m_Info.Text = Rep == null ? "Адрессарий не открыт" : string.Format("{0}: {1} элементов", Rep.FileName, Rep.Items.Count);
        }
    }
}
