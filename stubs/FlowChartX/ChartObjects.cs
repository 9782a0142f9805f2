// Stand-in for MindFusion FlowChartX (the vendor library is not served by any registry): the chart items
// that GraphViewControl creates. Only the members its callers use.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MindFusion.FlowChartX
{
    public enum EArrowCrossings { Straight, Arcs, Cut }
    public enum EAutoSize { None, RightAndDown, AllDirections }
    public enum EShadowsStyle { None, OneLevel, ZOrder }
    public enum EArrowAnchor { NoAnchor, TopCenter, BottomCenter, LeftCenter, RightCenter, TopLeft, TopRight, BottomLeft, BottomRight }
    public enum EArrowStyle { Polyline, Bezier, Cascading }
    public enum EOrientation { Auto, Horizontal, Vertical }
    public enum EBoxStyle { Rectangle, Ellipse, RoundedRectangle }
    public enum EImagePos { Center, Fit, Stretch }
    public enum EArrowHead { None, Triangle, Arrow }

    /// <summary>Элемент диаграммы (блок или стрелка)</summary>
    public abstract class ChartObject
    {
        public object Tag { get; set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public Color FillColor { get; set; } = Color.White;
    }

    /// <summary>Блок: прямоугольник с картинкой и/или текстом</summary>
    public class Box : ChartObject
    {
        RectangleF m_Rect;
        internal Group MainGroup;
        internal Group AttachedTo;

        public EBoxStyle Style { get; set; }
        public Image Picture { get; set; }
        public EImagePos PicturePos { get; set; }
        public bool Transparent { get; set; }
        public bool IgnoreLayout { get; set; }
        public StringFormat TextFormat { get; set; } = new StringFormat();

        public RectangleF BoundingRect
        {
            get { return m_Rect; }
            set
            {
                RectangleF old = m_Rect;
                m_Rect = value;
                // attached boxes follow their group's main box
                if (MainGroup != null)
                    MainGroup.MainMoved(value.X - old.X, value.Y - old.Y);
            }
        }
    }

    /// <summary>Стрелка между двумя блоками</summary>
    public class Arrow : ChartObject
    {
        public Box Origin { get; internal set; }
        public Box Destination { get; internal set; }
        public EArrowStyle Style { get; set; }
        public EArrowHead ArrowHead { get; set; }
        public float ArrowHeadSize { get; set; } = 5;
        public EArrowHead ArrowBase { get; set; }
        public Color TextColor { get; set; } = Color.Black;
    }

    /// <summary>Группа: блоки, привязанные к главному, двигаются вместе с ним</summary>
    public class Group
    {
        internal Box Main;
        internal List<Box> Attached = new List<Box>();

        public bool AutoDeleteItems { get; set; }

        /// <summary>Привязать блок к углу главного (0 - левый верхний, 1 - правый верхний, 2 - правый нижний, 3 - левый нижний); смещение сохраняется</summary>
        public void AttachToCorner(Box box, int corner)
        {
            // The corner argument is ignored here. Attached boxes only follow shifts of the main
            // box's top-left point (see MainMoved), so resizing the main box leaves them where
            // they are. In FlowChartX, a box attached to a corner follows that corner.
            box.AttachedTo = this;
            Attached.Add(box);
        }

        internal void MainMoved(float dx, float dy)
        {
            foreach (Box b in Attached)
            {
                RectangleF r = b.BoundingRect;
                r.Offset(dx, dy);
                b.BoundingRect = r;
            }
        }
    }

    public class BoxConfirmArgs : EventArgs
    {
        public BoxConfirmArgs(Box box) { Box = box; Confirm = true; }
        public Box Box { get; private set; }
        public bool Confirm { get; set; }
    }

    public class ArrowConfirmArgs : EventArgs
    {
        public ArrowConfirmArgs(Arrow arrow) { Arrow = arrow; Confirm = true; }
        public Arrow Arrow { get; private set; }
        public bool Confirm { get; set; }
    }

    /// <summary>Список элементов с индексатором</summary>
    public class ChartObjectCollection<T> : List<T> where T : ChartObject
    {
    }

    /// <summary>Выделение на диаграмме</summary>
    public class Selection
    {
        internal Selection(FlowChart chart) { m_Chart = chart; }
        FlowChart m_Chart;

        public bool AllowMultiSel { get; set; } = true;
        public ChartObjectCollection<Box> Boxes { get; } = new ChartObjectCollection<Box>();
        public ChartObjectCollection<Arrow> Arrows { get; } = new ChartObjectCollection<Arrow>();

        /// <summary>Добавить элемент к выделению</summary>
        public void AddObject(ChartObject obj)
        {
            if (!AllowMultiSel)
            {
                Boxes.Clear();
                Arrows.Clear();
            }
            if (obj is Box)
                Boxes.Add(obj as Box);
            else if (obj is Arrow)
                Arrows.Add(obj as Arrow);
            m_Chart.OnSelectionChanged();
        }

        internal bool Contains(ChartObject obj)
        {
            return Boxes.Contains(obj as Box) || Arrows.Contains(obj as Arrow);
        }
    }
}
