/*
 * Shows a UNITEXT document as a tree in a WinForms user control, with an optional lower area that
 * holds the XML of the selected item and the matching slice of a plain text. Setting Target clears
 * and rebuilds the whole tree. Page nodes, the item hierarchy, page sections, styles, styled
 * fragments and inner documents are added recursively, and most nodes keep their model object in
 * Tag. A shared node counter and per-level checks cap how many nodes a large document can produce.
 * Selecting a node raises CurrentChanged and refreshes the details, except while m_Ignore is set
 * during rebuilds and programmatic selection.
 */
namespace Dratalix.Unitext.Gui
{
    using System;
    using System.IO;
    using System.Drawing;
    using System.Text;
    using System.Xml;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    
    /// <summary>
    /// Компонент для просмотра дерева элементов текста UNITEXT
    /// </summary>
    public class UnitextTreeControl : System.Windows.Forms.UserControl
    {

        /// <summary>
        /// Document currently shown; it is set only through Target, so every change rebuilds the
        /// tree.
        /// </summary>
        private UnitextDocument m_Target;
        /// <summary>
        /// When true, only the layout pages are shown, as top-level nodes. It is tested before
        /// UnitextsOnly, so it wins when both are true. It is read only during a rebuild, so a
        /// change takes effect at the next Target assignment.
        /// </summary>
        public bool UnilaysOnly;
        /// <summary>
        /// When true and UnilaysOnly is false, only the item tree of the document is shown, without
        /// the Pages group.
        /// </summary>
        public bool UnitextsOnly;
        public bool CreateHtmlAnchores = true;
        /// <summary>
        /// Source text that the BeginChar and EndChar positions of selected items index into; when
        /// null, the lower text box stays empty.
        /// </summary>
        public string Plaintext;
        /// <summary>
        /// Nonzero while code changes the tree (rebuild or Current setter), so AfterSelect neither
        /// raises CurrentChanged nor refreshes the details.
        /// </summary>
        private int m_Ignore;
        /// <summary>
        /// Running count of nodes added in the current rebuild, reset in OnTargetChanged. _addNode
        /// stops at 100000, and inner documents stop being added at 30000. Page, style and
        /// styled-fragment nodes are not counted.
        /// </summary>
        private int m_Nodes;
        /// <summary>
        /// Создание
        /// </summary>
        public UnitextTreeControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Assigning a document clears the details and rebuilds the tree at once, even when the
        /// value is the same document or null.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UnitextDocument Target 
        {
            get { return this.m_Target; }
            set 
            { 
                this.m_Target = value;
                this.OnTargetChanged();
            }
        }
        /// <summary>
        /// Reflects whether the lower panel (XML viewer and text box) is visible; while it is
        /// collapsed, a selection does not build the XML details.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowDetails
        {
            get { return !this.splitContainer1.Panel2Collapsed; }
            set { this.splitContainer1.Panel2Collapsed = !value; }
        }
        /// <summary>
        /// The rebuild runs between BeginUpdate and EndUpdate, so the tree redraws once. It also
        /// runs under m_Ignore, so Clear and the final SelectedNode = null raise no CurrentChanged.
        /// In the default mode, a Pages 1..N group (added only when pages exist) precedes the
        /// document nodes.
        /// </summary>
        void OnTargetChanged()
        {
            this.m_Ignore = 1;
            this.textBox1.Text = null;
            this.xmlViewerControl1.Target = null;
            this.treeView1.BeginUpdate();
            this.treeView1.Nodes.Clear();
            this.m_Nodes = 0;
            TreeNode ost = null;
            if (this.m_Target != null)
            {
                if (this.UnilaysOnly)
                {
                    foreach (UnilayPage p in this.m_Target.Pages)
                    {
                        this._addPageNode(p, this.treeView1.Nodes);
                    }
                }
                else if (this.UnitextsOnly)
                    this._addDocNode(this.m_Target, this.treeView1.Nodes);
                else
                {
                    if (this.m_Target.Pages != null && this.m_Target.Pages.Count > 0)
                    {
                        ost = this.treeView1.Nodes.Add(string.Format("Pages 1..{0}", this.m_Target.Pages.Count));
                        foreach (UnilayPage p in this.m_Target.Pages)
                        {
                            this._addPageNode(p, ost.Nodes);
                        }
                    }
                    this._addDocNode(this.m_Target, this.treeView1.Nodes);
                }
            }
            // Everything is collapsed first. Then each top-level node except the Pages group is
            // expanded, and its children are expanded too only when there are fewer than 100 of
            // them; a node with 150 children opens one level only.
            this.treeView1.CollapseAll();
            foreach (TreeNode n in this.treeView1.Nodes)
            {
                if (n != ost)
                {
                    n.Expand();
                    if (n.Nodes.Count < 100)
                    {
                        foreach (TreeNode n1 in n.Nodes)
                        {
                            n1.Expand();
                        }
                    }
                }
            }
            if (this.treeView1.Nodes.Count > 0)
                this.treeView1.Nodes[0].EnsureVisible();
            this.treeView1.EndUpdate();
            this.treeView1.SelectedNode = null;
            this.m_Ignore = 0;
        }
        /// <summary>
        /// Adds one document's nodes to the given collection in a fixed order: content, page
        /// sections, styles, styled fragments, then each inner document as a child node filled by a
        /// recursive call.
        /// </summary>
        void _addDocNode(UnitextDocument doc, TreeNodeCollection nodes)
        {
            if (doc.Content != null)
                this._addNode(doc.Content, nodes, null);
            // Several sections are grouped under a Page sections node; a single section is added
            // directly at this level, and zero sections add nothing.
            if (doc.Sections.Count > 1)
            {
                TreeNode sec = new TreeNode("Page sections");
                sec.SelectedImageIndex = sec.ImageIndex = 29;
                nodes.Add(sec);
                foreach (UnitextPagesection s in doc.Sections)
                {
                    this._addNode(s, sec.Nodes, null);
                }
            }
            else if (doc.Sections.Count > 0)
                this._addNode(doc.Sections[0], nodes, null);
            if (doc.Styles.Count > 0)
            {
                TreeNode styles = new TreeNode("Styles");
                styles.SelectedImageIndex = styles.ImageIndex = 30;
                nodes.Add(styles);
                foreach (UnitextStyle st in doc.Styles)
                {
                    this._addStyleNode(st, styles.Nodes);
                }
            }
            // The fragment from GetStyledFragment(-1) becomes a labelled node, and its children
            // are added recursively by _addStyledFrag, which applies no node cap.
            if (doc.Content != null && doc.Content.GetStyledFragment(-1) != null)
            {
                UnitextStyledFragment root = doc.Content.GetStyledFragment(-1);
                TreeNode tok = new TreeNode("Style fragments: " + root.ToString());
                tok.Tag = root;
                tok.SelectedImageIndex = tok.ImageIndex = 34;
                nodes.Add(tok);
                foreach (UnitextStyledFragment l in root.Children)
                {
                    this._addStyledFrag(l, tok.Nodes);
                }
            }
            foreach (UnitextDocument id in doc.InnerDocuments)
            {
                // Once 30000 nodes are counted, the remaining inner documents are skipped, and
                // this also stops deeper recursion.
                if (this.m_Nodes >= 30000)
                    return;
                // The label is the source file name (empty when null) and the format, with the
                // page info in between when SourceFilePages is set.
                TreeNode sap = nodes.Add(id.SourceFilePages == null ? 
                    string.Format("{0} ({1})", id.SourceFileName ?? "", id.SourceFormat) : 
                    string.Format("{0} (стр.{1}, {2})", id.SourceFileName ?? "", id.SourceFilePages, id.SourceFormat));
                sap.Tag = id;
                sap.SelectedImageIndex = sap.ImageIndex = 16;
                this.m_Nodes++;
                this._addDocNode(id, sap.Nodes);
            }
        }
        /// <summary>
        /// Adds a node for one layout page, labelled with its number and size, plus one child per
        /// rectangle whose Text is not null. Coordinates are rounded to two decimals, so Left
        /// 12.3456 shows as 12.35. The page icon depends on whether ImageContent is null, and the
        /// rectangle icon depends on Ignored.
        /// </summary>
        void _addPageNode(UnilayPage page, TreeNodeCollection nodes)
        {
            TreeNode tnp = nodes.Add(string.Format("Page {0}: {1}x{2}", page.Number, page.Width, page.Height));
            tnp.SelectedImageIndex = tnp.ImageIndex = (page.ImageContent == null ? 20 : 5);
            tnp.Tag = page;
            foreach (UnilayRectangle r in page.Rects)
            {
                if (r.Text != null)
                {
                    TreeNode nr = tnp.Nodes.Add(string.Format("{0}..{1} x {2}..{3}: {4}", 
                        Math.Round(r.Left, 2), Math.Round(r.Right, 2), Math.Round(r.Top, 2), Math.Round(r.Bottom, 2), r.Text));
                    nr.SelectedImageIndex = nr.ImageIndex = (r.Ignored ? 22 : 21);
                    nr.Tag = r;
                }
            }
        }
        /// <summary>
        /// The style goes into Tag so that selecting the node shows its XML.
        /// </summary>
        void _addStyleNode(UnitextStyle st, TreeNodeCollection nodes)
        {
            TreeNode nr = nodes.Add(st.ToString());
            nr.SelectedImageIndex = nr.ImageIndex = 30;
            nr.Tag = st;
        }
        /// <summary>
        /// Adds a styled fragment and all its descendants depth-first, choosing the icon by
        /// fragment type; any other type gets index 0.
        /// </summary>
        void _addStyledFrag(UnitextStyledFragment fr, TreeNodeCollection nodes)
        {
            TreeNode nr = nodes.Add(fr.ToString());
            nr.Tag = fr;
            if (fr.Typ == UnitextStyledFragmentType.Inline)
                nr.SelectedImageIndex = nr.ImageIndex = 33;
            else if (fr.Typ == UnitextStyledFragmentType.Paragraph)
                nr.SelectedImageIndex = nr.ImageIndex = 32;
            else if (fr.Typ == UnitextStyledFragmentType.Table)
                nr.SelectedImageIndex = nr.ImageIndex = 2;
            else if (fr.Typ == UnitextStyledFragmentType.Tablecell)
                nr.SelectedImageIndex = nr.ImageIndex = 4;
            else
                nr.SelectedImageIndex = nr.ImageIndex = 0;
            foreach (UnitextStyledFragment c in fr.Children)
            {
                this._addStyledFrag(c, nr.Nodes);
            }
        }
        /// <summary>
        /// Adds a node for an item, then recurses into its children according to the item's runtime
        /// type. It returns without adding anything once m_Nodes reaches 100000, or once the target
        /// collection already holds 10000 siblings, so huge documents are silently truncated. When
        /// pref is given, it is prepended as "pref: text"; calls in this class pass null or
        /// nothing.
        /// </summary>
        void _addNode(UnitextItem it, TreeNodeCollection nodes, string pref = null)
        {
            if (this.m_Nodes >= 100000)
                return;
            if (nodes.Count >= 10000)
                return;
                TreeNode nod = nodes.Add(it.ToString());
                if (pref != null)
                    nod.Text = string.Format("{0}: {1}", pref, nod.Text);
                nod.Tag = it;
                // -1 means no state image from imageList2 is drawn.
                nod.StateImageIndex = -1;
                this.m_Nodes++;
                // The type tests run in order and the first match decides, so an item that also
                // satisfies a later test never reaches it.
                if (it is UnitextPlaintext)
                {
                    nod.SelectedImageIndex = nod.ImageIndex = 0;
                    // Plaintext with a defined Typ gets a different icon from ordinary text.
                    if ((it as UnitextPlaintext).Typ != UnitextPlaintextType.Undefined)
                        nod.SelectedImageIndex = nod.ImageIndex = 12;
                }
                else if (it is UnitextPagebreak)
                    nod.SelectedImageIndex = nod.ImageIndex = 10;
                else if (it is UnitextNewline)
                    nod.SelectedImageIndex = nod.ImageIndex = 9;
                else if (it is UnitextComment)
                    nod.SelectedImageIndex = nod.ImageIndex = 13;
                else if (it is UnitextMisc)
                    nod.SelectedImageIndex = nod.ImageIndex = 15;
                else if (it is UnitextPagesection)
                {
                    nod.SelectedImageIndex = nod.ImageIndex = 29;
                    UnitextPagesection ss = it as UnitextPagesection;
                    foreach (UnitextPagesectionItem pp in ss.Items)
                    {
                        this._addNode(pp, nod.Nodes);
                    }
                }
                else if (it is UnitextPagesectionItem)
                {
                    // Section item nodes keep the default icon and show only their content
                    // beneath.
                    UnitextPagesectionItem pp = it as UnitextPagesectionItem;
                    if (pp.Content != null)
                        this._addNode(pp.Content, nod.Nodes);
                }
                else if (it is UnitextFootnote)
                {
                    UnitextFootnote fn = it as UnitextFootnote;
                    nod.SelectedImageIndex = nod.ImageIndex = 11;
                    if (fn.Content != null)
                        this._addNode(fn.Content, nod.Nodes);
                }
                else if (it is UnitextHyperlink)
                {
                    UnitextHyperlink hl = it as UnitextHyperlink;
                    nod.SelectedImageIndex = nod.ImageIndex = 8;
                    if (hl.Content != null)
                        this._addNode(hl.Content, nod.Nodes);
                }
                else if (it is UnitextContainer)
                {
                    UnitextContainer cn = it as UnitextContainer;
                    // The icon is chosen by container type, and Docprop containers are further
                    // split by Data prefix. An Undefined container whose runtime type is derived
                    // from UnitextContainer gets 17, and a plain UnitextContainer gets 1.
                    if (cn.Typ == UnitextContainerType.Parag || cn.Typ == UnitextContainerType.Div)
                        nod.SelectedImageIndex = nod.ImageIndex = 14;
                    else if (cn.Typ == UnitextContainerType.Super)
                        nod.SelectedImageIndex = nod.ImageIndex = 24;
                    else if (cn.Typ == UnitextContainerType.Docprop)
                    {
                        nod.SelectedImageIndex = nod.ImageIndex = 23;
                        if (cn.Data != null)
                        {
                            // Prefixes are compared case-insensitively, and personprop is tested
                            // before person because every personprop value also starts with
                            // person.
                            if (cn.Data.StartsWith("personprop", StringComparison.OrdinalIgnoreCase))
                                nod.SelectedImageIndex = nod.ImageIndex = 25;
                            else if (cn.Data.StartsWith("person", StringComparison.OrdinalIgnoreCase))
                                nod.SelectedImageIndex = nod.ImageIndex = 24;
                            else if (cn.Data.StartsWith("address", StringComparison.OrdinalIgnoreCase))
                                nod.SelectedImageIndex = nod.ImageIndex = 26;
                            else if (cn.Data.StartsWith("street", StringComparison.OrdinalIgnoreCase))
                                nod.SelectedImageIndex = nod.ImageIndex = 26;
                            else if (cn.Data.StartsWith("geo", StringComparison.OrdinalIgnoreCase))
                                nod.SelectedImageIndex = nod.ImageIndex = 28;
                            else if (cn.Data.StartsWith("org", StringComparison.OrdinalIgnoreCase))
                                nod.SelectedImageIndex = nod.ImageIndex = 27;
                        }
                    }
                    else if (cn.Typ != UnitextContainerType.Undefined)
                        nod.SelectedImageIndex = nod.ImageIndex = 19;
                    else if (it.GetType() != typeof(UnitextContainer))
                        nod.SelectedImageIndex = nod.ImageIndex = 17;
                    else
                        nod.SelectedImageIndex = nod.ImageIndex = 1;
                    // Children are added after the icon is set; a null Children list adds none.
                    if (cn.Children != null)
                    {
                        foreach (UnitextItem ch in cn.Children)
                        {
                            this._addNode(ch, nod.Nodes);
                        }
                    }
                }
                else if (it is UnitextTable)
                {
                    nod.SelectedImageIndex = nod.ImageIndex = 2;
                    UnitextTable tab = it as UnitextTable;
                    // Rows become numbered child nodes. At most 500 rows are added, followed by a
                    // summary node with the remaining count; 800 rows give rows 0..499 and a count
                    // of 800 - 499 - 1 = 300.
                    for (int i = 0; i < tab.RowsCount; i++)
                    {
                        TreeNode rr = nod.Nodes.Add("Строка " + i.ToString());
                        rr.SelectedImageIndex = rr.ImageIndex = 3;
                        for (int j = 0; j < tab.ColsCount; j++)
                        {
                            UnitextTablecell ce = tab.GetCell(i, j);
                            // A cell is added only where (i, j) equals its RowBegin and ColBegin,
                            // so a cell that GetCell returns for several positions appears once,
                            // under its first row.
                            if (ce != null && ce.RowBegin == i && ce.ColBegin == j)
                                this._addNode(ce, rr.Nodes);
                        }
                        if (i + 1 >= 500)
                        {
                            rr = nod.Nodes.Add(string.Format("Остальные {0} строк не выведены", tab.RowsCount - i - 1));
                            rr.SelectedImageIndex = rr.ImageIndex = 3;
                            break;
                        }
                    }
                }
                else if (it is UnitextTablecell)
                {
                    nod.SelectedImageIndex = nod.ImageIndex = 4;
                    if ((it as UnitextTablecell).Content != null)
                        this._addNode((it as UnitextTablecell).Content, nod.Nodes);
                }
                else if (it is UnitextImage)
                    nod.SelectedImageIndex = nod.ImageIndex = 5;
                else if (it is UnitextList)
                {
                    UnitextList li = it as UnitextList;
                    nod.SelectedImageIndex = nod.ImageIndex = 6;
                    foreach (UnitextListitem lii in li.Items)
                    {
                        this._addNode(lii, nod.Nodes);
                    }
                }
                else if (it is UnitextListitem)
                {
                    UnitextListitem li = it as UnitextListitem;
                    nod.SelectedImageIndex = nod.ImageIndex = 7;
                    // Prefix, content and sublist are added in this order, each only when it is
                    // not null.
                    if (li.Prefix != null)
                        this._addNode(li.Prefix, nod.Nodes);
                    if (li.Content != null)
                        this._addNode(li.Content, nod.Nodes);
                    if (li.Sublist != null)
                        this._addNode(li.Sublist, nod.Nodes);
                }
                else if (it is UnitextDocblock)
                {
                    UnitextDocblock doc = it as UnitextDocblock;
                    nod.SelectedImageIndex = nod.ImageIndex = 18;
                    // Head, body, tail and appendix are added in this order, each only when it is
                    // not null.
                    if (doc.Head != null)
                        this._addNode(doc.Head, nod.Nodes);
                    if (doc.Body != null)
                        this._addNode(doc.Body, nod.Nodes);
                    if (doc.Tail != null)
                        this._addNode(doc.Tail, nod.Nodes);
                    if (doc.Appendix != null)
                        this._addNode(doc.Appendix, nod.Nodes);
                }
        }
        
