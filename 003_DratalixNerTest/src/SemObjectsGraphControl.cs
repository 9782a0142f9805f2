/*
 * Wraps a GraphViewControl with a toolbar for layout and zoom. TargetList hands the referents
 * straight to the graph, and BaseLanguage is passed through. The graph's current-element change is
 * re-raised as CurrentChanged, with this control as the sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Dratalix.Morph;

namespace Dratalix.Ner.Test
{
    /// <summary>
    /// Граф сущностей (GraphViewControl) с выбором раскладки и масштаба
    /// </summary>
    public class SemObjectsGraphControl : UserControl
    {
        public SemObjectsGraphControl()
        {
            m_Graph = new GraphViewControl() { Dock = DockStyle.Fill };
            m_Graph.CurrentElementChanged += (s, e) => { if (CurrentChanged != null) CurrentChanged(this, EventArgs.Empty); };
            // the chart exists only after the first drawing: zoom and layout wait for it
            ToolStrip ts = m_Tools = new ToolStrip() { Enabled = false };
            m_View = new ToolStripComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, ToolTipText = "Раскладка графа" };
            m_View.Items.AddRange(new object[] { "Матрица", "Иерархия", "Пружина" });
            // Index 0 is chosen before the handler is attached, so construction does not push a
            // ViewType to the graph.
            m_View.SelectedIndex = 0;
            // The combo index maps to m_ViewTypes by position; for example, index 1 (Иерархия)
            // gives Layered.
            m_View.SelectedIndexChanged += (s, e) => m_Graph.ViewType = m_ViewTypes[m_View.SelectedIndex];
            ts.Items.Add(m_View);
            ts.Items.Add(new ToolStripButton("+", null, (s, e) => m_Graph.ZoomInc()) { ToolTipText = "Увеличить" });
            ts.Items.Add(new ToolStripButton("-", null, (s, e) => m_Graph.ZoomDec()) { ToolTipText = "Уменьшить" });
            ts.Items.Add(new ToolStripButton("Вся страница", null, (s, e) => m_Graph.ZoomFitPage()));
            this.Controls.Add(m_Graph);
            this.Controls.Add(ts);
        }

        /// <summary>
        /// This order must match the combo items: Grid, Layered and Spring for indexes 0, 1 and 2.
        /// </summary>
        static readonly GraphViewControl.GraphViewType[] m_ViewTypes = new GraphViewControl.GraphViewType[] {
            GraphViewControl.GraphViewType.Grid, GraphViewControl.GraphViewType.Layered, GraphViewControl.GraphViewType.Spring };

        GraphViewControl m_Graph;
        ToolStripComboBox m_View;
        ToolStrip m_Tools;
        List<Referent> m_List;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MorphLang BaseLanguage
        {
            get { return m_Graph.BaseLanguage; }
            set { m_Graph.BaseLanguage = value; }
        }

        /// <summary>
        /// Отображаемые сущности
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Referent> TargetList
        {
            get { return m_List; }
            set
            {
                m_List = value;
                m_Graph.Objects = value;
                // The first non-null list enables the toolbar, and it stays enabled if null is
                // assigned later.
                if (value != null)
                    m_Tools.Enabled = true;
            }
        }

        /// <summary>
        /// Текущий элемент графа (Referent или Slot)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object CurrentItem
        {
            // Returns whatever the graph reports, so callers must check the type.
            get { return m_Graph.CurrentElement; }
        }

        public event EventHandler CurrentChanged;
    }
}
