// Stand-in for Microsoft GLEE's viewer control (Microsoft.Glee.GraphViewerGdi.GViewer), which no package registry
// serves. The graph is laid out by the AutomaticGraphLayout package (layered layout) and drawn with GDI+; the mouse
// selects nodes and edges; zoom as the callers drive it. It has no toolbar of its own.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Glee.Drawing;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Layered;
using MPoint = Microsoft.Msagl.Core.Geometry.Point;

namespace Microsoft.Glee.GraphViewerGdi
{
    public class GViewer : UserControl
    {
        const int Margin0 = 10;
        Graph m_Graph;
        GeometryGraph m_Geom;
        Dictionary<object, GeometryObject> m_Map = new Dictionary<object, GeometryObject>();
        double m_Zoom = 1;

        public GViewer()
        {
            this.DoubleBuffered = true;
            this.BackColor = System.Drawing.Color.White;
        }

        /// <summary>
        /// AsyncLayout is stored but never read: setting Graph always lays the graph out at once on
        /// the calling thread, whereas the library's viewer, with this set, does the layout in the
        /// background.
        /// </summary>
        public bool AsyncLayout { get; set; }
        /// <summary>
        /// BackwardEnabled and ForwardEnabled only hold values here, because the stub has no
        /// toolbar; in the library they enable its back and forward navigation buttons.
        /// </summary>
        public bool BackwardEnabled { get; set; }
        public bool ForwardEnabled { get; set; }
        /// <summary>
        /// NavigationVisible and SaveButtonVisible only hold values here, so nothing is shown or
        /// hidden; the library uses them to show or hide toolbar buttons.
        /// </summary>
        public bool NavigationVisible { get; set; }
        /// <summary>
        /// PanButtonPressed is stored but never read, so the mouse never drags the view; in the
        /// library it puts the mouse into panning mode.
        /// </summary>
        public bool PanButtonPressed { get; set; }
        public bool SaveButtonVisible { get; set; }
        /// <summary>
        /// MouseHitDistance is stored but never read: OnMouseClick tests edges against a fixed
        /// 4-pixel distance, while the library uses this value as the hit tolerance.
        /// </summary>
        public double MouseHitDistance { get; set; }
        public double ZoomFraction { get; set; } = 0.5;
        /// <summary>
        /// ZoomWindowThreshold is stored but never read, because the stub has no zoom window; only
        /// ZoomF, ZoomInPressed and ZoomOutPressed change the zoom.
        /// </summary>
        public double ZoomWindowThreshold { get; set; }

        /// <summary>The node or edge that the last click hit, or null</summary>
        public object SelectedObject { get; private set; }
        public event EventHandler SelectionChanged;

        /// <summary>The stand-in has no toolbar to remove</summary>
        public void RemoveToolbar()
        {
        }

        public void SetToolTip(ToolTip toolTip, string text)
        {
            toolTip.SetToolTip(this, text);
        }

        public double ZoomF
        {
            get { return this.m_Zoom; }
            set
            {
                this.m_Zoom = Math.Max(0.05, value);
                this._updateScroll();
            }
        }

        public void ZoomInPressed()
        {
            this.ZoomF = this.m_Zoom * (1 + this.ZoomFraction);
        }

        public void ZoomOutPressed()
        {
            this.ZoomF = this.m_Zoom / (1 + this.ZoomFraction);
        }

        public Graph Graph
        {
            get { return this.m_Graph; }
            set
            {
                this.m_Graph = value;
                this.SelectedObject = null;
                this._layout();
                this._updateScroll();
            }
        }

