/*
 * Combines an image viewer and the text control in a split view of one page and keeps their
 * current rectangle in step. Setting Target picks the image to show and hands the page to both
 * children; choosing a rectangle in either child selects it in the other and raises
 * CurrentChanged. The m_Ignore counter makes both handlers return at once while CurrentRect is set
 * from outside, so that assignment neither echoes back nor raises CurrentChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dratalix.Unitext.Gui
{
    /// <summary>
    /// Вид одной страницы с возможностью правки содержимого
    /// </summary>
    public partial class UnilayPageControl : UserControl
    {
        public UnilayPageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Целевая страница
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UnilayPage Target
        {
            get { return this.m_Target; }
            set 
            { 
                this.m_Target = value;
                // Image source: the page's own image if it has one, else the first rectangle that
                // has one, else none.
                if (value == null)
                    this.imageViewerControl1.TargetObject = null;
                else if (value.ImageContent != null)
                    this.imageViewerControl1.TargetObject = value.ImageContent;
                else
                {
                    this.imageViewerControl1.TargetObject = null;
                    foreach (UnilayRectangle r in value.Rects)
                    {
                        if (r.ImageContent != null)
                        {
                            this.imageViewerControl1.TargetObject = r.ImageContent;
                            break;
                        }
                    }
                }
                this.imageViewerControl1.TargetPage = value;
                this.layoutTextsControl1.TargetPage = value;
            }
        }
        UnilayPage m_Target;

        /// <summary>
        /// Выбранный в данный момент прямоугольник
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UnilayRectangle CurrentRect
        {
            get { return this.imageViewerControl1.CurrentRect; }
            set
            {
                this.m_Ignore = 1;
                this.imageViewerControl1.CurrentRect = value;
                // SelectRect keeps the text control's own event quiet, so only the image viewer's
                // event is blocked by m_Ignore here.
                this.layoutTextsControl1.SelectRect(value);
                this.m_Ignore = 0;
            }
        }

        /// <summary>
        /// Событие при изменении текущего объекта
        /// </summary>
        public event EventHandler CurrentChanged;

        int m_Ignore;

        private void imageViewerControl1_CurrentRectChanged(object sender, EventArgs e)
        {
            if (this.m_Ignore > 0)
                return;
            UnilayRectangle r = this.imageViewerControl1.CurrentRect;
            // A null current rectangle leaves the text selection unchanged; SelectRect raises no
            // text-control event, so this does not loop back.
            if (r != null)
                this.layoutTextsControl1.SelectRect(r);
            if (this.CurrentChanged != null)
                this.CurrentChanged(sender, e);
        }

        private void layoutTextsControl1_SelectionChanged(object sender, EventArgs e)
        {
            if (this.m_Ignore > 0)
                return;
            // The first rectangle in text order becomes current; an empty selection, or one over
            // separators only, clears the current rectangle.
            List<UnilayRectangle> lst = this.layoutTextsControl1.Selections;
            if (lst.Count == 0)
                this.imageViewerControl1.CurrentRect = null;
            else
                this.imageViewerControl1.CurrentRect = lst[0];
            if (this.CurrentChanged != null)
                this.CurrentChanged(sender, e);

        }
    }
}
