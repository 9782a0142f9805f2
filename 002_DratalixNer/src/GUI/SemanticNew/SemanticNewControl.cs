/*
 * Shows the semantic blocks of an analysis result in a list above a graph of the selected block.
 * Assigning Target runs SemanticService.Process and fills the list, then selects the first block.
 * That selection, through SelectedIndexChanged, feeds the block to the graph and makes it Current.
 * Clicking in the graph makes the clicked object Current. Every change of Current goes through
 * SetCurrent, which raises CurrentChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Dratalix.Semantic;

namespace Dratalix.Ner.GUI.SemanticNew
{
    /// <summary>
    /// Семантика текста: список блоков (предложений) и граф выбранного блока
    /// </summary>
    public class SemanticNewControl : UserControl
    {
        public SemanticNewControl()
        {
            m_Blocks = new ListBox() { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
            m_Blocks.SelectedIndexChanged += m_Blocks_SelectedIndexChanged;
            m_Graph = new NewSemanticGraphControl() { Dock = DockStyle.Fill };
            m_Graph.MouseClicked += m_Graph_MouseClicked;
            SplitContainer split = new SplitContainer() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(m_Blocks);
            split.Panel2.Controls.Add(m_Graph);
            this.Controls.Add(split);
            // Gives the list a quarter of the container's height as it stands at construction.
            split.SplitterDistance = split.Height / 4;
        }

        ListBox m_Blocks;
        NewSemanticGraphControl m_Graph;
        AnalysisResult m_Target;
        object m_Current;

        /// <summary>
        /// Результат анализа, семантика которого выводится
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AnalysisResult Target
        {
            get { return m_Target; }
            set
            {
                m_Target = value;
                m_Blocks.BeginUpdate();
                m_Blocks.Items.Clear();
                foreach (SemBlock b in SemanticService.Process(value))
                    m_Blocks.Items.Add(b);
                m_Blocks.EndUpdate();
                // The graph is cleared first, so a result with no blocks leaves it blank.
                // Selecting index 0 raises SelectedIndexChanged, which sets the graph and Current.
                m_Graph.TargetBlock = null;
                if (m_Blocks.Items.Count > 0)
                    m_Blocks.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Текущий объект: SemObject (узел графа) или блок/фрагмент (ISemContainer)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object Current
        {
            get { return m_Current; }
        }

        public event EventHandler CurrentChanged;

        /// <summary>
        /// Raises CurrentChanged on every call, even when cur is the object already current.
        /// </summary>
        void SetCurrent(object cur)
        {
            m_Current = cur;
            if (CurrentChanged != null)
                CurrentChanged(this, EventArgs.Empty);
        }

        void m_Blocks_SelectedIndexChanged(object sender, EventArgs e)
        {
            SemBlock b = m_Blocks.SelectedItem as SemBlock;
            m_Graph.TargetBlock = b;
            this.SetCurrent(b);
        }

        /// <summary>
        /// The graph reports the clicked object as sender. A null sender leaves Current unchanged.
        /// </summary>
        void m_Graph_MouseClicked(object sender, EventArgs e)
        {
            if (sender != null)
                this.SetCurrent(sender);
        }
    }
}