        void _layout()
        {
            this.m_Geom = null;
            this.m_Map.Clear();
            if (this.m_Graph == null || this.m_Graph.Nodes.Count == 0)
                return;
            GeometryGraph g = new GeometryGraph();
            Dictionary<string, Microsoft.Msagl.Core.Layout.Node> nodes = new Dictionary<string, Microsoft.Msagl.Core.Layout.Node>();
            using (Graphics gr = this.CreateGraphics())
            {
                foreach (Drawing.Node n in this.m_Graph.Nodes.Values)
                {
                    SizeF sz = gr.MeasureString(n.Attr.Label ?? "", this.Font);
                    double w = sz.Width + 12, h = sz.Height + 8;
                    ICurve c;
                    switch (n.Attr.Shape)
                    {
                        case Shape.Ellipse: c = CurveFactory.CreateEllipse(w * 0.7, h * 0.7, new MPoint()); break;
                        case Shape.Diamond: c = CurveFactory.CreateDiamond(w * 1.5, h * 1.5, new MPoint()); break;
                        case Shape.House: c = CurveFactory.CreateHouse(w, h * 1.4, new MPoint()); break;
                        default: c = CurveFactory.CreateRectangle(w, h, new MPoint()); break;
                    }
                    var gn = new Microsoft.Msagl.Core.Layout.Node(c, n);
                    g.Nodes.Add(gn);
                    nodes.Add(n.Id, gn);
                    this.m_Map.Add(n, gn);
                }
                foreach (Drawing.Edge e in this.m_Graph.Edges)
                {
                    var ge = new Microsoft.Msagl.Core.Layout.Edge(nodes[e.Source], nodes[e.Target]) { UserData = e };
                    ge.LineWidth = e.EdgeAttr.LineWidth;
                    if (!string.IsNullOrEmpty(e.EdgeAttr.Label))
                    {
                        SizeF sz = gr.MeasureString(e.EdgeAttr.Label, this.Font);
                        ge.Label = new Microsoft.Msagl.Core.Layout.Label(sz.Width, sz.Height, ge);
                    }
                    ge.EdgeGeometry.TargetArrowhead = new Arrowhead();
                    if (e.EdgeAttr.ArrowHeadAtSource != ArrowStyle.NonSpecified && e.EdgeAttr.ArrowHeadAtSource != ArrowStyle.None)
                        ge.EdgeGeometry.SourceArrowhead = new Arrowhead();
                    g.Edges.Add(ge);
                    this.m_Map.Add(e, ge);
                }
            }
            SugiyamaLayoutSettings s = new SugiyamaLayoutSettings();
            LayerDirection dir = this.m_Graph.GraphAttr.LayerDirection;
            if (dir != LayerDirection.TB)
                s.Transformation = PlaneTransformation.Rotation(dir == LayerDirection.LR ? Math.PI / 2 : dir == LayerDirection.BT ? Math.PI : -Math.PI / 2);
            Microsoft.Msagl.Miscellaneous.LayoutHelpers.CalculateLayout(g, s, null, null);
            this.m_Geom = g;
        }

        void _updateScroll()
        {
            if (this.m_Geom != null)
                this.AutoScrollMinSize = new Size((int)(this.m_Geom.BoundingBox.Width * this.m_Zoom) + 2 * Margin0, (int)(this.m_Geom.BoundingBox.Height * this.m_Zoom) + 2 * Margin0);
            else
                this.AutoScrollMinSize = Size.Empty;
            this.Invalidate();
        }

        // Layout coordinates (y up) to the control's pixels
        PointF _pt(MPoint p)
        {
            var bb = this.m_Geom.BoundingBox;
            return new PointF((float)((p.X - bb.Left) * this.m_Zoom) + Margin0 + this.AutoScrollPosition.X,
                (float)((bb.Top - p.Y) * this.m_Zoom) + Margin0 + this.AutoScrollPosition.Y);
        }

        PointF[] _points(ICurve c)
        {
            int n = 40;
            PointF[] res = new PointF[n + 1];
            for (int i = 0; i <= n; i++)
                res[i] = this._pt(c[c.ParStart + (c.ParEnd - c.ParStart) * i / n]);
            return res;
        }

