/*
 * Shows test collections as a TreeView whose nodes carry their Test in Tag. Assigning TargetList
 * rebuilds and expands the whole tree, and an Application.Idle handler keeps node texts and colors
 * in step with the tests. Drag and drop goes through TreeViewDragDropHelper: Dragged vetoes
 * invalid moves, and Dropped changes the test structure, rebuilds the tree, reselects the moved
 * test and raises ContentChanged. The context menu items only raise AddTestClicked or
 * RemoveTestClicked for the owner to handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dratalix.Ner.Testing;

namespace Dratalix.Ner.Test
{
    /// <summary>
    /// Дерево коллекций тестов; тесты переносятся мышью (на узел - вложить, на соседа - поставить перед ним)
    /// </summary>
    public class TestTreeControl : UserControl
    {
        public TestTreeControl()
        {
            m_Tree = new TreeView() { Dock = DockStyle.Fill, HideSelection = false };
            m_Tree.AfterSelect += (s, e) => { if (m_Ignore == 0 && CurrentChanged != null) CurrentChanged(this, EventArgs.Empty); };
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Добавить тест", null, (s, e) => { if (AddTestClicked != null) AddTestClicked(this, EventArgs.Empty); });
            menu.Items.Add("Удалить тест", null, (s, e) => { if (RemoveTestClicked != null) RemoveTestClicked(this, EventArgs.Empty); });
            m_Tree.ContextMenuStrip = menu;
            m_Drag = new TreeViewDragDropHelper(m_Tree);
            m_Drag.Dragged += m_Drag_Dragged;
            m_Drag.Dropped += m_Drag_Dropped;
            this.Controls.Add(m_Tree);
            Application.Idle += this.Application_Idle;
        }

        protected override void Dispose(bool disposing)
        {
            // Application.Idle is a static event, so without unsubscribing it would keep
            // referencing this control after disposal.
            Application.Idle -= this.Application_Idle;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Названия, состояния и отметки изменений тестов меняются вне дерева: узлы догоняют их в простое
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
            UpdateNodes(m_Tree.Nodes);
        }

        static void UpdateNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode tn in nodes)
            {
                Testing.Test t = tn.Tag as Testing.Test;
                string txt = NodeText(t);
                // Text and color are assigned only when they differ, so idle passes that change
                // nothing leave the nodes alone.
                if (tn.Text != txt)
                    tn.Text = txt;
                // Passed is green, Failed is red, and any other state uses the default color.
                Color col = t.State == TestState.Passed ? Color.Green : (t.State == TestState.Failed ? Color.Red : Color.Empty);
                if (tn.ForeColor != col)
                    tn.ForeColor = col;
                UpdateNodes(tn.Nodes);
            }
        }

        static string NodeText(Testing.Test t)
        {
            // A root collection whose IsChanged flag is set gets a trailing " *".
            return t is RootTest && t.IsChanged ? t.ToString() + " *" : t.ToString();
        }

        TreeView m_Tree;
        TreeViewDragDropHelper m_Drag;
        List<RootTest> m_List;
        /// <summary>
        /// While this is positive, AfterSelect does not raise CurrentChanged.
        /// </summary>
        int m_Ignore;

        public event EventHandler CurrentChanged;
        /// <summary>
        /// Структура тестов изменена (перенос)
        /// </summary>
        public event EventHandler ContentChanged;
        public event EventHandler AddTestClicked;
        public event EventHandler RemoveTestClicked;

        /// <summary>
        /// Коллекции тестов
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<RootTest> TargetList
        {
            set
            {
                m_List = value;
                // Suppresses CurrentChanged while the nodes are cleared and recreated.
                m_Ignore++;
                m_Tree.BeginUpdate();
                m_Tree.Nodes.Clear();
                if (value != null)
                {
                    foreach (RootTest rt in value)
                        this.AddNode(m_Tree.Nodes, rt);
                }
                UpdateNodes(m_Tree.Nodes);
                m_Tree.ExpandAll();
                m_Tree.EndUpdate();
                m_Ignore--;
            }
        }

        void AddNode(TreeNodeCollection nodes, Testing.Test t)
        {
            TreeNode tn = nodes.Add(NodeText(t));
            tn.Tag = t;
            foreach (Testing.Test ch in t.Children)
                this.AddNode(tn.Nodes, ch);
        }

        static TreeNode FindNode(TreeNodeCollection nodes, Testing.Test t)
        {
            foreach (TreeNode tn in nodes)
            {
                // Depth-first search by reference; returns null when the test has no node.
                if (tn.Tag == t)
                    return tn;
                TreeNode res = FindNode(tn.Nodes, t);
                if (res != null)
                    return res;
            }
            return null;
        }

        /// <summary>
        /// Текущий тест
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Testing.Test CurrentTest
        {
            get { return m_Tree.SelectedNode == null ? null : m_Tree.SelectedNode.Tag as Testing.Test; }
            set
            {
                TreeNode tn = value == null ? null : FindNode(m_Tree.Nodes, value);
                // Assigning the node that is already selected raises no AfterSelect, so
                // CurrentChanged is raised directly. This also covers null when nothing is
                // selected.
                if (tn == m_Tree.SelectedNode)
                {
                    if (CurrentChanged != null)
                        CurrentChanged(this, EventArgs.Empty);
                    return;
                }
                // A different node, or null when the value is not in the tree, goes through
                // AfterSelect and its handler.
                m_Tree.SelectedNode = tn;
            }
        }

        void m_Drag_Dragged(object sender, CancelEventArgs e)
        {
            Testing.Test t = m_Drag.DraggedItem.Tag as Testing.Test;
            // Target is null when there is no target node. The loop below walks up from the
            // target; for example, dragging A onto its grandchild C finds A among C's ancestors
            // and cancels.
            Testing.Test to = m_Drag.DragToItem == null ? null : m_Drag.DragToItem.Tag as Testing.Test;
            // a collection is not moved, and a test is not moved into itself
            for (Testing.Test p = to; p != null && !e.Cancel; p = p.Parent)
                e.Cancel = p == t;
            if (t is RootTest || to == null)
                e.Cancel = true;
        }

        void m_Drag_Dropped(object sender, EventArgs e)
        {
            Testing.Test t = m_Drag.DraggedItem.Tag as Testing.Test;
            Testing.Test to = m_Drag.DragToItem.Tag as Testing.Test;
            // When both tests share a non-null parent, the two-argument AddChild places the test
            // relative to the target under that parent. Otherwise the test becomes a child of the
            // target.
            if (to.Parent != null && to.Parent == t.Parent)
                to.Parent.AddChild(t, to);
            else
                to.AddChild(t);
            // The tree is rebuilt from the same list rather than moving nodes, and then the moved
            // test is selected again.
            this.TargetList = m_List;
            this.CurrentTest = t;
            if (ContentChanged != null)
                ContentChanged(this, EventArgs.Empty);
        }
    }
}
