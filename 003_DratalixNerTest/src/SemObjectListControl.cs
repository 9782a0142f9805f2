/*
 * Shows a list of referents as a TreeView above a read-only description box. Setting TargetList or
 * TargetList2 rebuilds the whole tree: GuiHelper.CreateTreeWrapper arranges each list according to
 * the tree-mode and grouping options, and AddNode turns the wrappers into tree nodes recursively.
 * Selecting a node fills the description, optionally followed by serialized XML, and raises
 * CurrentChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dratalix.Morph;

namespace Dratalix.Ner.Test
{
    /// <summary>
    /// Список сущностей деревом (по типам, "часть-целое" или "общее-частное") с описанием текущей
    /// </summary>
    public class SemObjectListControl : UserControl
    {
        public SemObjectListControl()
        {
            m_Tree = new TreeView() { Dock = DockStyle.Fill, HideSelection = false };
            m_Tree.AfterSelect += m_Tree_AfterSelect;
            m_Info = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            SplitContainer split = new SplitContainer() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(m_Tree);
            split.Panel2.Controls.Add(m_Info);
            this.Controls.Add(split);
            // Gives the tree two thirds of the split's height at construction.
            split.SplitterDistance = split.Height * 2 / 3;
        }

        TreeView m_Tree;
        TextBox m_Info;
        List<Referent> m_List;
        List<Referent> m_List2;

        /// <summary>
        /// This and the option fields below are read only while building or describing, so changes
        /// to the tree options show only after a target list is assigned again.
        /// </summary>
        public MorphLang BaseLanguage;
        /// <summary>
        /// Дерево "общее-частное" (GeneralReferent)
        /// </summary>
        public bool DrawGeneralTree;
        /// <summary>
        /// Дерево "часть-целое" (ParentReferent)
        /// </summary>
        public bool DrawOwnershipTree;
        [DefaultValue(true)]
        public bool GroupByTypes { get; set; } = true;
        public bool SortingObjects;
        /// <summary>
        /// Выводить под описанием XML-представление сущности
        /// </summary>
        public bool ShowXml { get; set; }

        /// <summary>
        /// Компактные узлы дерева
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SmallNodeSize
        {
            // Setter only: rows are 18 pixels high when compact and 24 otherwise.
            set { m_Tree.ItemHeight = value ? 18 : 24; }
        }

        /// <summary>
        /// Отображаемые сущности
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Referent> TargetList
        {
            get { return m_List; }
            set { m_List = value; this.Rebuild(); }
        }

        /// <summary>
        /// Второй список сущностей (выводится отдельной ветвью)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Referent> TargetList2
        {
            get { return m_List2; }
            set { m_List2 = value; this.Rebuild(); }
        }

        /// <summary>
        /// Текущая сущность (null для узла-группы)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Referent CurrentItem
        {
            // Null both when nothing is selected and on bold nodes, whose Tag stays unset.
            get { return m_Tree.SelectedNode == null ? null : m_Tree.SelectedNode.Tag as Referent; }
        }

        public event EventHandler CurrentChanged;

        void Rebuild()
        {
            m_Tree.BeginUpdate();
            m_Tree.Nodes.Clear();
            m_Info.Text = "";
            // The second list, when present, goes under its own top-level node after the first
            // list's roots.
            this.AddNodes(m_Tree.Nodes, m_List);
            if (m_List2 != null)
                this.AddNodes(m_Tree.Nodes.Add("Второй список").Nodes, m_List2);
            m_Tree.EndUpdate();
        }

        void AddNodes(TreeNodeCollection nodes, List<Referent> list)
        {
            if (list == null)
                return;
            // Ownership mode wins over General when both flags are set; with neither, the wrappers
            // are built without a hierarchy.
            GuiHelper.TreeNodeWrapperTyp typ = this.DrawOwnershipTree ? GuiHelper.TreeNodeWrapperTyp.Ownership :
                (this.DrawGeneralTree ? GuiHelper.TreeNodeWrapperTyp.General : GuiHelper.TreeNodeWrapperTyp.No);
            List<GuiHelper.TreeNodeWrapper> roots = GuiHelper.CreateTreeWrapper(list, typ, this.GroupByTypes, this.SortingObjects, this.BaseLanguage);
            // Membership set that tells real list items apart from group or outside referents in
            // AddNode; each root starts with a fresh path set.
            HashSet<Referent> own = new HashSet<Referent>(list);
            foreach (GuiHelper.TreeNodeWrapper w in roots)
                this.AddNode(nodes, w, own, new HashSet<GuiHelper.TreeNodeWrapper>());
        }

        void AddNode(TreeNodeCollection nodes, GuiHelper.TreeNodeWrapper w, HashSet<Referent> own, HashSet<GuiHelper.TreeNodeWrapper> path)
        {
            TreeNode tn = nodes.Add(w.ToString());
            // a group node holds a sample referent of its type, not one of the list
            if (own.Contains(w.Source))
                tn.Tag = w.Source;
            else
                tn.NodeFont = new Font(m_Tree.Font, FontStyle.Bold);
            // The path set holds the wrappers on the current branch. A wrapper met again on its
            // own branch is shown but not expanded, which stops cycles. Wrappers with an Error or
            // no Children are leaves too.
            if (w.Children == null || w.Error != null || !path.Add(w))
                return;
            foreach (GuiHelper.TreeNodeWrapper ch in w.Children)
                this.AddNode(tn.Nodes, ch, own, path);
            // Removing the wrapper after its children lets it appear expanded again in other
            // branches.
            path.Remove(w);
        }

        void m_Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            Referent r = this.CurrentItem;
            // Selecting a group node clears the description box instead of keeping the previous
            // text.
            string txt = r == null ? "" : GuiHelper.GetDescription(r, this.BaseLanguage, true, true);
            if (r != null && this.ShowXml)
                txt += "\r\n\r\n" + r.Serialize();
            m_Info.Text = txt;
            if (CurrentChanged != null)
                CurrentChanged(this, EventArgs.Empty);
        }
    }
}