        static System.Drawing.Color _color(Drawing.Color? c, System.Drawing.Color def)
        {
            return c.HasValue ? c.Value.Value : def;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            if (this.m_Geom == null)
                return;
            Graphics g = pe.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Font font = new Font(this.Font.FontFamily, (float)Math.Max(1, this.Font.Size * this.m_Zoom)))
            {
                foreach (var ge in this.m_Geom.Edges)
                {
                    if (ge.Curve == null)
                        continue;
                    Drawing.Edge e = (Drawing.Edge)ge.UserData;
                    System.Drawing.Color col = _color(e.EdgeAttr.Color, e == this.SelectedObject ? System.Drawing.Color.Orange : System.Drawing.Color.Black);
                    using (Pen pen = new Pen(col, (float)Math.Max(1, e.EdgeAttr.LineWidth * this.m_Zoom)))
                    using (Brush br = new SolidBrush(col))
                    {
                        g.DrawLines(pen, this._points(ge.Curve));
                        this._arrow(g, br, ge.Curve.End, ge.EdgeGeometry.TargetArrowhead, false);
                        this._arrow(g, br, ge.Curve.Start, ge.EdgeGeometry.SourceArrowhead, e.EdgeAttr.ArrowHeadAtSource == ArrowStyle.Diamond);
                        if (ge.Label != null)
                        {
                            PointF p = this._pt(ge.Label.Center);
                            SizeF sz = g.MeasureString(e.EdgeAttr.Label, font);
                            g.DrawString(e.EdgeAttr.Label, font, Brushes.Black, p.X - sz.Width / 2, p.Y - sz.Height / 2);
                        }
                    }
                }
                foreach (var gn in this.m_Geom.Nodes)
                {
                    Drawing.Node n = (Drawing.Node)gn.UserData;
                    PointF[] pts = this._points(gn.BoundaryCurve);
                    using (Brush br = new SolidBrush(_color(n.Attr.Fillcolor, System.Drawing.Color.White)))
                        g.FillPolygon(br, pts);
                    g.DrawPolygon(n == this.SelectedObject ? Pens.Orange : Pens.Black, pts);
                    PointF c = this._pt(gn.Center);
                    SizeF sz = g.MeasureString(n.Attr.Label ?? "", font);
                    g.DrawString(n.Attr.Label ?? "", font, Brushes.Black, c.X - sz.Width / 2, c.Y - sz.Height / 2);
                }
            }
        }

        void _arrow(Graphics g, Brush br, MPoint from, Arrowhead a, bool diamond)
        {
            if (a == null)
                return;
            PointF p0 = this._pt(from), p1 = this._pt(a.TipPosition);
            float dx = p1.X - p0.X, dy = p1.Y - p0.Y;
            if (diamond)
                g.FillPolygon(br, new PointF[] { p1, new PointF((p0.X + p1.X - dy / 2) / 2, (p0.Y + p1.Y + dx / 2) / 2), p0, new PointF((p0.X + p1.X + dy / 2) / 2, (p0.Y + p1.Y - dx / 2) / 2) });
            else
                g.FillPolygon(br, new PointF[] { p1, new PointF(p0.X - dy / 3, p0.Y + dx / 3), new PointF(p0.X + dy / 3, p0.Y - dx / 3) });
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            object hit = null;
            if (this.m_Geom != null)
            {
                foreach (var kv in this.m_Map)
                {
                    var gn = kv.Value as Microsoft.Msagl.Core.Layout.Node;
                    if (gn != null)
                    {
                        RectangleF r = this._rect(gn.BoundingBox);
                        if (r.Contains(e.Location))
                            hit = kv.Key;
                    }
                    else if (hit == null)
                    {
                        var ge = (Microsoft.Msagl.Core.Layout.Edge)kv.Value;
                        // The 4 passed here is the fixed hit distance in pixels that takes the
                        // place of MouseHitDistance.
                        if (ge.Curve != null && _near(this._points(ge.Curve), e.Location, 4))
                            hit = kv.Key;
                    }
                }
            }
            if (hit != this.SelectedObject)
            {
                this.SelectedObject = hit;
                this.Invalidate();
                if (this.SelectionChanged != null)
                    this.SelectionChanged(this, EventArgs.Empty);
            }
            base.OnMouseClick(e);
        }

        RectangleF _rect(Microsoft.Msagl.Core.Geometry.Rectangle r)
        {
            PointF p = this._pt(r.LeftTop);
            return new RectangleF(p.X, p.Y, (float)(r.Width * this.m_Zoom), (float)(r.Height * this.m_Zoom));
        }

        static bool _near(PointF[] pts, Point p, float dist)
        {
            for (int i = 1; i < pts.Length; i++)
            {
                float dx = pts[i].X - pts[i - 1].X, dy = pts[i].Y - pts[i - 1].Y;
                float len = dx * dx + dy * dy;
                float t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - pts[i - 1].X) * dx + (p.Y - pts[i - 1].Y) * dy) / len));
                float x = pts[i - 1].X + t * dx - p.X, y = pts[i - 1].Y + t * dy - p.Y;
                if (x * x + y * y <= dist * dist)
                    return true;
            }
            return false;
        }
    }
}