        /// <summary>
        /// Backing delegate for CurrentChanged; AfterSelect reads and invokes it directly.
        /// </summary>
        private EventHandler d;
        public event EventHandler CurrentChanged
        {
            // Lock-free subscribe: combines the handler with a snapshot and publishes the result
            // with CompareExchange, retrying whenever another thread replaced the delegate in
            // between, so concurrent adds are not lost.
            add 
            {
                EventHandler d2, d1 = this.d;
                do
                {
                    d2 = d1;
                    EventHandler d3 = (EventHandler)System.Delegate.Combine(d2, value);
                    d1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.d, d3, d2);
                } while (d1 != d2);
                
            }
            // Same retry loop as add, but removes the handler; removing a handler that is not
            // subscribed leaves the list unchanged.
            remove 
            { 
                EventHandler d2, d1 = this.d;
                do
                {
                    d2 = d1;
                    EventHandler d3 = (EventHandler)System.Delegate.Remove(d2, value);
                    d1 = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.d, d3, d2);
                } while (d1 != d2);
                
            }
        }
        /// <summary>
        /// Both CurrentChanged and the details refresh are skipped while m_Ignore is set; the
        /// details are also skipped while the lower panel is collapsed.
        /// </summary>
        private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (this.d != null)
            {
                if (this.m_Ignore == 0)
                    this.d(sender, e);
            }
            if (this.m_Ignore == 0 && this.ShowDetails)
                this._showDetails();
        }

        /// <summary>
        /// Текущий выделенный элемент
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object Current
        {
            // Returns the Tag of the selected node, which is null for grouping and row nodes.
            get
            {
                if (this.treeView1.SelectedNode != null)
                    return this.treeView1.SelectedNode.Tag;
                return null;
            }
            // Selection by code sets m_Ignore, so no CurrentChanged is raised and the details are
            // not refreshed; a null value leaves the selection unchanged.
            set
            {
                this.m_Ignore = 1;
                if (value != null)
                    this._setSel(this.treeView1.Nodes, value);
                this.m_Ignore = 0;
            }
        }
        /// <summary>
        /// Depth-first search for the first node whose Tag is the same object reference (object ==,
        /// not Equals). It selects that node and returns true, or returns false when no node
        /// matches, leaving the selection unchanged.
        /// </summary>
        bool _setSel(TreeNodeCollection nodes, object tag)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.Tag == tag)
                {
                    this.treeView1.SelectedNode = n;
                    return true;
                }
                else if (n.Nodes.Count > 0)
                {
                    if (_setSel(n.Nodes, tag))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Saves the whole Target, not the selected item, as indented UTF-8 XML to the chosen file.
        /// Cancelling the dialog does nothing, and any exception is shown in a message box instead
        /// of propagating.
        /// </summary>
        private void saveToXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.Target == null)
                return;
            if (this.saveFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                string fileName = this.saveFileDialog1.FileName;
                using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings() { Encoding = Encoding.UTF8, Indent = true }))
                {
                    ((UnitextItem)this.Target).GetXml(writer);
                }
                MessageBox.Show("Сохранено в " + Path.GetFileName(this.saveFileDialog1.FileName));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Writes the selection's XML into a string for the XML viewer, then shows the matching
        /// Plaintext slice. Style is checked before fragment, and fragment before item, which
        /// decides which GetXml runs. The slice includes both ends: BeginChar 5 and EndChar 9 give
        /// 9 + 1 - 5 = 5 characters. An EndChar at or past the end of Plaintext shows an error text
        /// instead.
        /// </summary>
        private void _showDetails()
        {
            UnitextItem it = this.Current as UnitextItem;
            this.textBox1.Text = null;
            UnitextStyle style = this.Current as UnitextStyle;
            UnitextStyledFragment sfr = this.Current as UnitextStyledFragment;
            if (it == null && style == null && sfr == null)
            {
                this.xmlViewerControl1.Target = null;
                this.textBox1.Text = null;
                return;
            }
            StringBuilder tmp = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(tmp, new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 }))
            {
                writer.WriteStartDocument();
                if (style != null)
                    style.GetXml(writer);
                else if (sfr != null)
                    sfr.GetXml(writer, null, true);
                else
                    it.GetXml(writer);
                writer.WriteEndDocument();
            }
            this.xmlViewerControl1.Target = tmp.ToString();
            if (this.Plaintext != null && sfr != null)
            {
                if (sfr.EndChar >= this.Plaintext.Length)
                {
                    this.textBox1.Text = string.Format("Ошибка: выход за границу текста (EndChar={0} >= Length={1})", sfr.EndChar, this.Plaintext.Length);
                    return;
                }
                this.textBox1.Text = this.Plaintext.Substring(sfr.BeginChar, sfr.EndChar + 1 - sfr.BeginChar);
            }
            else if (this.Plaintext != null && it != null)
            {
                if (it.EndChar >= this.Plaintext.Length)
                {
                    this.textBox1.Text = string.Format("Ошибка: выход за границу текста (EndChar={0} >= Length={1})", it.EndChar, this.Plaintext.Length);
                    return;
                }
                this.textBox1.Text = this.Plaintext.Substring(it.BeginChar, it.EndChar + 1 - it.BeginChar);
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the context menu and the image lists, and
        /// then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) 
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnitextTreeControl));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.saveToXMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.xmlViewerControl1 = new Dratalix.Unitext.Gui.XmlViewerControl();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.ContextMenuStrip = this.contextMenuStrip1;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.HideSelection = false;
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Margin = new System.Windows.Forms.Padding(4);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new System.Drawing.Size(305, 240);
            this.treeView1.StateImageList = this.imageList2;
            this.treeView1.TabIndex = 0;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToXMLToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(188, 34);
            // 
            // saveToXMLToolStripMenuItem
            // 
            this.saveToXMLToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveToXMLToolStripMenuItem.Image")));
            this.saveToXMLToolStripMenuItem.Name = "saveToXMLToolStripMenuItem";
            this.saveToXMLToolStripMenuItem.Size = new System.Drawing.Size(187, 30);
            this.saveToXMLToolStripMenuItem.Text = "Save to XML";
            this.saveToXMLToolStripMenuItem.Click += new System.EventHandler(this.saveToXMLToolStripMenuItem_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "text_align_justified.png");
            this.imageList1.Images.SetKeyName(1, "elements_selection.png");
            this.imageList1.Images.SetKeyName(2, "table.png");
            this.imageList1.Images.SetKeyName(3, "row.png");
            this.imageList1.Images.SetKeyName(4, "table_selection_cell.png");
            this.imageList1.Images.SetKeyName(5, "photo_portrait.png");
            this.imageList1.Images.SetKeyName(6, "text_tree.png");
            this.imageList1.Images.SetKeyName(7, "element.png");
            this.imageList1.Images.SetKeyName(8, "text_underlined.png");
            this.imageList1.Images.SetKeyName(9, "redo.png");
            this.imageList1.Images.SetKeyName(10, "window_split_ver.png");
            this.imageList1.Images.SetKeyName(11, "document_pinned.png");
            this.imageList1.Images.SetKeyName(12, "nav_up_red.png");
            this.imageList1.Images.SetKeyName(13, "warning.png");
            this.imageList1.Images.SetKeyName(14, "palette_text.png");
            this.imageList1.Images.SetKeyName(15, "bullet_ball_glass_grey.png");
            this.imageList1.Images.SetKeyName(16, "document_dirty.png");
            this.imageList1.Images.SetKeyName(17, "target.png");
            this.imageList1.Images.SetKeyName(18, "breakpoint_selection.png");
            this.imageList1.Images.SetKeyName(19, "star_yellow.png");
            this.imageList1.Images.SetKeyName(20, "text_marked.png");
            this.imageList1.Images.SetKeyName(21, "element.png");
            this.imageList1.Images.SetKeyName(22, "element_delete.png");
            this.imageList1.Images.SetKeyName(23, "bullet_ball_green.png");
            this.imageList1.Images.SetKeyName(24, "user1.png");
            this.imageList1.Images.SetKeyName(25, "pawn_glass_red.png");
            this.imageList1.Images.SetKeyName(26, "house.png");
            this.imageList1.Images.SetKeyName(27, "office-building.png");
            this.imageList1.Images.SetKeyName(28, "earth_location.png");
            this.imageList1.Images.SetKeyName(29, "scroll.png");
            this.imageList1.Images.SetKeyName(30, "font.png");
            this.imageList1.Images.SetKeyName(31, "text_align_left.png");
            this.imageList1.Images.SetKeyName(32, "element_selection.png");
            this.imageList1.Images.SetKeyName(33, "text_italics.png");
            this.imageList1.Images.SetKeyName(34, "text_marked.png");
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "bullet_ball_glass_green.png");
            this.imageList2.Images.SetKeyName(1, "bullet_square_green.png");
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "xml";
            this.saveFileDialog1.Filter = "XML|*.xml";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(305, 455);
            this.splitContainer1.SplitterDistance = 240;
            this.splitContainer1.TabIndex = 1;
            // 
            // xmlViewerControl1
            // 
            this.xmlViewerControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.xmlViewerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlViewerControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.xmlViewerControl1.Location = new System.Drawing.Point(0, 0);
            this.xmlViewerControl1.Margin = new System.Windows.Forms.Padding(4);
            this.xmlViewerControl1.Name = "xmlViewerControl1";
            this.xmlViewerControl1.Size = new System.Drawing.Size(305, 105);
            this.xmlViewerControl1.TabIndex = 0;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.xmlViewerControl1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.textBox1);
            this.splitContainer2.Size = new System.Drawing.Size(305, 211);
            this.splitContainer2.SplitterDistance = 105;
            this.splitContainer2.TabIndex = 1;
            // 
            // textBox1
            // 
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(305, 102);
            this.textBox1.TabIndex = 0;
            // 
            // UnitextTreeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UnitextTreeControl";
            this.Size = new System.Drawing.Size(305, 455);
            this.contextMenuStrip1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Most nodes hold their model object in Tag, and Current and _setSel depend on that.
        /// </summary>
        private System.Windows.Forms.TreeView treeView1;

        private System.Windows.Forms.ImageList imageList1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem saveToXMLToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.SplitContainer splitContainer1;
        /// <summary>
        /// Displays the XML string that _showDetails produces for the selection.
        /// </summary>
        private XmlViewerControl xmlViewerControl1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        /// <summary>
        /// Displays the Plaintext slice of the selection or the out-of-range message.
        /// </summary>
        private System.Windows.Forms.TextBox textBox1;
    }
}
