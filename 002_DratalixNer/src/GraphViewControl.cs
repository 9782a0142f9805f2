/*
 * A WinForms user control that draws a list of Referent objects as a MindFusion FlowChartX
 * diagram. Each referent becomes an icon box grouped with a caption box, and each slot whose value
 * is another shown referent becomes an arrow. Assigning Objects or ViewType calls RepaintAll.
 * RepaintAll builds the chart control on first use, marks connected referents through their Tag,
 * draws boxes and then arrows, and can run one of three layout engines with a budget scaled by the
 * object count. The Links dictionary maps referents and slots to chart objects. Counter fields
 * mute selection events and mouse input while the chart is redrawn or while subscribers are
 * notified.
 */
namespace Dratalix.Ner
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Контрол для отображения графов сущностей
    /// </summary>
    public class GraphViewControl : UserControl
    {
        // ==============================================================
        // COMPONENTS

        private MindFusion.FlowChartX.LayoutSystem.LayeredLayout layeredLayout1 = null;
        private MindFusion.FlowChartX.LayoutSystem.GridLayout gridLayout1 = null;
        /// <summary>
        /// Stays null until InnerInitializeComponent first runs. That happens on the first
        /// RepaintAll or when a non-empty Objects list is replaced. The zoom and bitmap methods
        /// rely on it existing.
        /// </summary>
        private MyFlowChart flowChart = null;
        private MindFusion.FlowChartX.LayoutSystem.SpringLayout springLayout1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public GraphViewControl()
        {
            // Only sets the name and size; the chart control itself is built later and on demand.
            InitializeComponent();
        }

        /// <summary>
        /// The three layout engines are created once, and the null checks stop OnLayoutProgress
        /// from being subscribed twice. The chart control, in contrast, is rebuilt on every call:
        /// any existing one is removed from Controls and disposed before a fresh one is configured,
        /// hooked to the selection handlers and docked to fill the control.
        /// </summary>
        private void InnerInitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(this.GetType());
            if (this.layeredLayout1 == null)
            {
                this.layeredLayout1 = new MindFusion.FlowChartX.LayoutSystem.LayeredLayout();
                this.layeredLayout1.Direction = MindFusion.FlowChartX.LayoutSystem.Direction.LeftToRight;
                this.layeredLayout1.LayerDistance = 40F;
                this.layeredLayout1.NodeDistance = 30F;
                this.layeredLayout1.XGap = 20F;
                this.layeredLayout1.YGap = 10F;
                this.layeredLayout1.Progress += OnLayoutProgress;
            }
            if (this.gridLayout1 == null)
            {
                this.gridLayout1 = new MindFusion.FlowChartX.LayoutSystem.GridLayout();
                this.gridLayout1.GridSize = 40F;
                this.gridLayout1.Iterations = 2000;
                this.gridLayout1.Progress += OnLayoutProgress;
            }
            if (springLayout1 == null)
            {
                this.springLayout1 = new MindFusion.FlowChartX.LayoutSystem.SpringLayout();
                this.springLayout1.EnableClusters = true;
                this.springLayout1.MinimizeCrossings = true;
                this.springLayout1.NodeDistance = 40F;
                this.springLayout1.Progress += OnLayoutProgress;
            }
            this.SuspendLayout(); 
            if (this.flowChart != null)
            {
                this.Controls.Remove(this.flowChart);
                this.flowChart.Dispose();
                this.flowChart = null;
            }
            this.flowChart = new MyFlowChart();
            this.flowChart.ArrowColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.flowChart.ArrowCrossings = MindFusion.FlowChartX.EArrowCrossings.Cut;
            this.flowChart.AutoSizeDoc = MindFusion.FlowChartX.EAutoSize.RightAndDown;
            this.flowChart.BoxFrameColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.flowChart.CurArrowCannotCreate = Cursors.No;
            this.flowChart.CurArrowEnd = Cursors.Hand;
            this.flowChart.CurArrowStart = Cursors.Hand;
            this.flowChart.CurCannotCreate = Cursors.No;
            this.flowChart.CurHorzResize = Cursors.SizeWE;
            this.flowChart.CurMainDgnlResize = Cursors.SizeNWSE;
            this.flowChart.CurModify = Cursors.SizeAll;
            this.flowChart.CurPointer = Cursors.Arrow;
            this.flowChart.CurSecDgnlResize = Cursors.SizeNESW;
            this.flowChart.CurVertResize = Cursors.SizeNS;
            this.flowChart.DefaultControlType = typeof(Button);
            this.flowChart.DocExtents = ((RectangleF)(resources.GetObject("flowChart.DocExtents")));
            this.flowChart.ExteriorBrush = null;
            this.flowChart.InplaceEditFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.flowChart.Location = new System.Drawing.Point(0, 0);
            this.flowChart.Name = "flowChart";
            this.flowChart.ShadowsStyle = MindFusion.FlowChartX.EShadowsStyle.None;
            this.flowChart.Size = new Size(this.Width, this.Height);
            this.flowChart.TabIndex = 3;
            this.flowChart.TableFrameColor = Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.flowChart.TextFormat.Alignment = System.Drawing.StringAlignment.Center;
            this.flowChart.TextFormat.FormatFlags = System.Drawing.StringFormatFlags.NoFontFallback;
            this.flowChart.TextFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            this.flowChart.TextFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            this.flowChart.TextFormat.Trimming = System.Drawing.StringTrimming.Character;
            this.flowChart.ZoomFactor = 70F;
            this.flowChart.SelectionChanged += flowChart_SelectionChanged;
            this.flowChart.ArrowSelecting += flowChart_ArrowSelecting;
            this.flowChart.BoxSelecting += flowChart_BoxSelecting;

            this.flowChart.BackColor = Color.FromKnownColor(KnownColor.Window);
            this.flowChart.Selection.AllowMultiSel = false;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.flowChart);
            this.flowChart.Dock = DockStyle.Fill;
            this.Name = "GraphViewerComponent";
            this.Size = new Size(521, 328);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// True when the most recently assigned list holds at least one referent of type "LINK". In
        /// that mode only LINK referents and those whose "OBJECT" string value is "true" are kept
        /// and followed as arrow targets.
        /// </summary>
        bool m_LinkRegime = false;
        List<Dratalix.Ner.Referent> m_Objects;

        /// <summary>
        /// Базовый язык
        /// </summary>
        public Dratalix.Morph.MorphLang BaseLanguage;

        /// <summary>
        /// Список отображаемых объектов
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Список отображаемых объектов")]
        [DefaultValue(null)]
        public List<Dratalix.Ner.Referent> Objects
        {
            get
            {
                // Created lazily, so the getter never returns null; RepaintAll reads Count without
                // a check.
                if (m_Objects == null) m_Objects = new List<Dratalix.Ner.Referent>();
                return m_Objects;
            }
            set
            {
                if (this.DesignMode)
                    return;
                // When the old list had items, the chart control holding the old diagram is thrown
                // away and a new one is built before the redraw.
                if (m_Objects != null && m_Objects.Count > 0)
                    InnerInitializeComponent();
                m_LinkRegime = false;
                if (value != null)
                {
                    foreach (Referent r in value)
                    {
                        if (r.TypeName == "LINK")
                        {
                            m_LinkRegime = true;
                            break;
                        }
                    }
                }
                // Without LINK items the caller's list reference itself is stored. In link mode a
                // filtered copy is stored instead.
                if (!m_LinkRegime)
                    m_Objects = value;
                else
                {
                    m_Objects = new List<Referent>();
                    foreach (Referent r in value)
                    {
                        // Example: for an input of {A of type LINK, B with OBJECT "true", C of
                        // another type}, the stored list is {A, B}.
                        if (r.TypeName == "LINK" || r.GetStringValue("OBJECT") == "true")
                            m_Objects.Add(r);
                    }
                }
                // Redraws in full unless the current view is Legend.
                OnObjectsChanged();
            }
        }

        /// <summary>
        /// Текущий элемент графа (объект или связь)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Текущий (выделенный) элемент графа")]
        [DefaultValue(null)]
        public object CurrentElement
        {
            get
            {
                if (flowChart == null)
                    return null;
                if (flowChart.Selection == null)
                    return null;
                // The box check runs before the arrow check. A single selected icon or caption box
                // yields the referent, because DrawItem tags both with it. A single arrow yields
                // its Slot. Anything else yields null.
                if (flowChart.Selection.Boxes != null && flowChart.Selection.Boxes.Count == 1)
                {
                    MindFusion.FlowChartX.Box box = flowChart.Selection.Boxes[0];
                    return box.Tag;
                }
                if (flowChart.Selection.Arrows != null && flowChart.Selection.Arrows.Count == 1)
                {
                    return flowChart.Selection.Arrows[0].Tag;
                }
                return null;
            }
            set
            {
                if (this.DesignMode)
                    return;
                if (flowChart == null)
                    return;
                // Only box selection is cleared here. A value that is not a key in Links (any
                // object other than a drawn referent or slot) leaves nothing selected.
                flowChart.Selection.Boxes.Clear();
                if (value == null)
                    return;
                MindFusion.FlowChartX.ChartObject cur;
                if (!Links.TryGetValue(value, out cur))
                    return;
                flowChart.Selection.AddObject(cur);
            }
        }

        /// <summary>
        /// Событие изменения текущего элемента
        /// </summary>
        [Description("Событие изменения текущего элемента")]
        public event System.EventHandler CurrentElementChanged;

        void flowChart_SelectionChanged(object sender, System.EventArgs e)
        {
            // While the static counter is above zero, MyFlowChart drops mouse input, so handlers
            // run without interleaved mouse processing. During redraw and layout, fIgnoreSelection
            // is above zero and the event is not raised.
            m_IgnoreMovingMouse++;
            if (CurrentElementChanged != null && fIgnoreSelection == 0)
                CurrentElementChanged(sender, e);
            m_IgnoreMovingMouse--;
        }

        GraphViewType fViewType = GraphViewType.Grid;
        /// <summary>
        /// Тип просмотра графа сущностей
        /// </summary>
        [DefaultValue(GraphViewType.Grid)]
        [Description("Тип отображаемого графа")]
        public GraphViewType ViewType
        {
            get { return fViewType; }
            set
            {
                if (this.DesignMode)
                    return;
                // With false, RepaintAll only re-arranges the existing boxes for Layered, Spring
                // and Grid. Other view types get a full rebuild.
                this.fViewType = value;
                this.RepaintAll(false);
            }
        }

        /// <summary>
        /// Событие, инициализирующее отображение графа
        /// </summary>
        public event System.EventHandler BeginDrawing;

        /// <summary>
        /// Событие завершения отображения графа
        /// </summary>
        public event System.EventHandler EndDrawing;

        /// <summary>
        /// Событие изменения прогресса отображения графа
        /// </summary>
        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;


        /// <summary>
        /// Reset at the start of every RepaintAll. It is checked before the layout step and
        /// returned as false from OnProgress.
        /// </summary>
        bool fBreaked = false;

        /// <summary>
        /// Прервать отображение (если отображение выполняется в отдельном потоке)
        /// </summary>
        public void Break()
        {
            this.fBreaked = true;
        }

        bool OnProgress(int val, int maxval)
        {
            if (this.ProgressChanged != null)
            {
                // Converts to a percentage, giving 0 when maxval is 0. With two stages each stage
                // fills half the range. For example, val 30 and maxval 60 give 50; in stage 1 of 2
                // that becomes 25 + 50 = 75.
                int prog = (maxval == 0 ? 0 : (val * 100) / maxval);
                if (fProgressStages == 2)
                {
                    prog = prog / 2;
                    if (fProgressStage > 0)
                        prog += 50;
                }
                ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(prog, null));
            }
            // Returns false once Break has been called since the last RepaintAll.
            return !fBreaked;
        }
        /// <summary>
        /// Shared Progress handler for all three layout engines.
        /// </summary>
        private void OnLayoutProgress(int val, int maxval)
        {
            OnProgress(val, maxval);
        }

        /// <summary>
        /// Увеличить масштаб
        /// </summary>
        public void ZoomInc()
        {
            // Needs the chart to exist already; see flowChart.
            flowChart.ZoomIn();
        }

        /// <summary>
        /// Уменьшить масштаб
        /// </summary>
        public void ZoomDec()
        {
            flowChart.ZoomOut();
        }

        /// <summary>
        /// Показать всю страницу
        /// </summary>
        public void ZoomFitPage()
        {
            // Fits the whole diagram into the visible area.
            flowChart.ZoomToFit();
        }

        void flowChart_BoxSelecting(object sender, MindFusion.FlowChartX.BoxConfirmArgs e)
        {
            // Every box selection request is accepted.
            e.Confirm = true;
        }

        void flowChart_ArrowSelecting(object sender, MindFusion.FlowChartX.ArrowConfirmArgs e)
        {
            // Every arrow selection request is accepted.
            e.Confirm = true;
        }

        /// <summary>
        /// 2 when a full rebuild is followed by layout; OnProgress then maps drawing to 0–50 and
        /// layout to 50–100.
        /// </summary>
        int fProgressStages = 1;
        /// <summary>
        /// 0 while boxes and arrows are drawn, 1 once layout begins.
        /// </summary>
        int fProgressStage = 0;
        /// <summary>
        /// Nesting counter, raised around redraw and layout; while above zero,
        /// CurrentElementChanged is not raised.
        /// </summary>
        int fIgnoreSelection = 0;
        /// <summary>
        /// Static, so it is shared by every instance and read by each MyFlowChart.
        /// </summary>
        static int m_IgnoreMovingMouse = 0;
        /// <summary>
        /// RepaintAll returns immediately while this is above zero.
        /// </summary>
        int fIgnoreDraw = 0;

        // ==============================================================
        // PRIVATE

        private void OnObjectsChanged()
        {
            if (this.DesignMode)
                return;
            // Legend views are left as they are when the list changes.
            if (this.ViewType == GraphViewType.Legend)
                return;
            this.RepaintAll(true);
        }

        /// <summary>
        /// Создать BMP-картинку по изображению графа
        /// </summary>
        /// <param name="zoom">Масштаб (по умолчанию, если 0, то созданный)</param>
        /// <returns>BMP-картинка</returns>
        public System.Drawing.Bitmap CreateBmpFromChart(float zoom = 0)
        {
            try
            {
                // A positive zoom is written to the chart's ZoomFactor and stays in effect after
                // the bitmap is made.
                if(zoom > 0)
                {
                    this.flowChart.ZoomFactor = zoom;
                }
                return flowChart.CreateBmpFromChart();
            }
            catch(Exception)
            {
                // On any exception, such as a chart not yet built, a blank 100x100 bitmap is
                // returned instead.
                return new Bitmap(100, 100);
            }
        }

        /// <summary>
        /// One builder reused by MakeHint and emptied at the start of each wrap.
        /// </summary>
        System.Text.StringBuilder fStrBuild = new StringBuilder();
        /// <summary>
        /// Returns strings of 40 characters or fewer unchanged, and null as an empty string. Longer
        /// text is cut into chunks. A chunk ends just after the first space met once more than 40
        /// characters have passed since the chunk start or the last CR/LF, and chunks are joined
        /// with CRLF. Example: 45 'a's, a space, then "bbb" gives the 45 'a's and the space, CRLF,
        /// then "bbb".
        /// </summary>
        private string MakeHint(string str)
        {
            if (str == null)
                return "";
            int len = 40;
            if (str.Length <= len)
                return str;
            fStrBuild.Length = 0;
            int j1;
            for (int ii = 0; ii < str.Length; ii = j1)
            {
                int kk = 0;
                j1 = ii + 1;
                for (; j1 < str.Length; j1++)
                {
                    if (str[j1] == '\r' || str[j1] == '\n') kk = 0;
                    else
                    {
                        kk++;
                        if (kk > len && str[j1] == ' ')
                        {
                            j1++; break;
                        }
                    }
                }
                if (ii > 0)
                    fStrBuild.Append("\r\n");
                fStrBuild.Append(str.Substring(ii, j1 - ii));
            }
            return fStrBuild.ToString();
        }

        static GraphViewControl()
        {
            
        }
        /// <summary>
        /// Maps each drawn Referent to its icon box and each drawn Slot to its arrow. It is cleared
        /// together with the chart on a full rebuild. It prevents duplicate boxes and arrows and
        /// lets CurrentElement find a chart object from a model object.
        /// </summary>
        Dictionary<object, MindFusion.FlowChartX.ChartObject> Links = new Dictionary<object, MindFusion.FlowChartX.ChartObject>();

        bool IsArrangedType(GraphViewType typ)
        {
            // Only these three views run a layout engine. Vertical, Horizontal and Legend keep
            // whatever positions drawing produced.
            if (typ == GraphViewType.Layered || typ == GraphViewType.Spring || typ == GraphViewType.Grid)
                return true;
            return false;
        }

        void ArrangeChart(GraphViewType typ)
        {
            // The budget depends on the size of the whole Objects list, not on how many boxes were
            // drawn. For example, 120 objects give Layered a TimeLimit of 300, Spring 10
            // iterations and Grid 10 iterations.
            int cou = this.Objects.Count;
            // Raised so that selection changes caused by layout do not reach CurrentElementChanged
            // subscribers. Because the catch swallows every exception, the decrement below always
            // runs.
            this.fIgnoreSelection++;
            try
            {
                switch (typ)
                {
                    case GraphViewType.Layered:
                        if (cou < 50)
                            this.layeredLayout1.TimeLimit = 1000;
                        else if (cou < 100)
                            this.layeredLayout1.TimeLimit = 500;
                        else if (cou < 150)
                            this.layeredLayout1.TimeLimit = 300;
                        else if (cou < 200)
                            this.layeredLayout1.TimeLimit = 100;
                        else if (cou < 300)
                            this.layeredLayout1.TimeLimit = 50;
                        else if (cou < 400)
                            this.layeredLayout1.TimeLimit = 30;
                        else if (cou < 500)
                            this.layeredLayout1.TimeLimit = 10;
                        else
                            this.layeredLayout1.TimeLimit = 5;
                        this.layeredLayout1.Arrange(this.flowChart);
                        break;
                    case GraphViewType.Spring:
                        if (cou < 50)
                            this.springLayout1.IterationCount = 30;
                        else if (cou < 100)
                            this.springLayout1.IterationCount = 20;
                        else if (cou < 150)
                            this.springLayout1.IterationCount = 10;
                        else if (cou < 200)
                            this.springLayout1.IterationCount = 8;
                        else if (cou < 300)
                            this.springLayout1.IterationCount = 7;
                        else if (cou < 400)
                            this.springLayout1.IterationCount = 6;
                        else
                            this.springLayout1.IterationCount = 4;
                        this.springLayout1.Arrange(this.flowChart);
                        break;
                    case GraphViewType.Grid:
                        if (cou < 50)
                            this.gridLayout1.Iterations = 30;
                        else if (cou < 100)
                            this.gridLayout1.Iterations = 20;
                        else if (cou < 150)
                            this.gridLayout1.Iterations = 10;
                        else if (cou < 200)
                            this.gridLayout1.Iterations = 8;
                        else if (cou < 300)
                            this.gridLayout1.Iterations = 7;
                        else if (cou < 400)
                            this.gridLayout1.Iterations = 6;
                        else
                            this.gridLayout1.Iterations = 4;
                        this.gridLayout1.Arrange(this.flowChart);
                        break;
                }
                // Shrinks the document to the objects with a margin of 10 and scrolls to its
                // top-left corner. This also runs for views that have no matching case.
                this.flowChart.FitDocToObjects(10);
                this.flowChart.ScrollTo(this.flowChart.DocExtents.X, this.flowChart.DocExtents.Y);
            }
            catch (System.Exception )
            {
            }
            this.fIgnoreSelection--;
        }

        /// <summary>
        /// With false and an arranged view, only the layout is re-run on the existing chart.
        /// Otherwise the chart is cleared and rebuilt from Objects, then laid out if the view calls
        /// for it. BeginDrawing and EndDrawing fire in both paths, but not when the list is empty.
        /// </summary>
        private void RepaintAll(bool objectsChanged)
        {
           this.fBreaked = false;
            if (this.fIgnoreDraw > 0)
                return;
            if (this.DesignMode)
                return;
            if (flowChart == null)
                InnerInitializeComponent();
            if (Objects.Count == 0)
            {
                // An empty list just clears the chart and raises no drawing events.
                flowChart.ClearAll();
                return;
            }

            fProgressStages = 1;
            fProgressStage = 0;
            if (BeginDrawing != null)
                BeginDrawing(this, System.EventArgs.Empty);
            if (IsArrangedType(this.ViewType) && !objectsChanged)
            {
                ArrangeChart(this.ViewType);
                if (EndDrawing != null)
                    EndDrawing(this, System.EventArgs.Empty);
                return;
            }

            if (IsArrangedType(this.ViewType))
                fProgressStages = 2;

           this.fIgnoreSelection++;
            // Clearing the chart and clearing Links together keeps the dictionary in step with the
            // chart objects that actually exist.
            flowChart.ClearAll();
            flowChart.BoxOutgAnchor = MindFusion.FlowChartX.EArrowAnchor.BottomRight;
            flowChart.BoxIncmAnchor = MindFusion.FlowChartX.EArrowAnchor.TopCenter;
            flowChart.ArrowStyle = MindFusion.FlowChartX.EArrowStyle.Cascading;
            flowChart.ArrowSegments = 2;
            flowChart.PrpArrowStartOrnt = MindFusion.FlowChartX.EOrientation.Vertical;
            flowChart.SuspendLayout();
            Links.Clear();

            try
            {
                // Referent.Tag is overwritten here and used as a marker. After the next loop it is
                // non-null exactly for referents that reference, or are referenced by, another
                // listed referent that is not hidden.
                foreach (Referent r in this.Objects)
                {
                    r.Tag = null;
                }
                foreach (Referent r0 in this.Objects)
                {
                    if (r0.InstanceOf != null && r0.InstanceOf.HideInGraph)
                        continue;
                    foreach (Slot r in r0.Slots)
                    {
                        if (r.Value is Referent)
                        {
                            Referent obj = r.Value as Referent;
                            if (m_LinkRegime && (obj.TypeName != "LINK" && obj.GetStringValue("OBJECT") != "true"))
                                continue;
                            if (obj.InstanceOf != null && obj.InstanceOf.HideInGraph)
                                continue;
                            // The Contains call is a linear search of the list, done for every
                            // referent-valued slot.
                            if (this.Objects.Contains(obj))
                            {
                                obj.Tag = r0;
                                r0.Tag = r0;
                            }
                        }
                    }
                }
                int cou = 0;
                foreach (Referent r0 in this.Objects)
                {
                    // Connected referents that are not dates are drawn first. This stops after the
                    // 301st box, since cou is checked after the increment.
                    if (r0.Tag != null && r0.TypeName != "DATE" && r0.TypeName != "DATERANGE")
                    {
                        DrawItem(r0, true);
                        cou++;
                        if (cou > 300)
                            break;
                    }
                }
                // Dates continue the same counter. If 30 or more boxes were already drawn, only
                // one date box is added before the break.
                foreach (Referent r0 in this.Objects)
                {
                    if (r0.Tag != null)
                    {
                        if (r0.TypeName == "DATE" || r0.TypeName == "DATERANGE")
                        {
                            DrawItem(r0, true);
                            cou++;
                            if (cou > 30)
                                break;
                        }
                    }
                }
                // Arrows are drawn after all boxes so their source boxes exist. A target without a
                // box, such as a date skipped above, is created on demand by DrawReference.
                foreach (Referent r0 in this.Objects)
                {
                    if (r0.Tag != null)
                    {
                        DrawObjectRefs(r0);
                    }
                }
                // Unconnected, non-hidden referents are added only while 30 or fewer boxes exist
                // in total.
                foreach (Referent r0 in this.Objects)
                {
                    if (r0.Tag != null)
                        continue;
                    if (r0.InstanceOf != null && r0.InstanceOf.HideInGraph)
                        continue;
                    if (cou > 30)
                        break;
                    DrawItem(r0, true);
                    cou++;
                }
                this.fProgressStage++;
                // Layout is skipped when Break was called during drawing.
                if (!this.fBreaked && IsArrangedType(this.ViewType))
                    ArrangeChart(this.ViewType);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {

                    // Runs after every rebuild, even after an exception. It fits the document with
                    // no margin, which replaces the margin of 10 set by ArrangeChart.
                    flowChart.FitDocToObjects(0);
                    flowChart.ScrollTo(flowChart.DocExtents.X, flowChart.DocExtents.Y);
                }
                catch (Exception)
                {
                }
                flowChart.ResumeLayout();
                // Balances the increment made before ClearAll, so selection events resume even if
                // drawing failed.
                this.fIgnoreSelection--;
                if (EndDrawing != null)
                    EndDrawing(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the existing icon for obj if there is one. Otherwise, when asked and obj is a
        /// Referent, it builds one. The new icon is a 16x16 transparent picture box at the origin,
        /// grouped with a 32x10 caption box centred beneath it. Only the icon is stored in Links,
        /// so arrows always connect icons.
        /// </summary>
        MindFusion.FlowChartX.Box DrawItem(object obj, bool createBoxIfNotExist)
        {
            MindFusion.FlowChartX.ChartObject v;
            if (Links.TryGetValue(obj, out v))
                return v as MindFusion.FlowChartX.Box;
            if (!createBoxIfNotExist)
                return null;
            if (!(obj is Referent))
                return null;
            int leftX = 0;
            int topY = 0;
            int boxSize = 16;
            MindFusion.FlowChartX.Box image = flowChart.CreateBox(leftX, topY, boxSize, boxSize);
            image.Style = MindFusion.FlowChartX.EBoxStyle.Rectangle;
            image.Picture = GuiHelper.GetImage(obj as Referent);
            image.PicturePos = MindFusion.FlowChartX.EImagePos.Fit;
            image.Transparent = true;
            MindFusion.FlowChartX.Group gr = flowChart.CreateGroup(image);
            // Deleting the icon also deletes the caption attached to its group.
            gr.AutoDeleteItems = true;
            
            // Centres the caption under the icon: x = 0 - (32 - 16) / 2 = -8 for the 16-wide icon.
            MindFusion.FlowChartX.Box label = flowChart.CreateBox(leftX - (boxSize * 2 - (int)image.BoundingRect.Width) / 2, 
                topY + boxSize, boxSize * 2, 10);
            label.Style = MindFusion.FlowChartX.EBoxStyle.Rectangle;
            label.Transparent = true;
            label.Text = GuiHelper.GetCaption(obj as Referent, this.BaseLanguage);
            label.ToolTip = GuiHelper.GetDescription(obj as Referent, this.BaseLanguage, true, true);
            label.TextFormat.Alignment = StringAlignment.Center;
            label.TextFormat.LineAlignment = StringAlignment.Near;
            gr.AttachToCorner(label, 2);

            // Layout engines move only the icons; the caption follows through the group
            // attachment.
            label.IgnoreLayout = true;
            label.Tag = obj;
            // Referents that carry OntologyItems get a yellow caption.
            if ((obj as Referent).OntologyItems != null)
                label.FillColor = Color.Yellow;
            Links.Add(obj, image);
            image.Tag = obj;
            image.ToolTip = label.ToolTip;

            return image;
        }
        /// <summary>
        /// Tries to draw an arrow for every slot of obj; DrawReference decides which slots qualify.
        /// </summary>
        void DrawObjectRefs(Referent obj)
        {
            foreach (Slot r in obj.Slots)
            {
                DrawReference(r);
            }
        }
        MindFusion.FlowChartX.Arrow DrawReference(Slot r)
        {
            // No arrow is drawn for a missing slot or owner, or for a value that is not a
            // Referent.
            if (r == null || r.Owner == null || !(r.Value is Referent))
                return null;
            // Values whose ParentReferent is the slot owner get no arrow.
            if ((r.Value as Referent).ParentReferent == r.Owner)
                return null;
            // Targets that the marking pass did not mark as connected are skipped.
            if ((r.Value as Referent).Tag == null)
                return null;
            Referent link = r.Value as Referent;
            if (m_LinkRegime)
            {
                if (link.TypeName != "LINK" && link.GetStringValue("OBJECT") != "true")
                    return null;
            }
            MindFusion.FlowChartX.ChartObject v;
            // Keyed by the Slot, so a slot gets at most one arrow even when DrawObjectRefs
            // revisits it.
            if (Links.TryGetValue(r, out v))
                return v as MindFusion.FlowChartX.Arrow;
            // The source must already have a box and is not created here. The target box is
            // created if missing, possibly beyond the box limits set in RepaintAll.
            MindFusion.FlowChartX.ChartObject from = DrawItem(r.Owner, false);
            MindFusion.FlowChartX.ChartObject to = DrawItem(r.Value, true);
            if (from == null || to == null)
                return null;
            MindFusion.FlowChartX.Arrow res = this.flowChart.CreateArrow(from as MindFusion.FlowChartX.Box, to as MindFusion.FlowChartX.Box);
            res.Style = MindFusion.FlowChartX.EArrowStyle.Bezier;
            res.ArrowHead = MindFusion.FlowChartX.EArrowHead.Triangle;
            res.ArrowHeadSize = 5;
            res.ArrowBase = MindFusion.FlowChartX.EArrowHead.None;
            // Colouring: "GENERAL" slots are white with green text. Slots pointing to the owner's
            // own parent are green with red text. All others are yellow with red text.
            if (r.TypeName == "GENERAL")
            {
                res.FillColor = Color.White;
                res.TextColor = Color.Green;
            }
            else if (r.Value is Referent && r.Owner.ParentReferent == r.Value)
            {
                res.FillColor = Color.Green;
                res.TextColor = Color.Red;
            }
            else
            {
                res.FillColor = Color.Yellow;
                res.TextColor = Color.Red;
            }
            res.Text = GuiHelper.GetCaption(r, this.BaseLanguage);
            res.ToolTip = GuiHelper.GetDescription(r, this.BaseLanguage, true, true);
            // The Tag is the Slot, which CurrentElement returns when this arrow alone is selected.
            res.Tag = r;
            Links.Add(r, res);
            return res;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Only the components container is disposed here. The chart control is a child in
                // Controls, and the base Control disposal handles it.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GraphViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "GraphViewControl";
            this.Size = new System.Drawing.Size(399, 292);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Типы отображения графа
        /// </summary>
        public enum GraphViewType
        {
            /// <summary>
            /// Вертикально
            /// </summary>
            Vertical,

            /// <summary>
            /// Горизонтально
            /// </summary>
            Horizontal,

            /// <summary>
            /// Иерархически
            /// </summary>
            Layered,

            /// <summary>
            /// Пружинкой
            /// </summary>
            Spring,

            /// <summary>
            /// Матрицей (по умолчанию)
            /// </summary>
            Grid,

            /// <summary>
            /// Легенда (Объект-Ссылка-Объект)
            /// </summary>
            Legend
        };

        /// <summary>
        /// A chart subclass that drops mouse move, hover, enter, leave, click, button, capture and
        /// wheel events while the static counter in GraphViewControl is above zero. During that
        /// time, no mouse input reaches the chart of any GraphViewControl.
        /// </summary>
        private class MyFlowChart : MindFusion.FlowChartX.FlowChart
        {
            protected override void OnMouseMove(MouseEventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseMove(e);
            }
            protected override void OnMouseHover(EventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseHover(e);
            }
            protected override void OnMouseLeave(EventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseLeave(e);
            }
            protected override void OnMouseCaptureChanged(EventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseCaptureChanged(e);
            }
            protected override void OnMouseClick(MouseEventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseClick(e);
            }
            protected override void OnMouseDoubleClick(MouseEventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseDoubleClick(e);
            }
            protected override void OnMouseEnter(EventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseEnter(e);
            }
            protected override void OnMouseDown(MouseEventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseDown(e);
            }
            protected override void OnMouseUp(MouseEventArgs e)
            {
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseUp(e);
            }
            protected override void OnMouseWheel(MouseEventArgs e)
            {
                // Wheel input is included, so wheel scrolling and zooming are also ignored during
                // that window.
                if (GraphViewControl.m_IgnoreMovingMouse == 0)
                    base.OnMouseWheel(e);
            }
        }
    }
}
