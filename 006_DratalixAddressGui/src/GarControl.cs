/*
 * A WinForms user control that browses a GAR address index as a tree that loads lazily, with a
 * search panel on the left and a text pane showing details. RefreshAll fills the top level from
 * AddressService. The first time a node is expanded, its "?" placeholder child is swapped for the
 * real children. Selecting a node writes that object and its ancestors into the text pane.
 * GotoObject connects the search panel to the tree: it rebuilds the parent chain and expands down
 * that chain. Toolbar handlers switch the data source, export CSV, set a default object and reload
 * an object; the handlers that change data raise DbChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using Dratalix.Address;
using Dratalix.Address.Gui.Gui;

namespace Dratalix.Address.Gui
{
    /// <summary>
    /// Each tree node's Tag holds its GarObject. Only unexpanded nodes carry a Tag-less "?" child,
    /// and BeforeExpand uses it as a marker that the children are not loaded yet.
    /// </summary>
    public class GarControl : UserControl
    {
        /// <summary>
        /// Maps an image Id from AddressHelper.Images to that image's index in imageList1. The node
        /// setters use it to turn an object's level into an icon index.
        /// </summary>
        Dictionary<string, int> m_ImgMap = new Dictionary<string, int>();

        public GarControl()
        {
            this.InitializeComponent();
            
            if(this.DesignMode) return;

            // The toolbar substring-search box, its button and its label are hidden. The search
            // panel in splitMain.Panel1 is shown instead.
            this.tsbSearch.Visible = false;
            this.tsbNext.Visible = false;
            this.toolStripLabel1.Visible = false;
            this.splitMain.Panel1Collapsed = false;

            // Images whose Image is null are decoded from their Content bytes, and the Bitmap is
            // stored back on the wrapper, so later reads can reuse it.
            foreach(ImageWrapper iw in AddressHelper.Images) 
            {
                if(iw.Image == null && iw.Content != null) 
                {
                    // If the bytes fail to decode, the exception is swallowed and the wrapper's
                    // Image stays null. The next check then skips that entry, so it gets no icon
                    // index.
                    try 
                    {
                        using(MemoryStream ms = new MemoryStream(iw.Content)) 
                        {
                            iw.Image = new Bitmap(ms);
                        }
                    }
                    catch(Exception) 
                    {
                    }
                }
                // Every decoded image is appended to imageList1 after the designer's images. If an
                // Id repeats, the map keeps the index of the first image with that Id, and later
                // copies are added to the list but never referenced.
                if(iw.Image != null) 
                {
                    this.imageList1.Images.Add(iw.Image as Bitmap);
                    if(!m_ImgMap.ContainsKey(iw.Id)) m_ImgMap.Add(iw.Id, this.imageList1.Images.Count-1);
                }
            }
        }

        /// <summary>
        /// Asks for the index folder, saves it to settings, points AddressService at it and
        /// rebuilds the tree. The dialog opens at the saved folder only if that folder still
        /// exists; the `?? ""` keeps Directory.Exists from receiving null.
        /// </summary>
        private void tsbOpen_Click(object sender, EventArgs e)
        {
            if(System.IO.Directory.Exists(Dratalix.Address.Gui.Properties.Settings.Default.GarPath??"")) 
            {
                this.folderBrowserDialog1.SelectedPath = Dratalix.Address.Gui.Properties.Settings.Default.GarPath;
            }
            // Cancelling the dialog leaves the settings, the index path and the tree unchanged,
            // and DbChanged is not raised.
            if(this.folderBrowserDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            Dratalix.Address.Gui.Properties.Settings.Default.GarPath = this.folderBrowserDialog1.SelectedPath;
            Dratalix.Address.Gui.Properties.Settings.Default.Save();
            this.Cursor = Cursors.WaitCursor;
            // The index path must be set before RefreshAll, because RefreshAll reads its top-level
            // objects from whatever AddressService is now using.
            Dratalix.Address.AddressService.SetGarIndexPath(Dratalix.Address.Gui.Properties.Settings.Default.GarPath);

            this.RefreshAll();
            this.Cursor = Cursors.Default;
            // DbChanged is raised after the tree is rebuilt, so a subscriber sees the new data
            // source.
            if(this.DbChanged != null) 
                this.DbChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised after opening an index, after switching to the server and after setting the
        /// default object. It is not raised after a reload or an export.
        /// </summary>
        public event EventHandler DbChanged;

        /// <summary>
        /// Clears the tree and the detail pane, adds one node per top-level object (parent id
        /// null), sorts them, and re-initialises the search panel. BeginUpdate and EndUpdate hold
        /// back repainting while the nodes are added.
        /// </summary>
        public void RefreshAll()
        {
            this.treeView1.BeginUpdate();
            this.treeView1.Nodes.Clear();
            this.richTextBox1.Text = "";
            // A null list leaves the tree empty, but the search panel is still re-initialised
            // below.
            List<Dratalix.Address.GarObject> list = Dratalix.Address.AddressService.GetChildrenObjects(null, false);
            if(list != null) 
            {
                foreach(Dratalix.Address.GarObject ta in list) 
                {
                    this._addAreaNode(ta, this.treeView1.Nodes);
                }
                this.treeView1.Sort();
            }
            this.treeView1.EndUpdate();
            this.garSearchControl1.Init();
        }

        /// <summary>
        /// Builds an area node's label from all of its names joined by " / ", then the first type,
        /// then the second type in parentheses, then the child count. Example: Names ["A","B"],
        /// Types ["t1","t2"], ChildrenCount 5 gives "A / B, t1 (ранее: t2) [5]". The code reads aa
        /// without a null check, so ao.Attrs must be AreaAttributes.
        /// </summary>
        void _setAreaNode(Dratalix.Address.GarObject ao, TreeNode tn)
        {
            StringBuilder tmp = new StringBuilder();
            Dratalix.Address.AreaAttributes aa = ao.Attrs as Dratalix.Address.AreaAttributes;
            for(int i = 0; i < aa.Names.Count; i++) 
            {
                if(i > 0) tmp.Append(" / ");
                tmp.Append(aa.Names[i]);
            }
            if(aa.Types.Count > 0) 
            {
                tmp.AppendFormat(", {0}", aa.Types[0]);
                if(aa.Types.Count > 1) tmp.AppendFormat(" (ранее: {0})", aa.Types[1]);
            }
            // A node with children gets one "?" child so the tree shows an expand sign. It gets
            // one only when the node has no children yet, which keeps nodes that are already
            // loaded from gaining a stray placeholder.
            if(ao.ChildrenCount > 0) 
            {
                tmp.AppendFormat(" [{0}]", ao.ChildrenCount);
                if(tn.Nodes.Count == 0) 
                {
                    tn.Nodes.Add("?");
                    tn.Collapse();
                }
            }
            tn.Text = tmp.ToString();
            int igi = 0;
            // If the level has no image, or its Id is not in the map, igi stays 0, the first image
            // in imageList1, which the designer keys as unknown.png. The `?? ""` avoids a null
            // dictionary key.
            this.m_ImgMap.TryGetValue(AddressHelper.GetGarLevelImageName(ao.Level) ?? "", out igi);
            tn.ImageIndex = tn.SelectedImageIndex = igi;
            // The state icon comes from imageList2, the tree's StateImageList. Submerged takes
            // index 1 and demolished takes index 2; only an object with neither status but Expired
            // takes index 0. -1 shows no state icon.
            if(ao.Status == Dratalix.Address.GarStatus.Submerged) 
                tn.StateImageIndex = 1;
            else if(ao.Status == Dratalix.Address.GarStatus.Demolished) 
                tn.StateImageIndex = 2;
            else if(ao.Expired) 
                tn.StateImageIndex = 0;
            else 
                tn.StateImageIndex = -1;
            tn.Tag = ao;
        }

        /// <summary>
        /// Labels a house with its ToString text plus the child count in brackets. It adds the same
        /// "?" placeholder and applies the same icon and state rules as area nodes.
        /// </summary>
        void _setHouseNode(Dratalix.Address.GarObject ho, TreeNode tn)
        {
            tn.Text = ho.ToString();
            if(ho.ChildrenCount > 0) 
            {
                tn.Text = string.Format("{0} [{1}]", tn.Text, ho.ChildrenCount);
                if(tn.Nodes.Count == 0) 
                {
                    tn.Nodes.Add("?");
                    tn.Collapse();
                }
            }
            tn.Tag = ho;
            int igi = 0;
            this.m_ImgMap.TryGetValue(AddressHelper.GetGarLevelImageName(ho.Level)??"", out igi);
            tn.ImageIndex = tn.SelectedImageIndex = igi;
            if(ho.Status == Dratalix.Address.GarStatus.Submerged) 
                tn.StateImageIndex = 1;
            else if(ho.Status == Dratalix.Address.GarStatus.Demolished) 
                tn.StateImageIndex = 2;
            else if(ho.Expired) 
                tn.StateImageIndex = 0;
            else 
                tn.StateImageIndex = -1;
        }

        /// <summary>
        /// Labels a room the same way as a house. Only submerged and expired objects get a state
        /// icon here; any other status shows none.
        /// </summary>
        void _setRoomNode(Dratalix.Address.GarObject ho, TreeNode tn)
        {
            tn.Text = ho.ToString();
            if(ho.ChildrenCount > 0) 
            {
                tn.Text = string.Format("{0} [{1}]", tn.Text, ho.ChildrenCount);
                if(tn.Nodes.Count == 0) 
                {
                    tn.Nodes.Add("?");
                    tn.Collapse();
                }
            }
            tn.Tag = ho;
            int igi = 0;
            this.m_ImgMap.TryGetValue(AddressHelper.GetGarLevelImageName(ho.Level)??"", out igi);
            tn.ImageIndex = tn.SelectedImageIndex = igi;
            if(ho.Status == Dratalix.Address.GarStatus.Submerged) 
                tn.StateImageIndex = 1;
            else if(ho.Expired) 
                tn.StateImageIndex = 0;
            else 
                tn.StateImageIndex = -1;
        }

        /// <summary>
        /// Creates a node, fills it as an area, and appends it to the given collection. RefreshAll
        /// uses it for the top level.
        /// </summary>
        TreeNode _addAreaNode(Dratalix.Address.GarObject ao, TreeNodeCollection nodes)
        {
            TreeNode tn = new TreeNode();
            _setAreaNode(ao, tn);
            nodes.Add(tn);
            return tn;
        }

        /// <summary>
        /// The search panel's selection is mirrored into the tree. A null current object is
        /// ignored.
        /// </summary>
        private void garSearchControl1_CurrentChanged(object sender, EventArgs e)
        {
            Dratalix.Address.GarObject cur = this.garSearchControl1.Current;
            if(cur == null) return;
            this.GotoObject(cur);
        }

        /// <summary>
        /// Selects cur in the tree. It first collects the ancestors along the first parent id up to
        /// the root; for region &gt; city &gt; street, path becomes [region, city, street]. It then
        /// finds the top-level node whose Aoguid matches path[0] and, for each next level, expands
        /// the node and looks for the child with the matching Aoguid.
        /// </summary>
        public void GotoObject(Dratalix.Address.GarObject cur)
        {
            List<Dratalix.Address.GarObject> path = new List<Dratalix.Address.GarObject>();
            Dratalix.Address.GarObject o = cur;
            while(o != null) 
            {
                // Inserting at index 0 makes path run from the root down to cur.
                path.Insert(0, o);
                o = Dratalix.Address.AddressService.GetObject(o.ParentIds.Count == 0 ? null : o.ParentIds[0]);
            }
            // While m_Ignore is set, AfterSelect skips the detail rebuild that each SelectedNode
            // change and expansion could trigger. The detail pane is refreshed once at the end.
            this.m_Ignore = 1;
            TreeNode node = null;
            foreach(TreeNode tn in this.treeView1.Nodes) 
            {
                if((tn.Tag is Dratalix.Address.GarObject) && (tn.Tag as Dratalix.Address.GarObject).GetParamValue(Dratalix.Address.GarParam.Aoguid) == path[0].GetParamValue(Dratalix.Address.GarParam.Aoguid)) 
                {
                    node = tn;
                    break;
                }
            }
            if(node != null) 
            {
                // Expand() runs BeforeExpand, which loads the children. The search below depends
                // on those child nodes being present.
                node.Expand();
                for(int i = 1; i < path.Count; i++) 
                {
                    Dratalix.Address.GarObject ppp = path[i];
                    TreeNode tn1 = null;
                    string g = ppp.GetParamValue(Dratalix.Address.GarParam.Aoguid);
                    foreach(TreeNode tn in node.Nodes) 
                    {
                        if((tn.Tag is Dratalix.Address.GarObject) && (tn.Tag as Dratalix.Address.GarObject).GetParamValue(Dratalix.Address.GarParam.Aoguid) == g) 
                        {
                            tn1 = tn;
                            break;
                        }
                    }
                    // If a level has no matching child, the walk stops there, and the deepest
                    // ancestor that was found gets selected.
                    if(tn1 == null) 
                        break;
                    node = tn1;
                    node.Expand();
                }
                this.treeView1.SelectedNode = node;
                this.treeView1.Focus();
            }
            // The counter is reset and AfterSelect is called once with null arguments, which it
            // does not read. If the root was not found, the pane shows the node that was already
            // selected.
            this.m_Ignore = 0;
            this.treeView1_AfterSelect(null, null);
        }

        /// <summary>
        /// Loads children on the first user or code expansion. A node counts as loaded when it has
        /// more than one child, or its only child carries a GarObject. Otherwise its single
        /// Tag-less "?" child is reused for the first new child and the rest are appended. Area
        /// nodes take area or house children; house and room nodes take children formatted as
        /// rooms.
        /// </summary>
        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if(e.Action != TreeViewAction.Expand) return;
            Dratalix.Address.GarObject ao = e.Node.Tag as Dratalix.Address.GarObject;
            if(ao == null) return;
            if((ao.Attrs as Dratalix.Address.AreaAttributes) != null) 
            {
                if(ao.ChildrenCount == 0) return;
                if(e.Node.Nodes.Count > 0) 
                {
                    // Returning here stops the children from being fetched again every time the
                    // node is expanded.
                    if((e.Node.Nodes.Count > 1 || (e.Node.Nodes[0].Tag as Dratalix.Address.GarObject) != null)) 
                        return;
                }
                // mem records whether a placeholder exists to overwrite. Reusing it avoids
                // removing and re-adding the first node while the update is held back.
                bool mem = e.Node.Nodes.Count > 0;
                this.treeView1.BeginUpdate();
                this.Cursor = Cursors.WaitCursor;
                List<Dratalix.Address.GarObject> list = Dratalix.Address.AddressService.GetChildrenObjects(ao.Id, false);
                if(list != null && list.Count > 0) 
                {
                    // Because of the reversal, the placeholder slot takes the service's last
                    // child, and the remaining children follow in reverse order.
                    list.Reverse();
                    foreach(Dratalix.Address.GarObject ta in list) 
                    {
                        TreeNode tn2;
                        if(mem) 
                        {
                            tn2 = e.Node.Nodes[0];
                            mem = false;
                        }
                        else e.Node.Nodes.Add(tn2 = new TreeNode());
                        // The child's Attrs type decides whether it is formatted as a sub-area or
                        // as a house.
                        if((ta.Attrs as Dratalix.Address.AreaAttributes) != null) 
                            this._setAreaNode(ta, tn2);
                        else if((ta.Attrs as Dratalix.Address.HouseAttributes) != null) 
                            this._setHouseNode(ta, tn2);
                    }
                }
                this.treeView1.EndUpdate();
                this.Cursor = Cursors.Default;
            }
            else if((ao.Attrs as Dratalix.Address.HouseAttributes) != null) 
            {
                if(ao.ChildrenCount == 0) return;
                if(e.Node.Nodes.Count > 0) 
                {
                    if((e.Node.Nodes.Count > 1 || (e.Node.Nodes[0].Tag as Dratalix.Address.GarObject) != null)) 
                        return;
                }
                this.treeView1.BeginUpdate();
                this.Cursor = Cursors.WaitCursor;
                List<Dratalix.Address.GarObject> list = Dratalix.Address.AddressService.GetChildrenObjects(ao.Id, false);
                if(list != null && list.Count > 0) 
                {
                    list.Reverse();
                    bool mem = e.Node.Nodes.Count > 0;
                    foreach(Dratalix.Address.GarObject ta in list) 
                    {
                        TreeNode tn2;
                        if(mem) 
                        {
                            tn2 = e.Node.Nodes[0];
                            mem = false;
                        }
                        else e.Node.Nodes.Add(tn2 = new TreeNode());
                        this._setRoomNode(ta, tn2);
                    }
                }
                this.treeView1.EndUpdate();
                this.Cursor = Cursors.Default;
            }
            else if((ao.Attrs as Dratalix.Address.RoomAttributes) != null) 
            {
                if(ao.ChildrenCount == 0) return;
                if(e.Node.Nodes.Count > 0) 
                {
                    if((e.Node.Nodes.Count > 1 || (e.Node.Nodes[0].Tag as Dratalix.Address.GarObject) != null)) 
                        return;
                }
                this.treeView1.BeginUpdate();
                this.Cursor = Cursors.WaitCursor;
                List<Dratalix.Address.GarObject> list = Dratalix.Address.AddressService.GetChildrenObjects(ao.Id, false);
                if(list != null && list.Count > 0) 
                {
                    list.Reverse();
                    bool mem = e.Node.Nodes.Count > 0;
                    foreach(Dratalix.Address.GarObject ta in list) 
                    {
                        TreeNode tn2;
                        if(mem) 
                        {
                            tn2 = e.Node.Nodes[0];
                            mem = false;
                        }
                        else e.Node.Nodes.Add(tn2 = new TreeNode());
                        this._setRoomNode(ta, tn2);
                    }
                }
                this.treeView1.EndUpdate();
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Non-zero while GotoObject moves the selection, telling AfterSelect to do nothing.
        /// </summary>
        int m_Ignore = 0;
        /// <summary>
        /// Writes the selected object's info, then the info of each ancestor along the first parent
        /// id, separated by "========". For each extra parent id it adds an "alternative hierarchy"
        /// header and only that parent's own info, not its chain. Nothing is written when nothing
        /// is selected or the Tag is not a GarObject.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if(this.m_Ignore > 0) return;
            this.richTextBox1.Text = "";
            if(this.treeView1.SelectedNode == null) return;
            Dratalix.Address.GarObject ao = this.treeView1.SelectedNode.Tag as Dratalix.Address.GarObject;
            if(ao == null) return;
            StringBuilder tmp = new StringBuilder();
            ao.OutInfo(tmp, true);
            if(ao.ParentIds.Count > 0) 
            {
                Dratalix.Address.GarObject par = Dratalix.Address.AddressService.GetObject(ao.ParentIds[0]);
                while(par != null)
                {
                    tmp.Append("\n========\n");
                    par.OutInfo(tmp, true);
                    // An object with no parent ids yields GetObject(null), and the loop stops when
                    // that returns null.
                    par = Dratalix.Address.AddressService.GetObject(par.ParentIds.Count == 0 ? null : par.ParentIds[0]);
                }

                if(ao.ParentIds.Count > 1) 
                {
                    for(int i = 1; i < ao.ParentIds.Count; i++) 
                    {
                        tmp.Append("\n======== Альтернативная иерархия =========\n");
                        Dratalix.Address.GarObject alt = Dratalix.Address.AddressService.GetObject(ao.ParentIds[i]);
                        if(alt != null) 
                            alt.OutInfo(tmp, true);
                    }
                }
            }
            this.richTextBox1.Text = tmp.ToString();
        }

        /// <summary>
        /// Searches the labels of nodes that are already loaded, without case, in tree pre-order.
        /// It starts just after the selection and wraps to the top if something was selected.
        /// Example: nodes [A,B,C] with B selected checks C, then A, B and C again. With no
        /// selection, start goes from -1 to 0 and makes a single pass.
        /// </summary>
        private void tsbNext_Click(object sender, EventArgs e)
        {
            string txt = this.tsbSearch.Text;
            if(string.IsNullOrEmpty(txt)) return;
            txt = txt.ToUpper();
            TreeNode tn0 = this.treeView1.SelectedNode;
            List<TreeNode> nodes = new List<TreeNode>();
            this._addNodes(nodes, this.treeView1.Nodes);
            int start = -1;
            if(tn0 != null) 
                start = nodes.IndexOf(this.treeView1.SelectedNode);
            start++;
            for(; start < nodes.Count; start++) 
            {
                if(nodes[start].Text.ToUpper().Contains(txt)) 
                {
                    this.treeView1.SelectedNode = nodes[start];
                    return;
                }
            }
            if(tn0 != null) 
            {
                start = 0;
                for(; start < nodes.Count; start++) 
                {
                    if(nodes[start].Text.ToUpper().Contains(txt)) 
                    {
                        this.treeView1.SelectedNode = nodes[start];
                        return;
                    }
                }
            }
            // The message shows the upper-cased search text, not the text as typed.
            MessageBox.Show(string.Format("Среди загруженных узлов подстрока '{0}' не найдена.", txt));
        }

        /// <summary>
        /// Flattens the loaded tree depth-first, each parent before its children. Placeholder "?"
        /// nodes are included, so their text can match too.
        /// </summary>
        void _addNodes(List<TreeNode> res, TreeNodeCollection nodes)
        {
            foreach(TreeNode tn in nodes) 
            {
                res.Add(tn);
                if(tn.Nodes.Count > 0) 
                    this._addNodes(res, tn.Nodes);
            }
        }

        private void toolStripButtonSearchGuid_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Exports every non-expired object under the top-level objects as "full path;guid;100"
        /// lines to a chosen CSV file, after asking whether to include houses and then rooms. A
        /// null statistic stops the export before the file dialog opens. The chosen file name is
        /// saved to settings before the questions, so it is kept even if the user then cancels.
        /// </summary>
        private void tsbGenCsv_Click(object sender, EventArgs e)
        {
            GarStatistic stat = Dratalix.Address.AddressService.GetGarStatistic();
            if(stat == null) return;
            if(System.IO.File.Exists(Dratalix.Address.Gui.Properties.Settings.Default.SaveScvFile??"")) 
            {
                this.saveFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(Dratalix.Address.Gui.Properties.Settings.Default.SaveScvFile);
                this.saveFileDialog1.FileName = Dratalix.Address.Gui.Properties.Settings.Default.SaveScvFile;
            }
            if(this.saveFileDialog1.ShowDialog() != DialogResult.OK) return;
            Dratalix.Address.Gui.Properties.Settings.Default.SaveScvFile = this.saveFileDialog1.FileName;
            Dratalix.Address.Gui.Properties.Settings.Default.Save();

            bool outHouses = true;
            bool outRooms = true;
            // The rooms question is asked only when houses are included and there are rooms.
            // Declining houses leaves outRooms true, but rooms are still never reached because
            // their parent houses are skipped.
            if(stat.HouseCount > 0) 
            {
                DialogResult res = MessageBox.Show(string.Format("Выводить {0} домов?", stat.HouseCount), "?", MessageBoxButtons.YesNoCancel);
                if(res == DialogResult.Cancel) return;
                if(res == DialogResult.No) outHouses = false;
                else if(stat.RoomCount > 0) 
                {
                    res = MessageBox.Show(string.Format("Выводить {0} помещений?", stat.RoomCount), "?", MessageBoxButtons.YesNoCancel);
                    if(res == DialogResult.Cancel) return;
                    if(res == DialogResult.No) outRooms = false;
                }
            }
            try 
            {
                this.Cursor = Cursors.WaitCursor;
                // Encoding.GetBytes writes no byte-order mark, so the file is plain UTF-8 bytes.
                // FileMode.Create overwrites an existing file.
                Encoding enc = Encoding.UTF8;
                int cou = 0;
                using(FileStream file = new FileStream(this.saveFileDialog1.FileName, FileMode.Create, FileAccess.Write)) 
                {
                    foreach(GarObject go in Dratalix.Address.AddressService.GetChildrenObjects(null, false)) 
                    {
                        cou += this._processGen(go, file, enc, outHouses, outRooms);
                    }
                }
                MessageBox.Show(string.Format("Записано {0} тестовых адресов в файл\r\n{1}", cou, this.saveFileDialog1.FileName));
            }
            catch(Exception ex) 
            {
                MessageBox.Show(ex.ToString());
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Writes one line for go and recurses into its allowed children, returning the number of
        /// lines written. An expired object returns 0, and its whole subtree is skipped. Example
        /// with both questions answered yes: an area with 2 houses of 3 rooms each gives 1 + 2 × (1
        /// + 3) = 9.
        /// </summary>
        int _processGen(Dratalix.Address.GarObject go, System.IO.Stream f, Encoding enc, bool outHouses, bool outRooms)
        {
            if(go.Expired) return 0;
            string str = string.Format("{0};{1};100\r\n", go.GetFullPath(" ", true, null), go.Guid);
            byte[] b = enc.GetBytes(str);
            f.Write(b, 0, b.Length);
            // When rooms are excluded, a house is a leaf, so its children are not fetched at all.
            if((go.Attrs as Dratalix.Address.HouseAttributes) != null && !outRooms) return 1;
            int cou = 1;
            List<Dratalix.Address.GarObject> list = Dratalix.Address.AddressService.GetChildrenObjects(go.Id, false);
            if(list != null) 
            {
                foreach(Dratalix.Address.GarObject ch in list) 
                {
                    if((ch.Attrs as Dratalix.Address.HouseAttributes) != null && !outHouses) continue;
                    if((ch.Attrs as Dratalix.Address.RoomAttributes) != null && !outRooms) continue;
                    cou += this._processGen(ch, f, enc, outHouses, outRooms);
                }
            }
            return cou;
        }

        /// <summary>
        /// CheckOnClick has already flipped Checked when this runs, so an unchecked button
        /// collapses the search panel.
        /// </summary>
        private void tsbSearchWindows_Click(object sender, EventArgs e)
        {
            this.splitMain.Panel1Collapsed = !this.tsbSearchWindows.Checked;
        }

        private void toolStripLabel1_Click(object sender, EventArgs e)
        {
        }

        private void tsbTest_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Tallies area objects recursively. stat counts "type;level;parent level" for the first
        /// type, and for the second type when there is one. stat2 counts "parent level;level".
        /// Example: a root area of type t at level 1 adds stat["t;1;"] and stat2[";1"]. Only area
        /// children are descended into.
        /// </summary>
        void _processTest(Dratalix.Address.GarObject go, Dictionary<string, int> stat, Dictionary<string, int> stat2, Dratalix.Address.GarObject par)
        {
            if(go == null) return;
            Dratalix.Address.AreaAttributes aa = go.Attrs as Dratalix.Address.AreaAttributes;
            if(aa == null) return;
            string it = string.Format("{0};{1};{2}", (aa.Types.Count == 0 ? "?" : aa.Types[0]), (go.Level).ToString(), (par == null ? "" : (par.Level).ToString()));
            if(!stat.ContainsKey(it)) stat.Add(it, 1);
            else stat[it]++;
            if(aa.Types.Count > 1) 
            {
                it = string.Format("{0};{1};{2}", aa.Types[1], (go.Level).ToString(), (par == null ? "" : (par.Level).ToString()));
                if(!stat.ContainsKey(it)) stat.Add(it, 1);
                else stat[it]++;
            }
            it = string.Format("{0};{1}", (par == null ? "" : (par.Level).ToString()), go.Level);
            if(!stat2.ContainsKey(it)) stat2.Add(it, 1);
            else stat2[it]++;

            List<Dratalix.Address.GarObject> list = Dratalix.Address.AddressService.GetChildrenObjects(go.Id, true);
            if(list != null) 
            {
                foreach(Dratalix.Address.GarObject ch in list) 
                {
                    if(ch.Attrs as Dratalix.Address.AreaAttributes != null) 
                        this._processTest(ch, stat, stat2, go);
                }
            }
        }

        /// <summary>
        /// Lets ServerForm switch the data source. Only when it returns true is the tree rebuilt
        /// and DbChanged raised.
        /// </summary>
        private void tsbServer_Click(object sender, EventArgs e)
        {
            if(!ServerForm.Process()) return;
            this.Cursor = Cursors.WaitCursor;
            this.RefreshAll();
            this.Cursor = Cursors.Default;
            if(this.DbChanged != null) 
                this.DbChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// After a Yes confirmation, stores the selected object in MainForm.DefObject and raises
        /// DbChanged. No or Cancel changes nothing.
        /// </summary>
        private void tsbSetCurrent_Click(object sender, EventArgs e)
        {
            if(this.treeView1.SelectedNode == null) return;
            Dratalix.Address.GarObject ao = this.treeView1.SelectedNode.Tag as Dratalix.Address.GarObject;
            if(ao == null) return;
            if(MessageBox.Show(string.Format("Сделать '{0}' объектом по умолчанию?", ao.ToString()), "Дефолтовый объект", MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return;
            MainForm.DefObject = ao;
            if(this.DbChanged != null) 
                this.DbChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reloads the selected object through GarHelper after a Yes confirmation. Only area
        /// objects are allowed. The result, or any exception, is reported in a message box.
        /// </summary>
        private void tsbReloadObj_Click(object sender, EventArgs e)
        {
            if(this.treeView1.SelectedNode == null) return;
            Dratalix.Address.GarObject ao = this.treeView1.SelectedNode.Tag as Dratalix.Address.GarObject;
            if(ao == null) return;
            if(ao.Attrs as Dratalix.Address.AreaAttributes == null) return;
            if(MessageBox.Show(string.Format("Перезагрузить объект\r\n{0}?", ao.ToString()), "Загрузка", MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return;
            try 
            {
                if(Dratalix.Address.Internal.GarHelper.ReloadObject(ao)) 
                    MessageBox.Show("Объект перезагружен");
                else MessageBox.Show("Ошибка перезагрузки объекта");
            }
            catch(Exception ex) 
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container, which owns both image lists, and then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null)) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and a nested split layout: the search panel sits beside a second
        /// split holding the tree and the detail pane. imageList1 supplies the tree icons and
        /// imageList2 the state icons. Panel2 of splitContainer2 is collapsed, so the detail pane
        /// fills the space next to the tree.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GarControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbOpen = new System.Windows.Forms.ToolStripButton();
            this.tsbServer = new System.Windows.Forms.ToolStripButton();
            this.tsbSearchWindows = new System.Windows.Forms.ToolStripButton();
            this.tsbSearch = new System.Windows.Forms.ToolStripTextBox();
            this.tsbNext = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tsbTest = new System.Windows.Forms.ToolStripButton();
            this.tsbGenCsv = new System.Windows.Forms.ToolStripButton();
            this.tsbSetCurrent = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.garSearchControl1 = new Dratalix.Address.Gui.Gui.GarSearchControl();
            this.tsbReloadObj = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbOpen,
            this.tsbServer,
            this.tsbSearchWindows,
            this.tsbSearch,
            this.tsbNext,
            this.toolStripLabel1,
            this.tsbTest,
            this.tsbGenCsv,
            this.tsbSetCurrent,
            this.tsbReloadObj});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1053, 28);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbOpen
            // 
            this.tsbOpen.Image = ((System.Drawing.Image)(resources.GetObject("tsbOpen.Image")));
            this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpen.Name = "tsbOpen";
            this.tsbOpen.Size = new System.Drawing.Size(173, 25);
            this.tsbOpen.Text = "Открыть индекс";
            this.tsbOpen.ToolTipText = "Открыть базу ГАР\r\n(находится в директории,\r\nформат - внутренний)";
            this.tsbOpen.Click += new System.EventHandler(this.tsbOpen_Click);
            // 
            // tsbServer
            // 
            this.tsbServer.Image = ((System.Drawing.Image)(resources.GetObject("tsbServer.Image")));
            this.tsbServer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbServer.Name = "tsbServer";
            this.tsbServer.Size = new System.Drawing.Size(93, 25);
            this.tsbServer.Text = "Сервер";
            this.tsbServer.ToolTipText = "Вместо локального индекса \r\nработать через сервер";
            this.tsbServer.Click += new System.EventHandler(this.tsbServer_Click);
            // 
            // tsbSearchWindows
            // 
            this.tsbSearchWindows.Checked = true;
            this.tsbSearchWindows.CheckOnClick = true;
            this.tsbSearchWindows.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbSearchWindows.Image = ((System.Drawing.Image)(resources.GetObject("tsbSearchWindows.Image")));
            this.tsbSearchWindows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSearchWindows.Name = "tsbSearchWindows";
            this.tsbSearchWindows.Size = new System.Drawing.Size(142, 25);
            this.tsbSearchWindows.Text = "Окно поиска";
            this.tsbSearchWindows.Click += new System.EventHandler(this.tsbSearchWindows_Click);
            // 
            // tsbSearch
            // 
            this.tsbSearch.Font = new System.Drawing.Font("Tahoma", 10F);
            this.tsbSearch.Name = "tsbSearch";
            this.tsbSearch.Size = new System.Drawing.Size(150, 28);
            // 
            // tsbNext
            // 
            this.tsbNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbNext.Image = ((System.Drawing.Image)(resources.GetObject("tsbNext.Image")));
            this.tsbNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbNext.Name = "tsbNext";
            this.tsbNext.Size = new System.Drawing.Size(23, 25);
            this.tsbNext.Text = "Искать";
            this.tsbNext.ToolTipText = "Искать среди открытых узлов по подстроке";
            this.tsbNext.Click += new System.EventHandler(this.tsbNext_Click);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(62, 25);
            this.toolStripLabel1.Text = "поиск";
            this.toolStripLabel1.ToolTipText = "Поиск среди загруженных узлов.\r\nУзлы подгружаются только при распахивании\r\nродительского узла. Поиск по подстроке\r\nосуществляется только по загруженным узлам.";
            this.toolStripLabel1.Click += new System.EventHandler(this.toolStripLabel1_Click);
            // 
            // tsbTest
            // 
            this.tsbTest.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbTest.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbTest.Image = ((System.Drawing.Image)(resources.GetObject("tsbTest.Image")));
            this.tsbTest.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbTest.Name = "tsbTest";
            this.tsbTest.Size = new System.Drawing.Size(23, 25);
            this.tsbTest.Text = "toolStripButton1";
            this.tsbTest.Click += new System.EventHandler(this.tsbTest_Click);
            // 
            // tsbGenCsv
            // 
            this.tsbGenCsv.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbGenCsv.Image = ((System.Drawing.Image)(resources.GetObject("tsbGenCsv.Image")));
            this.tsbGenCsv.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbGenCsv.Name = "tsbGenCsv";
            this.tsbGenCsv.Size = new System.Drawing.Size(155, 25);
            this.tsbGenCsv.Text = "Экспорт в CSV";
            this.tsbGenCsv.Click += new System.EventHandler(this.tsbGenCsv_Click);
            // 
            // tsbSetCurrent
            // 
            this.tsbSetCurrent.Image = ((System.Drawing.Image)(resources.GetObject("tsbSetCurrent.Image")));
            this.tsbSetCurrent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSetCurrent.Name = "tsbSetCurrent";
            this.tsbSetCurrent.Size = new System.Drawing.Size(145, 25);
            this.tsbSetCurrent.Text = "Дефолтовый";
            this.tsbSetCurrent.ToolTipText = "Сделать текущий объект дефолтовым.";
            this.tsbSetCurrent.Click += new System.EventHandler(this.tsbSetCurrent_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(698, 516);
            this.splitContainer1.SplitterDistance = 471;
            this.splitContainer1.TabIndex = 1;
            // 
            // treeView1
            // 
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.HideSelection = false;
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new System.Drawing.Size(471, 516);
            this.treeView1.StateImageList = this.imageList2;
            this.treeView1.TabIndex = 0;
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "unknown.png");
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "flash.png");
            this.imageList2.Images.SetKeyName(1, "forbidden.png");
            this.imageList2.Images.SetKeyName(2, "warning.png");
            this.imageList2.Images.SetKeyName(3, "ghost.png");
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.richTextBox1);
            this.splitContainer2.Panel2Collapsed = true;
            this.splitContainer2.Size = new System.Drawing.Size(223, 516);
            this.splitContainer2.SplitterDistance = 160;
            this.splitContainer2.TabIndex = 0;
            // 
            // richTextBox1
            // 
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.richTextBox1.Location = new System.Drawing.Point(0, 0);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.richTextBox1.Size = new System.Drawing.Size(223, 516);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "CSV|*.csv";
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.Description = "Папка с базой ГАР";
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Location = new System.Drawing.Point(0, 28);
            this.splitMain.Name = "splitMain";
            this.splitMain.Panel1.Controls.Add(this.garSearchControl1);
            this.splitMain.Panel2.Controls.Add(this.splitContainer1);
            this.splitMain.Size = new System.Drawing.Size(1053, 516);
            this.splitMain.SplitterDistance = 351;
            this.splitMain.TabIndex = 2;
            // 
            // garSearchControl1
            // 
            this.garSearchControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.garSearchControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.garSearchControl1.Location = new System.Drawing.Point(0, 0);
            this.garSearchControl1.Margin = new System.Windows.Forms.Padding(4);
            this.garSearchControl1.Name = "garSearchControl1";
            this.garSearchControl1.Size = new System.Drawing.Size(351, 516);
            this.garSearchControl1.TabIndex = 0;
            this.garSearchControl1.CurrentChanged += new System.EventHandler(this.garSearchControl1_CurrentChanged);
            // 
            // tsbReloadObj
            // 
            this.tsbReloadObj.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbReloadObj.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbReloadObj.Image = ((System.Drawing.Image)(resources.GetObject("tsbReloadObj.Image")));
            this.tsbReloadObj.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbReloadObj.Name = "tsbReloadObj";
            this.tsbReloadObj.Size = new System.Drawing.Size(23, 25);
            this.tsbReloadObj.Text = "toolStripButton1";
            this.tsbReloadObj.Click += new System.EventHandler(this.tsbReloadObj_Click);
            // 
            // GarControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "GarControl";
            this.Size = new System.Drawing.Size(1053, 544);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Designer-created child controls, built in InitializeComponent and used by the handlers
        /// above.
        /// </summary>
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.ToolStripTextBox tsbSearch;
        private System.Windows.Forms.ToolStripButton tsbNext;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripButton tsbGenCsv;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripButton tsbOpen;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.ToolStripButton tsbSearchWindows;
        private System.Windows.Forms.SplitContainer splitMain;
        private Dratalix.Address.Gui.Gui.GarSearchControl garSearchControl1;
        private System.Windows.Forms.ToolStripButton tsbTest;
        private System.Windows.Forms.ToolStripButton tsbServer;
        private System.Windows.Forms.ToolStripButton tsbSetCurrent;
        private System.Windows.Forms.ToolStripButton tsbReloadObj;
    }
}
