// Stand-in for MindFusion FlowChartX (the vendor library is not served by any registry): the diagram
// control. It keeps boxes, arrows and groups, draws them with GDI+ (document units are millimetres,
// scaled by ZoomFactor), selects an item by a click and shows its tooltip.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MindFusion.FlowChartX
{
    /// <summary>Диаграмма</summary>
    public class FlowChart : ScrollableControl
    {
        public FlowChart()
        {
            this.DoubleBuffered = true;
            this.AutoScroll = true;
            this.Selection = new Selection(this);
            m_Tip = new ToolTip();
        }

        internal List<Box> m_Boxes = new List<Box>();
        internal List<Arrow> m_Arrows = new List<Arrow>();
        ToolTip m_Tip;
        ChartObject m_TipObj;
        float m_Zoom = 100;
        RectangleF m_DocExtents = new RectangleF(0, 0, 210, 297);

        public Color ArrowColor { get; set; } = Color.Black;
        public Color BoxFrameColor { get; set; } = Color.Black;
        public Color TableFrameColor { get; set; } = Color.Black;
        /// <summary>
        /// In this stub, TableFrameColor and every setting from here to PrpArrowStartOrnt except
        /// TextFormat are only stored and never read. In FlowChartX they change how the chart is
        /// drawn and edited. For example, ShadowsStyle draws shadows, ArrowCrossings marks where
        /// arrows cross, and the cursor properties give mouse feedback.
        /// </summary>
        public EArrowCrossings ArrowCrossings { get; set; }
        public EAutoSize AutoSizeDoc { get; set; }
        public EShadowsStyle ShadowsStyle { get; set; }
        public Cursor CurArrowCannotCreate { get; set; }
        public Cursor CurArrowEnd { get; set; }
        public Cursor CurArrowStart { get; set; }
        public Cursor CurCannotCreate { get; set; }
        public Cursor CurHorzResize { get; set; }
        public Cursor CurMainDgnlResize { get; set; }
        public Cursor CurModify { get; set; }
        public Cursor CurPointer { get; set; }
        public Cursor CurSecDgnlResize { get; set; }
        public Cursor CurVertResize { get; set; }
        public Type DefaultControlType { get; set; }
        public Brush ExteriorBrush { get; set; }
        public Font InplaceEditFont { get; set; }
        public StringFormat TextFormat { get; } = new StringFormat();
        public EArrowAnchor BoxOutgAnchor { get; set; }
        public EArrowAnchor BoxIncmAnchor { get; set; }
        public EArrowStyle ArrowStyle { get; set; }
        public short ArrowSegments { get; set; } = 1;
        public EOrientation PrpArrowStartOrnt { get; set; }
        public Selection Selection { get; private set; }

        /// <summary>Блоки диаграммы</summary>
        public IList<Box> Boxes { get { return m_Boxes; } }
        /// <summary>Стрелки диаграммы</summary>
        public IList<Arrow> Arrows { get { return m_Arrows; } }

        /// <summary>Границы документа (мм)</summary>
        public RectangleF DocExtents
        {
            get { return m_DocExtents; }
            set { m_DocExtents = value; this.UpdateScroll(); }
        }

        /// <summary>Масштаб в процентах</summary>
        public float ZoomFactor
        {
            get { return m_Zoom; }
            set { m_Zoom = Math.Max(5, Math.Min(1000, value)); this.UpdateScroll(); }
        }

        public event EventHandler SelectionChanged;
        public event EventHandler<BoxConfirmArgs> BoxSelecting;
        public event EventHandler<ArrowConfirmArgs> ArrowSelecting;

        internal void OnSelectionChanged()
        {
            this.Invalidate();
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        public Box CreateBox(float x, float y, float width, float height)
        {
            Box b = new Box();
            b.TextFormat = (StringFormat)this.TextFormat.Clone();
            b.BoundingRect = new RectangleF(x, y, width, height);
            m_Boxes.Add(b);
            this.Invalidate();
            return b;
        }

        public Group CreateGroup(Box mainBox)
        {
            Group g = new Group() { Main = mainBox };
            mainBox.MainGroup = g;
            return g;
        }

        public Arrow CreateArrow(Box origin, Box destination)
        {
            Arrow a = new Arrow() { Origin = origin, Destination = destination, Style = this.ArrowStyle };
            m_Arrows.Add(a);
            this.Invalidate();
            return a;
        }

        public void ClearAll()
        {
            m_Boxes.Clear();
            m_Arrows.Clear();
            Selection.Boxes.Clear();
            Selection.Arrows.Clear();
            this.Invalidate();
        }

        /// <summary>Подогнать границы документа под все элементы</summary>
        public void FitDocToObjects(float margin)
        {
            if (m_Boxes.Count == 0)
                return;
            RectangleF r = m_Boxes[0].BoundingRect;
            foreach (Box b in m_Boxes)
                r = RectangleF.Union(r, b.BoundingRect);
            r.Inflate(margin, margin);
            this.DocExtents = r;
        }

        public void ScrollTo(float x, float y)
        {
            this.AutoScrollPosition = new Point(this.ToPixels(x - m_DocExtents.X), this.ToPixels(y - m_DocExtents.Y));
        }

        public void ZoomIn() { this.ZoomFactor = m_Zoom + 10; }
        public void ZoomOut() { this.ZoomFactor = m_Zoom - 10; }

        /// <summary>Масштаб, при котором весь документ виден</summary>
        public void ZoomToFit()
        {
            if (m_DocExtents.Width <= 0 || m_DocExtents.Height <= 0)
                return;
            float kx = this.ClientSize.Width / (m_DocExtents.Width * PixPerMm);
            float ky = this.ClientSize.Height / (m_DocExtents.Height * PixPerMm);
            this.ZoomFactor = Math.Min(kx, ky) * 100;
        }

        /// <summary>Картинка со всей диаграммой в текущем масштабе</summary>
        public Bitmap CreateBmpFromChart()
        {
            Bitmap bmp = new Bitmap(Math.Max(1, this.ToPixels(m_DocExtents.Width)), Math.Max(1, this.ToPixels(m_DocExtents.Height)));
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(this.BackColor);
                this.Draw(g, Point.Empty);
            }
            return bmp;
        }

        const float PixPerMm = 96f / 25.4f;
        int ToPixels(float mm) { return (int)(mm * PixPerMm * m_Zoom / 100); }

        RectangleF ToView(RectangleF r, Point offset)
        {
            float k = PixPerMm * m_Zoom / 100;
            return new RectangleF((r.X - m_DocExtents.X) * k + offset.X, (r.Y - m_DocExtents.Y) * k + offset.Y, r.Width * k, r.Height * k);
        }

        void UpdateScroll()
        {
            this.AutoScrollMinSize = new Size(this.ToPixels(m_DocExtents.Width), this.ToPixels(m_DocExtents.Height));
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            this.Draw(e.Graphics, this.AutoScrollPosition);
        }

        void Draw(Graphics g, Point offset)
        {
            float k = PixPerMm * m_Zoom / 100;
            using (Font font = new Font(this.Font.FontFamily, Math.Max(1f, 3.5f * k * 0.75f)))
            {
                foreach (Arrow a in m_Arrows)
                    this.DrawArrow(g, a, offset, font);
                foreach (Box b in m_Boxes)
                    this.DrawBox(g, b, offset, font);
            }
        }

        /// <summary>
        /// Box.Style is not read here, so every box is drawn as a rectangle, and Fit and Stretch
        /// both scale the picture keeping its proportions. FlowChartX draws Ellipse and
        /// RoundedRectangle boxes in those shapes, and Stretch fills the whole box.
        /// </summary>
        void DrawBox(Graphics g, Box b, Point offset, Font font)
        {
            RectangleF r = this.ToView(b.BoundingRect, offset);
            if (!b.Transparent)
            {
                using (Brush br = new SolidBrush(b.FillColor))
                    g.FillRectangle(br, r);
                using (Pen p = new Pen(this.BoxFrameColor))
                    g.DrawRectangle(p, r.X, r.Y, r.Width, r.Height);
            }
            if (b.Picture != null)
            {
                float sc = Math.Min(r.Width / b.Picture.Width, r.Height / b.Picture.Height);
                if (b.PicturePos == EImagePos.Center)
                    sc = 1;
                SizeF sz = new SizeF(b.Picture.Width * sc, b.Picture.Height * sc);
                g.DrawImage(b.Picture, r.X + (r.Width - sz.Width) / 2, r.Y + (r.Height - sz.Height) / 2, sz.Width, sz.Height);
            }
            else if (b.Transparent && b.AttachedTo == null)
            {
                // a box without a picture still shows where it is
                using (Pen p = new Pen(Color.Gray))
                    g.DrawEllipse(p, r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2);
            }
            if (!string.IsNullOrEmpty(b.Text))
            {
                RectangleF tr = b.AttachedTo != null ? new RectangleF(r.X, r.Y, r.Width, r.Height * 2) : r;
                g.DrawString(b.Text, font, Brushes.Black, tr, b.TextFormat);
            }
            if (this.Selection.Contains(b))
            {
                using (Pen p = new Pen(Color.Blue, 2) { DashStyle = DashStyle.Dash })
                    g.DrawRectangle(p, r.X - 2, r.Y - 2, r.Width + 4, r.Height + 4);
            }
        }

        static PointF ClipToRect(RectangleF r, PointF from, PointF to)
        {
            // the point where the segment from the centre of r toward "to" leaves r
            float dx = to.X - from.X, dy = to.Y - from.Y;
            if (dx == 0 && dy == 0)
                return from;
            float tx = dx == 0 ? float.MaxValue : (r.Width / 2) / Math.Abs(dx);
            float ty = dy == 0 ? float.MaxValue : (r.Height / 2) / Math.Abs(dy);
            float t = Math.Min(1, Math.Min(tx, ty));
            return new PointF(from.X + dx * t, from.Y + dy * t);
        }

        void DrawArrow(Graphics g, Arrow a, Point offset, Font font)
        {
            RectangleF r0 = this.ToView(a.Origin.BoundingRect, offset);
            RectangleF r1 = this.ToView(a.Destination.BoundingRect, offset);
            PointF c0 = new PointF(r0.X + r0.Width / 2, r0.Y + r0.Height / 2);
            PointF c1 = new PointF(r1.X + r1.Width / 2, r1.Y + r1.Height / 2);
            PointF p0 = ClipToRect(r0, c0, c1);
            PointF p1 = ClipToRect(r1, c1, c0);
            bool sel = this.Selection.Contains(a);
            using (Pen pen = new Pen(sel ? Color.Blue : this.ArrowColor, sel ? 2 : 1))
            {
                // Only Bezier arrows are curved in this stub. Polyline and Cascading arrows are
                // both drawn as one straight line, whatever ArrowSegments says. FlowChartX draws
                // Cascading arrows as right-angled segments.
                if (a.Style == EArrowStyle.Bezier)
                {
                    // a slight bow, so that two arrows between the same boxes stay apart
                    PointF n = new PointF(-(p1.Y - p0.Y) / 6, (p1.X - p0.X) / 6);
                    g.DrawBezier(pen, p0, new PointF(p0.X + (p1.X - p0.X) / 3 + n.X, p0.Y + (p1.Y - p0.Y) / 3 + n.Y),
                        new PointF(p0.X + 2 * (p1.X - p0.X) / 3 + n.X, p0.Y + 2 * (p1.Y - p0.Y) / 3 + n.Y), p1);
                }
                else
                    g.DrawLine(pen, p0, p1);
                if (a.ArrowHead != EArrowHead.None)
                {
                    double ang = Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);
                    float len = a.ArrowHeadSize * PixPerMm * m_Zoom / 100;
                    PointF[] head = new PointF[] { p1,
                        new PointF(p1.X - len * (float)Math.Cos(ang - 0.4), p1.Y - len * (float)Math.Sin(ang - 0.4)),
                        new PointF(p1.X - len * (float)Math.Cos(ang + 0.4), p1.Y - len * (float)Math.Sin(ang + 0.4)) };
                    using (Brush br = new SolidBrush(a.FillColor))
                        g.FillPolygon(br, head);
                    g.DrawPolygon(pen, head);
                }
            }
            if (!string.IsNullOrEmpty(a.Text))
            {
                using (Brush br = new SolidBrush(a.TextColor))
                    g.DrawString(a.Text, font, br, (p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2);
            }
        }

        /// <summary>Элемент под точкой окна (блоки важнее стрелок)</summary>
        public ChartObject GetObjectAt(Point pt)
        {
            for (int i = m_Boxes.Count - 1; i >= 0; i--)
            {
                if (this.ToView(m_Boxes[i].BoundingRect, this.AutoScrollPosition).Contains(pt))
                    return m_Boxes[i].AttachedTo != null ? m_Boxes[i].AttachedTo.Main : m_Boxes[i];
            }
            foreach (Arrow a in m_Arrows)
            {
                RectangleF r0 = this.ToView(a.Origin.BoundingRect, this.AutoScrollPosition);
                RectangleF r1 = this.ToView(a.Destination.BoundingRect, this.AutoScrollPosition);
                float x0 = r0.X + r0.Width / 2, y0 = r0.Y + r0.Height / 2, x1 = r1.X + r1.Width / 2, y1 = r1.Y + r1.Height / 2;
                float len2 = (x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0);
                if (len2 < 1)
                    continue;
                float t = Math.Max(0, Math.Min(1, ((pt.X - x0) * (x1 - x0) + (pt.Y - y0) * (y1 - y0)) / len2));
                float dx = x0 + t * (x1 - x0) - pt.X, dy = y0 + t * (y1 - y0) - pt.Y;
                if (dx * dx + dy * dy < 16)
                    return a;
            }
            return null;
        }

        /// <summary>
        /// A click here only selects an item. FlowChartX also lets the user create, move and resize
        /// items with the mouse.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();
            ChartObject obj = this.GetObjectAt(e.Location);
            if (obj is Box && BoxSelecting != null)
            {
                BoxConfirmArgs args = new BoxConfirmArgs(obj as Box);
                BoxSelecting(this, args);
                if (!args.Confirm)
                    return;
            }
            if (obj is Arrow && ArrowSelecting != null)
            {
                ArrowConfirmArgs args = new ArrowConfirmArgs(obj as Arrow);
                ArrowSelecting(this, args);
                if (!args.Confirm)
                    return;
            }
            this.Selection.Boxes.Clear();
            this.Selection.Arrows.Clear();
            if (obj != null)
                this.Selection.AddObject(obj);
            else
                this.OnSelectionChanged();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ChartObject obj = this.GetObjectAt(e.Location);
            if (obj == m_TipObj)
                return;
            m_TipObj = obj;
            m_Tip.SetToolTip(this, obj == null ? null : obj.ToolTip);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if ((Control.ModifierKeys & Keys.Control) != 0)
            {
                if (e.Delta > 0) this.ZoomIn(); else this.ZoomOut();
                return;
            }
            base.OnMouseWheel(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Tip.Dispose();
            base.Dispose(disposing);
        }
    }
}
