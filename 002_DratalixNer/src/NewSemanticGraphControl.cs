/*
 * Draws a semantic fragment, or a block of fragments, as a GLEE graph inside a viewer that is
 * created at run time. Setting Target or TargetBlock clears the other target, resets the zoom and
 * calls Redraw. Redraw rebuilds the whole graph: it adds a node for each semantic object, a
 * grouping node for fragments with several roots, edges for the semantic links and, for a block,
 * edges between fragments. Objects and nodes point at each other: a SemObject's Tag holds its
 * Node, and the Node's UserData holds the object, which the selection handler copies into Current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using Dratalix.Semantic;
using Microsoft.Glee.Drawing;

namespace Dratalix.Ner
{
    // Компонент, представляющий семантический граф (SemanticGraph)
    public partial class NewSemanticGraphControl : UserControl
    {
        /// <summary>
        /// The viewer is built here rather than in InitializeComponent, and only when DesignMode is
        /// false.
        /// </summary>
        public NewSemanticGraphControl()
        {
            InitializeComponent();
            if (this.DesignMode)
                return;
            this.gViewer = new Microsoft.Glee.GraphViewerGdi.GViewer();
            this.gViewer.AsyncLayout = false;
            this.gViewer.AutoScroll = true;
            this.gViewer.BackwardEnabled = false;
            this.gViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gViewer.ForwardEnabled = false;
            this.gViewer.Graph = null;
            this.gViewer.Location = new System.Drawing.Point(0, 0);
            this.gViewer.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.gViewer.MouseHitDistance = 0.05D;
            this.gViewer.Name = "gViewer";
            this.gViewer.NavigationVisible = true;
            this.gViewer.PanButtonPressed = true;
            this.gViewer.SaveButtonVisible = false;
            this.gViewer.Size = new System.Drawing.Size(448, 310);
            this.gViewer.TabIndex = 1;
            this.gViewer.ZoomF = 1;
            this.gViewer.ZoomFraction = 0.5D;
            this.gViewer.ZoomWindowThreshold = 0.05D;
            // The toolbar is removed, so zooming in this control comes from OnMouseWheel, which
            // calls the same zoom-in and zoom-out actions.
            this.gViewer.RemoveToolbar();

            this.gViewer.Cursor = System.Windows.Forms.Cursors.Default;
            // Selection changes fill Current and CurrentLink, and a click later reports Current
            // through MouseClicked, so the click relies on the selection handler having run.
            this.gViewer.SelectionChanged += new EventHandler(this.gViewer_SelectionChanged);
            this.gViewer.MouseClick += new MouseEventHandler(this.gViewer_MouseClick);
            this.gViewer.MouseDoubleClick += new MouseEventHandler(this.gViewer_MouseDoubleClick);

            this.panel1.Controls.Add(this.gViewer);
        }

        /// <summary>
        /// Raised on each click in the viewer, with Current as the sender argument rather than the
        /// control; Current is the UserData of the selected node, or null.
        /// </summary>
        public event EventHandler MouseClicked;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                this.gViewer.SelectionChanged -= new EventHandler(this.gViewer_SelectionChanged);
                this.gViewer.MouseDoubleClick -= new MouseEventHandler(this.gViewer_MouseClick);
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Присвоить источник (цель)
        Dratalix.Semantic.SemFragment m_TargetFrag;
        /// <summary>
        /// The two setters keep m_TargetFrag and m_TargetBlock mutually exclusive; Redraw checks
        /// the fragment first.
        /// </summary>
        SemBlock m_TargetBlock;
        /// <summary>
        /// Reapplied at the end of every Redraw, reset to 1 when the target changes, and updated by
        /// the mouse wheel.
        /// </summary>
        double m_Zoom = 1;

        /// <summary>
        /// Основной (отображаемый) фрагмент графа
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SemFragment Target
        {
            get { return m_TargetFrag; }
            // Any block is dropped and the graph is rebuilt at once; assigning null with no block
            // leaves an empty graph.
            set
            {
                m_TargetFrag = value;
                m_TargetBlock = null;
                m_Zoom = 1;
                Redraw();
            }
        }
        /// <summary>
        /// Блок фрагментов (изображаются фрагменты и их связи)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SemBlock TargetBlock
        {
            get { return m_TargetBlock; }
            set
            {
                m_TargetBlock = value;
                m_TargetFrag = null;
                m_Zoom = 1;
                Redraw();
            }
        }

        /// <summary>
        /// Перерисовать
        /// </summary>
        public void Redraw()
        {
            // The old nodes are thrown away, so any selection that pointed at them is cleared.
            Current = null;
            CurrentLink = null;
            this.gViewer.Cursor = Cursors.Default;
            // A fresh graph is built each time, and its node ids are the strings "1", "2", … taken
            // from the counter i below.
            Graph graph = new Graph("graph");
            this.m_Graph = graph;
            graph.GraphAttr.Orientation = Microsoft.Glee.Drawing.Orientation.Landscape;
            graph.GraphAttr.LayerDirection = LayerDirection.TB;
            List<SemFragment> frags = new List<SemFragment>();
            if (m_TargetFrag != null)
            {
                frags.Add(m_TargetFrag);
                // Alternative fragments are drawn beside the main one only when there are 1 to 9
                // of them; with 10 or more, only the main fragment appears.
                if (m_TargetFrag.AltFragments.Count > 0 && m_TargetFrag.AltFragments.Count < 10)
                    frags.AddRange(m_TargetFrag.AltFragments);
            }
            else if (m_TargetBlock != null)
                frags.AddRange(m_TargetBlock.Fragments);
            // Clears every object's Tag in a separate pass before any node is made, so Node
            // references and string marks from a previous Redraw are gone before the node pass
            // reads Tag.
            foreach (SemFragment f in frags)
            {
                foreach (SemObject v in f.Graph.Objects)
                    v.Tag = null;
            }
            int i = 1;
            foreach (SemFragment f in frags)
            {
                f.Tag = null;
                List<SemObject> roots = f.RootObjects;
                foreach (SemObject v in f.Graph.Objects)
                {
                    // A string Tag is the mark _setSemantAttrs puts on an adjective whose text it
                    // merged into a noun's label; such objects get no node.
                    if (v.Tag is string)
                        continue;
                    // With Optimize on, an adjective that has no outgoing links and is the target
                    // of a link from a noun is not drawn. Its Tag never becomes a Node, so the
                    // link pass later drops every edge touching it.
                    if (v.LinksFrom.Count == 0 && v.Typ == SemObjectType.Adjective && Optimize)
                    {
                        bool ok = false;
                        foreach (SemLink li in v.LinksTo)
                        {
                            if (li.Source.Typ == SemObjectType.Noun)
                                ok = true;
                        }
                        if (ok)
                            continue;
                    }

                    // One counter serves all fragments and the grouping nodes, so ids stay unique
                    // across the whole graph.
                    Microsoft.Glee.Drawing.Node n = graph.AddNode((i++).ToString());

                    _setSemantAttrs(n, v);

                    // The link pass finds edge endpoints through Tag. When a fragment has exactly
                    // one root, that root's node also becomes f.Tag, and the block-link pass reads
                    // f.Tag as the fragment's endpoint.
                    v.Tag = n;
                    if (f.Tag == null && roots.Count == 1 && v == roots[0])
                        f.Tag = n;
                }
                // Only when several fragments are drawn does a multi-root fragment get a grouping
                // node, red if CanBeErrorStructure and gray otherwise. The grouping node stands
                // for the fragment and links to each root with "и" or "или". A lone multi-root
                // fragment keeps a null Tag.
                if (roots.Count > 1 && frags.Count > 1)
                {
                    Microsoft.Glee.Drawing.Node con = graph.AddNode((i++).ToString());
                    con.Attr.Fillcolor = (f.CanBeErrorStructure ? Microsoft.Glee.Drawing.Color.Red : Microsoft.Glee.Drawing.Color.LightGray);
                    // The label is the root count followed by the form of "узел" that MiscHelper
                    // returns for that count, wrapped by _getSpelling; with 3 roots it starts with
                    // "3 ".
                    con.Attr.Label = _getSpelling(string.Format("{0} {1}", roots.Count, Dratalix.Ner.Core.MiscHelper.GetTextMorphVarByCaseAndNumberEx("узел", null, Dratalix.Morph.MorphNumber.Undefined, roots.Count.ToString())));
                    f.Tag = con;
                    con.UserData = f;
                    foreach (SemObject s in roots)
                    {
                        // Roots hidden by the Optimize rule have no Node in Tag and get no edge.
                        Microsoft.Glee.Drawing.Node n = s.Tag as Microsoft.Glee.Drawing.Node;
                        if (n != null)
                        {
                            Microsoft.Glee.Drawing.Edge e = graph.AddEdge(con.Id, n.Id);
                            e.EdgeAttr.Color = Microsoft.Glee.Drawing.Color.LightGray;
                            e.Attr.Label = (f.IsOr ? "или" : "и");
                        }
                    }
                }
            }
            // Runs after all nodes of all fragments exist. Only links whose two ends both received
            // a Node are drawn.
            foreach (SemFragment f in frags)
            {
                foreach (SemLink li in f.Graph.Links)
                {
                    Microsoft.Glee.Drawing.Node n0 = li.Source.Tag as Microsoft.Glee.Drawing.Node;
                    Microsoft.Glee.Drawing.Node n1 = li.Target.Tag as Microsoft.Glee.Drawing.Node;
                    if (n0 != null && n1 != null)
                    {
                        Edge e = null;
                        e = graph.AddEdge(n0.Id, n1.Id);
                        // The question followed by "?" is the default label. The type branches
                        // below replace it: Agent keeps the question, or falls back to "кто
                        // делать?", and Participle uses the question without "?".
                        if (li.Question != null)
                            e.Attr.Label = li.Question + "?";
                        if (li.Typ == SemLinkType.Agent)
                        {
                            e.EdgeAttr.Color = Microsoft.Glee.Drawing.Color.Red;
                            e.Attr.Label = string.Format("агенс\r\n{0}", li.Question ?? "кто делать?");
                        }
                        else if (li.Typ == SemLinkType.Pacient)
                        {
                            e.EdgeAttr.Color = Microsoft.Glee.Drawing.Color.Blue;
                            e.Attr.Label = "пациенс";
                        }
                        else if (li.Typ == SemLinkType.Anafor)
                        {
                            e.EdgeAttr.Color = Microsoft.Glee.Drawing.Color.Fuchsia;
                            e.Attr.Label = "анафора";
                        }
                        else if (li.Typ == SemLinkType.Naming)
                        {
                            e.EdgeAttr.Color = Microsoft.Glee.Drawing.Color.Violet;
                            e.Attr.Label = "именование";
                        }
                        else if (li.Typ == SemLinkType.Participle)
                        {
                            e.EdgeAttr.Color = Microsoft.Glee.Drawing.Color.Green;
                            e.Attr.Label = li.Question ?? "причастие";
                        }
                        // Called after the type-specific styling; it marks or-links and links with
                        // an alternative.
                        _setLinkAttrs(e, li);
                    }
                }
            }
            // Block links join the fragment representatives stored in f.Tag. A link is skipped if
            // either fragment got no representative, for example when it had no roots or its
            // single root was hidden.
            if (m_TargetBlock != null)
            {
                foreach (SemFraglink li in m_TargetBlock.Links)
                {
                    Microsoft.Glee.Drawing.Node n0 = li.Source.Tag as Microsoft.Glee.Drawing.Node;
                    if (n0 == null)
                        continue;
                    Microsoft.Glee.Drawing.Node n1 = li.Target.Tag as Microsoft.Glee.Drawing.Node;
                    if (n1 == null)
                        continue;
                    Edge e = graph.AddEdge(n0.Id, n1.Id);                  
                    if (li.Typ == SemFraglinkType.Because)
                        e.Attr.Label = "почему?";
                    else if (li.Typ == SemFraglinkType.But)
                        e.Attr.Label = "однако";
                    else if (li.Typ == SemFraglinkType.What)
                        e.Attr.Label = "что";
                    else if (li.Typ == SemFraglinkType.For)
                        e.Attr.Label = "зачем?";
                    else if (li.Typ == SemFraglinkType.IfThen)
                        e.Attr.Label = "если";
                    else if (li.Typ == SemFraglinkType.IfElse)
                        e.Attr.Label = "иначе";
                    else
                        e.Attr.Label = li.Typ.ToString();
                    // Wider aquamarine lines set links between fragments apart from links inside a
                    // fragment; unlisted link types show their enum name.
                    e.EdgeAttr.LineWidth = 2;
                    e.EdgeAttr.Color = Microsoft.Glee.Drawing.Color.Aquamarine;
                }
            }
            this.gViewer.Graph = graph;
            // The zoom is set after the graph is assigned, so the kept zoom level is restored on
            // the new graph.
            this.gViewer.ZoomF = m_Zoom; 
        }
        /// <summary>
        /// For an or-link, "или" goes on its own line before the existing label. A link that has an
        /// AltLink gets a diamond arrowhead at its source.
        /// </summary>
        private void _setLinkAttrs(Edge n, SemLink li)
        {
            if (li.IsOr)
                n.EdgeAttr.Label = ("или\r\n" + n.EdgeAttr.Label);
            if (li.AltLink == null)
                return;
            n.EdgeAttr.ArrowHeadAtSource = ArrowStyle.Diamond;
        }
        /// <summary>
        /// Builds a node's label and style from a semantic object and stores the object in
        /// UserData. A participle gets a second line with NormalFull when that differs from
        /// NormalCase.
        /// </summary>
        private void _setSemantAttrs(Microsoft.Glee.Drawing.Node n, SemObject s)
        {
            string spel = s.ToString();
            if (s.Typ == SemObjectType.Participle && s.Morph.NormalFull != null && s.Morph.NormalFull != s.Morph.NormalCase)
                spel = string.Format("{0}\r\n{1}", spel, s.Morph.NormalFull);
            // With Optimize on, each adjective that the noun links to is written on a line above
            // the noun's own text, for example "большой\r\nдом". The adjective is also given a
            // string Tag, so Redraw's node pass skips it if it has not yet been drawn.
            if (s.Typ == SemObjectType.Noun && Optimize)
            {
                foreach (SemLink li in s.LinksFrom)
                {
                    if (li.Target.Typ == SemObjectType.Adjective)
                    {
                        spel = string.Format("{0}\r\n{1}", li.Target.ToString(), spel);
                        li.Target.Tag = "123";
                    }
                }
            }
            // The "?" is added before wrapping, so it stays attached to the last word.
            if (s.Typ == SemObjectType.Question)
                spel += "?";
            n.Attr.Label = _getSpelling(spel);
            n.UserData = s;
            switch (s.Typ)
            {
                case SemObjectType.PersonalPronoun:
                    n.Attr.Shape = Microsoft.Glee.Drawing.Shape.House;
                    n.Attr.Fillcolor = Microsoft.Glee.Drawing.Color.LightPink;
                    break;
                case SemObjectType.Pronoun:
                    n.Attr.Shape = Microsoft.Glee.Drawing.Shape.Diamond;
                    n.Attr.Fillcolor = Microsoft.Glee.Drawing.Color.LightGray;
                    break;
                case SemObjectType.Verb:
                    n.Attr.Shape = Microsoft.Glee.Drawing.Shape.Ellipse;
                    n.Attr.Fillcolor = Microsoft.Glee.Drawing.Color.LightGreen;
                    break;
                case SemObjectType.Participle:
                    n.Attr.Shape = Microsoft.Glee.Drawing.Shape.Ellipse;
                    n.Attr.Fillcolor = Microsoft.Glee.Drawing.Color.LightBlue;
                    break;
                case SemObjectType.Adjective:
                case SemObjectType.Adverb:
                    n.Attr.Shape = Microsoft.Glee.Drawing.Shape.Box;
                    n.Attr.Fillcolor = Microsoft.Glee.Drawing.Color.LightYellow;
                    break;
                case SemObjectType.Question:
                    n.Attr.Shape = Microsoft.Glee.Drawing.Shape.House;
                    n.Attr.Fillcolor = Microsoft.Glee.Drawing.Color.Yellow;
                    break;
                default:
                    n.Attr.Shape = Microsoft.Glee.Drawing.Shape.Box;
                    break;
            }
            // Objects without a NormalCase are drawn gray, whatever colour their type chose above.
            if (s.Morph.NormalCase == null)
                n.Attr.Fillcolor = Microsoft.Glee.Drawing.Color.LightGray;
        }

        /// <summary>
        /// Wraps a label on spaces. A line break goes before a word when the word's length plus the
        /// current line length exceeds 10 and the line already has more than 4 characters. The
        /// joining space is not counted in the test, and line breaks already inside the text are
        /// not reset. For "один два три четыре": "один" gives 4, "два" gives 7 so it is joined with
        /// a space (line length now 8), "три" gives 11 so a break comes first, and "четыре" joins,
        /// giving "один два\r\nтри четыре".
        /// </summary>
        static string _getSpelling(string spel)
        {
            // Text without spaces is returned unchanged.
            if (!spel.Contains(" "))
                return spel;
            string[] words = spel.Split(' ');
            int maxLen = 10;
            StringBuilder tmp = new StringBuilder();
            int ll = 0;
            foreach (string w in words)
            {
                if (tmp.Length == 0)
                {
                    tmp.Append(w);
                    ll = w.Length;
                }
                else
                {
                    if (w.Length + ll > maxLen && ll > 4)
                    {
                        tmp.Append("\r\n");
                        ll = w.Length;
                    }
                    else
                    {
                        tmp.Append(" ");
                        ll += w.Length + 1;
                    }
                    tmp.Append(w);
                }
            }
            return tmp.ToString();

        }

        /// <summary>
        /// A positive wheel delta zooms in; zero or negative zooms out. The resulting ZoomF is
        /// stored so the next Redraw keeps it until the target changes.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Delta > 0)
                gViewer.ZoomInPressed();
            else
                gViewer.ZoomOutPressed();
            m_Zoom = gViewer.ZoomF;
        }

        /// <summary>
        /// Текущий выбранный объект
        /// </summary>
        public object Current;
        /// <summary>
        /// Если выбранный объект - связь, то её здесь
        /// </summary>
        public Microsoft.Glee.Drawing.Edge CurrentLink;

        Graph m_Graph;
        /// <summary>
        /// Read only during Redraw, so a change takes effect at the next Redraw.
        /// </summary>
        public bool Optimize;

        /// <summary>
        /// Clears both selection fields and the tooltip on each change. For a node, Current becomes
        /// its UserData: a SemObject, or the SemFragment of a grouping node. For an edge,
        /// CurrentLink holds it and a string UserData, if any, becomes the tooltip.
        /// </summary>
        private void gViewer_SelectionChanged(object sender, EventArgs e)
        {
            this.Current = null;
            this.CurrentLink = null;
            this.gViewer.SetToolTip(this.toolTip1, "");
            Microsoft.Glee.Drawing.Node node = this.gViewer.SelectedObject as Microsoft.Glee.Drawing.Node;
            if (node != null)
            {
                Current = node.UserData;
                return;
            }
            Edge edge = this.gViewer.SelectedObject as Edge;
            if (edge != null)
            {
                this.CurrentLink = edge;
                string txt = edge.UserData as string;
                if (txt != null)
                {
                    this.gViewer.SetToolTip(this.toolTip1, txt);
                }
            }
        }

        private void gViewer_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Current is whatever the last selection change left, or null after a Redraw.
        /// </summary>
        private void gViewer_MouseClick(object sender, MouseEventArgs e)
        {
            if (MouseClicked != null)
                MouseClicked(Current, e);
        }
    }
}
