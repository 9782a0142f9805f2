/*
 * Shows a picture in a scrollable panel and can overlay rectangles from a UnilayPage, with their
 * text and embedded images. TargetObject loads the picture from an Image, a byte array or a file
 * path, and TargetPage supplies the rectangles. Rectangle coordinates are in page or bitmap pixels
 * (m_Width, m_Height) and are scaled to the current pictureBox1 size, which is the zoom level.
 * Clicking a rectangle makes it current, raises CurrentRectChanged and outlines it in red. Setting
 * TargetObject clears the page and the current rectangle, so TargetPage has to be assigned after
 * it.
 */
namespace Dratalix.Unitext.Gui
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Text;
	using System.ComponentModel;
    using System.IO;
	
	/// <summary>
	/// Описание для ImageViewerControl.
	/// </summary>
	public partial class ImageViewerControl : UserControl
	{
		/// <summary>
		/// Path of the loaded file; it is kept only so the info tooltip can report the file size.
		/// </summary>
		string m_FileName;
        /// <summary>
        /// Stream behind m_Bmp when the picture came from a byte array; GDI+ needs it open for as
        /// long as the bitmap lives, so both are disposed together on the next load.
        /// </summary>
        MemoryStream m_Mem;
        /// <summary>
        /// Bitmap the control created itself; an Image passed in directly is never stored here, so
        /// it is never disposed by the control.
        /// </summary>
        Bitmap m_Bmp;
        object m_Target;
		/// <summary>
		/// When true, every successful load ends with ActFitWidth; the zoom actions clear it, so
		/// after zooming a new picture opens at its native pixel size.
		/// </summary>
		bool m_FitOnLoad = true;
		
		public ImageViewerControl()
		{
            this.InitializeComponent();
            // The rich text box is used only to show a load error, in place of the picture panel.
            this.richTextBox1.Visible = false;
            this.panel1.Dock = DockStyle.Fill;
		}

        /// <summary>
        /// Текущая картинка
        /// </summary>
        [DefaultValue(null), Description("Текущая картинка")]
        public Image CurrentImage { get { return this.pictureBox1.Image; } }

        /// <summary>
        /// Ссылка на картинку (имя файла или Image)
        /// </summary>
        [Description("Ссылка на картинку (имя файла или Image)"), DefaultValue(null), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object TargetObject
        {
            get { return this.m_Target; }
            set
            {
                // Load errors are handled inside OnTargetChanged; anything else that escapes is
                // shown in a message box and not rethrown, so the setter never throws.
                try 
                {
                    this.OnTargetChanged(value);
                }
                catch(Exception ex) 
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Releases the previous bitmap and stream, resets every piece of display state, then
        /// decodes the new value. On success it fills the info label and sizes or fits the picture
        /// box.
        /// </summary>
        void OnTargetChanged(object value)
        {
            if (this.m_Bmp != null)
            {
                this.m_Bmp.Dispose();
                this.m_Bmp = null;
            }
            if (this.m_Mem != null)
            {
                this.m_Mem.Dispose();
                this.m_Mem = null;
            }
            this.m_FileName = null;
            this.m_Target = value;
            this.tsbInfo.Text = "";
            this.pictureBox1.Image = null;
            // Rectangles belong to the previous picture, so the page and the current rectangle are
            // dropped here.
            this.m_Page = null;
            this.m_CurrentRect = null;
            this.richTextBox1.Visible = false;
            this.panel1.Visible = true;
            this.tsbTextOverPict.Visible = false;
            // Null leaves the control empty, with a blank info label.
            if (value == null)
                return;
            if (value is Image) 
                this.pictureBox1.Image = value as Image;
            else
            {
                try
                {
                    if (value is byte[])
                    {
                        this.m_Mem = new MemoryStream(value as byte[]);
                        this.m_Bmp = new Bitmap(this.m_Mem);
                        this.pictureBox1.Image = this.m_Bmp;
                    }
                    else if (value is string)
                    {
                        this.m_FileName = value as string;
                        this.m_Bmp = new Bitmap(this.m_FileName);
                        this.pictureBox1.Image = this.m_Bmp;
                    }
                    else
                        throw new Exception("Непонятный Target: " + value.GetType().Name);
                }
                catch (Exception ex)
                {
                    // On failure the panel is hidden, the exception text replaces the picture, and
                    // the method returns before the size and fit steps.
                    this.tsbInfo.ToolTipText = "Не могу загрузить картинку\r\n" + ex.ToString();
                    this.tsbInfo.Text = "ОШИБКА";
                    this.richTextBox1.Visible = true;
                    this.panel1.Visible = false;
                    this.richTextBox1.Text = ex.ToString();
                    return;
                }
            }
            if (this.pictureBox1.Image != null) 
            {
                StringBuilder tmp = new StringBuilder();
                // File size is only known for a path; byte arrays and Image objects skip that
                // line.
                if (this.m_FileName != null)
                {
                    tmp.Append("\r\nFileSize = ");
                    tmp.Append(new FileInfo(this.m_FileName).Length);
                }
                tmp.Append("\r\nHResolution = ");
                tmp.Append(this.pictureBox1.Image.HorizontalResolution);
                tmp.Append("\r\nVResolution = ");
                tmp.Append(this.pictureBox1.Image.VerticalResolution);
                tmp.Append("\r\nWidth  = ");
                tmp.Append(this.pictureBox1.Image.Width);
                tmp.Append("\r\nHeight = ");
                tmp.Append(this.pictureBox1.Image.Height);
                tmp.Append("\r\nPixelFormat = ");
                tmp.Append(this.pictureBox1.Image.PixelFormat.ToString());
                this.tsbInfo.ToolTipText = tmp.ToString();
                string pf = this.pictureBox1.Image.PixelFormat.ToString();
                // Drops the enum prefix, so Format24bppRgb is shown as 24bppRgb, for example as
                // "800 x 600 (96 x 96dpi) 24bppRgb".
                if (pf.StartsWith("Format"))
                    pf = pf.Substring(6);
                this.tsbInfo.Text = string.Format("{0} x {1} ({2} x {3}dpi) {4}", this.pictureBox1.Image.Width, this.pictureBox1.Image.Height,
                    Math.Round((double)this.pictureBox1.Image.HorizontalResolution), Math.Round((double)this.pictureBox1.Image.VerticalResolution), pf);
                Size curSize = this.pictureBox1.Size;
                try
                {
                    // Starts from a 1:1 size; if resizing or painting throws, the previous size is
                    // restored and a second paint failure is ignored.
                    this.pictureBox1.Size = new Size(this.pictureBox1.Image.Width, this.pictureBox1.Image.Height);
                    this.pictureBox1.Refresh();
                }
                catch (Exception)
                {
                    this.pictureBox1.Size = curSize;
                    try
                    {
                        this.pictureBox1.Refresh();
                    }
                    catch
                    {
                    }
                }
                if (this.m_FitOnLoad)
                    this.tbFitWidth_Click(null, null);
            }
        }
        /// <summary>
        /// Спрятать панель инструментов
        /// </summary>
        [Description("Спрятать панель инструментов"), DefaultValue(false)]
        public bool HideToolBar
        {
            get { return !this.toolStrip1.Visible; }
            set { this.toolStrip1.Visible = !value; }
        }

        /// <summary>
		/// Увеличить масштаб
		/// </summary>
		public void ActZoomInc()
		{
			// Grows the box by 20% with truncation, for example 500x400 to 600x480.
			this.m_FitOnLoad = false;
			this.pictureBox1.Size = new Size((int)(this.pictureBox1.Width * 1.2), (int)(this.pictureBox1.Height * 1.2));
		}
		void tbZoomPlus_Click(object sender, System.EventArgs e)
		{
			ActZoomInc();
		}
		/// <summary>
		/// Уменьшить масштаб
		/// </summary>
		public void ActZoomDec()
		{
			this.m_FitOnLoad = false;
			// Truncating division means zooming in and back out need not return the same size: 501
			// goes to 601 and then to 500.
			this.pictureBox1.Size = new Size((int)(this.pictureBox1.Width / 1.2), (int)(this.pictureBox1.Height / 1.2));
		}
		void tbZoomMinus_Click(object sender, System.EventArgs e)
		{
			ActZoomDec();
		}
		/// <summary>
		/// Уместить по ширине окна
		/// </summary>
		public void ActFitWidth()
		{
            // Sizes from the page or bitmap dimensions, and falls back to the current box size
            // when neither is known.
            int width = this.m_Width > 0 ? this.m_Width : this.pictureBox1.Width;
            int height = this.m_Height > 0 ? this.m_Height : this.pictureBox1.Height;
            float mulw = (float)this.panel1.Width / (float)width;
            float mulh = (float)this.panel1.Height / (float)height;
            // Takes the smaller of the two ratios, so the whole picture fits the panel and not
            // only its width. With a 400x300 panel and an 800x400 image the ratio is 0.5, giving
            // 400 x 192 after the 8 pixels taken off the height.
            if (mulw > mulh)
                mulw = mulh;
			this.pictureBox1.Size = new Size((int)(width * mulw), (int)(height * mulw) - 8);
			this.m_FitOnLoad = true;
		}
        /// <summary>
        /// Reference width for coordinate scaling; the page size wins over the bitmap, and 0 (no
        /// page, or an Image that is not a Bitmap) makes the drawing and selection code return
        /// early.
        /// </summary>
        int m_Width { get { if (this.m_Page != null) return this.m_Page.Width; if (this.pictureBox1.Image is Bitmap) return (this.pictureBox1.Image as Bitmap).Width; return 0; } }
        int m_Height { get { if (this.m_Page != null) return this.m_Page.Height; if (this.pictureBox1.Image is Bitmap) return (this.pictureBox1.Image as Bitmap).Height; return 0; } }
		void tbFitWidth_Click(object sender, System.EventArgs e)
		{
			ActFitWidth();
		}
        /// <summary>
        /// Draws the highlight frame for one rectangle, grown by 2 pixels on each side and clipped
        /// at 0. Red marks the selection, and white paints over an old one. With a page 1000 wide,
        /// a 500-pixel box and Left=200, Right=300, the frame is drawn at x=98 with width 54.
        /// Without a Graphics it draws straight onto the control, so the mark lasts only until the
        /// next repaint.
        /// </summary>
        void WordSelection(UnilayRectangle r, bool off, Graphics gr)
        {
            if (r == null || this.m_Width == 0 || this.m_Height == 0)
                return;
            double x1 = r.Left * this.pictureBox1.Width;
            x1 /= this.m_Width;
            double w = (r.Right - r.Left) * this.pictureBox1.Width;
            w /= this.m_Width;
            double y1 = r.Top * this.pictureBox1.Height;
            y1 /= this.m_Height;
            double h = (r.Bottom - r.Top) * this.pictureBox1.Height;
            h /= this.m_Height;
            x1 -= 2;
            if (x1 < 0) x1 = 0;
            y1 -= 2;
            if (y1 <= 0) y1 = 0;
            w += 4; h += 4;
            Pen p = new Pen(off ? Color.White : Color.Red, 2);
            if (gr == null)
                gr = this.pictureBox1.CreateGraphics();
            gr.DrawRectangle(p, (float)x1, (float)y1, (float)w, (float)h);
        }

        /// <summary>
        /// Paints in two passes over the page rectangles: first their embedded images, then
        /// outlines and optional text, so text and frames are never hidden beneath another
        /// rectangle's image.
        /// </summary>
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            if (this.m_Width == 0 || this.m_Height == 0)
                return;
            bool showText = this.tsbTextOverPict.Checked;
            // With no picture underneath there is nothing to cover, so the text is always drawn.
            if (this.CurrentImage == null)
                showText = true;
            Graphics gr = e.Graphics;
            Pen p = new Pen(Color.Blue, 1);
            Font fo = this.Font;
            // вывод картинок
            if (this.m_Page != null)
            {
                foreach (UnilayRectangle r in this.m_Page.Rects)
                {
                    if (r.ImageContent == null)
                        continue;
                    double x1 = r.Left * this.pictureBox1.Width;
                    x1 /= this.m_Width;
                    double w = (r.Right - r.Left) * this.pictureBox1.Width;
                    w /= this.m_Width;
                    double y1 = r.Top * this.pictureBox1.Height;
                    y1 /= this.m_Height;
                    double h = (r.Bottom - r.Top) * this.pictureBox1.Height;
                    h /= this.m_Height;
                    RectangleF re = new RectangleF((float)x1, (float)y1, (float)w, (float)h);
                    if (r.ImageContent != null)
                    {
                        // вывод картинки, если она есть
                        try
                        {
                            // Embedded images are decoded again on every paint; one that fails to
                            // decode is skipped, and its outline is still drawn.
                            using (MemoryStream ms = new MemoryStream(r.ImageContent))
                            {
                                using (Bitmap bmp = new Bitmap(ms))
                                {
                                    gr.DrawImage(bmp, re);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    gr.DrawRectangle(p, re.X, re.Y, re.Width, re.Height);
                    if (r == this.m_CurrentRect)
                        this.WordSelection(r, false, gr);
                }
            }
            // вывод прямоугольников и текста
            if (this.m_Page != null)
            {
                foreach (UnilayRectangle r in this.m_Page.Rects)
                {
                    double x1 = r.Left * this.pictureBox1.Width;
                    x1 /= this.m_Width;
                    double w = (r.Right - r.Left) * this.pictureBox1.Width;
                    w /= this.m_Width;
                    double y1 = r.Top * this.pictureBox1.Height;
                    y1 /= this.m_Height;
                    double h = (r.Bottom - r.Top) * this.pictureBox1.Height;
                    h /= this.m_Height;
                    RectangleF re = new RectangleF((float)x1, (float)y1, (float)w, (float)h);
                    if (showText && !string.IsNullOrEmpty(r.Text))
                    {
                        SizeF siz = gr.MeasureString(r.Text, fo);
                        if (siz.Height > 0 && siz.Width > 0)
                        {
                            // Font size is the control font scaled by rectangle width over
                            // measured text width, clamped to 4..20. For a 10pt font, text
                            // measuring 80 pixels in a 40-pixel rectangle is drawn at 5pt.
                            float mulw = re.Height / siz.Height;
                            float mulh = re.Width / siz.Width;
                            float mul = mulh;
                            float sss = fo.Size * mul;
                            if (sss < 4)
                                sss = 4;
                            if (sss > 20)
                                sss = 20;
                            Font ff = new Font(fo.FontFamily, sss);
                            // The white fill hides the picture behind the text so it stays
                            // readable.
                            gr.FillRectangle(Brushes.White, re);
                            gr.DrawString(r.Text, ff, Brushes.Black, re);
                            ff.Dispose();
                        }
                    }
                    gr.DrawRectangle(p, re.X, re.Y, re.Width, re.Height);
                    if (r == this.m_CurrentRect)
                        this.WordSelection(r, false, gr);
                }
            }
        }

        UnilayPage m_Page;
        /// <summary>
        /// Это для отображения текстовых областей
        /// </summary>
        [DefaultValue(null), Description("Это для отображения текстовых областей")]
        public UnilayPage TargetPage 
        {
            get { return this.m_Page; }
            set 
            {
                // A new page always drops the current selection.
                this.m_Page = value;
                this.m_CurrentRect = null;
                // A page without its own image content is shown at 1:1, with the box set to the
                // page size.
                if (value != null && value.ImageContent == null)
                {
                    this.pictureBox1.Width = this.m_Page.Width;
                    this.pictureBox1.Height = this.m_Page.Height;
                }
                this.pictureBox1.Refresh();
                // The text toggle is offered only when there is both a picture and at least one
                // rectangle; without a picture, text is shown anyway.
                this.tsbTextOverPict.Visible = this.CurrentImage != null && this.m_Page != null && this.m_Page.Rects.Count > 0;
            } 
        }

        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.pictureBox1.Width == 0 || this.pictureBox1.Height == 0)
                return;
            // The product and division are integer arithmetic before the conversion to double. A
            // click at X=100 on a 500-pixel box showing a page 1000 wide maps to 200.
            double x = e.X * this.m_Width / this.pictureBox1.Width;
            double y = e.Y * this.m_Height / this.pictureBox1.Height;
            this.toolTip1.SetToolTip(this.pictureBox1, string.Format("X={0} Y={1}", (int)x, (int)y));
            if (this.m_Page != null)
            {
                // The first rectangle in list order whose bounds contain the point, edges
                // included, is chosen.
                foreach (UnilayRectangle r in this.m_Page.Rects)
                {
                    if (r.Left <= x && r.Right >= x)
                    {
                        if (r.Top <= y && r.Bottom >= y)
                        {
                            // The selection is set through the field, so this counter matters only
                            // if a CurrentRectChanged handler assigns CurrentRect. The setter then
                            // skips auto-scrolling, since the clicked area is already in view.
                            this.m_NotChangeScrollPosition++;
                            this.m_CurrentRect = r;
                            this.OnCurrentRectChanged();
                            this.pictureBox1.Refresh();
                            this.m_NotChangeScrollPosition--;
                            break;
                        }
                    }
                }
            }
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {

        }

        private void pictureBox1_MouseHover(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Событие смены текущего слова (клик на области, связанной со словом)
        /// </summary>
        [DefaultValue(null), Description("Событие смены текущего слова (клик на области, связанной со словом)")]
        public event EventHandler CurrentRectChanged;
        /// <summary>
        /// Raised only for selections made by clicking; assigning CurrentRect does not raise it.
        /// </summary>
        void OnCurrentRectChanged()
        {
            if (this.CurrentRectChanged != null)
                this.CurrentRectChanged(this, EventArgs.Empty);
        }
        UnilayRectangle m_CurrentRect;
        /// <summary>
        /// Текущее слово из TargetLayout
        /// </summary>
        [DefaultValue(null), Description("Текущее слово из TargetLayout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UnilayRectangle CurrentRect
        {
            get { return this.m_CurrentRect; }
            set
            {
                // Null is ignored, so the selection can only be cleared by assigning TargetObject
                // or TargetPage.
                if (value == null)
                    return;
                if (this.m_CurrentRect != null)
                {
                    // Erases the previous frame by drawing over it in white before the new one is
                    // chosen.
                    this.WordSelection(this.m_CurrentRect, true, null);
                }
                this.m_CurrentRect = null;
                if (this.m_Height == 0 || this.m_Width == 0)
                    return;
                double x1 = value.Left * this.pictureBox1.Width;
                x1 /= this.m_Width;
                double w = (value.Right - value.Left) * this.pictureBox1.Width;
                w /= this.m_Width;
                double y1 = value.Top * this.pictureBox1.Height;
                y1 /= this.m_Height;
                double h = (value.Bottom - value.Top) * this.pictureBox1.Height;
                h /= this.m_Height;
                this.m_CurrentRect = value;
                // AutoScrollPosition holds negative offsets, so its negation is the top-left of
                // the visible area; the panel scrolls only when the rectangle is not fully inside
                // it.
                if (this.m_NotChangeScrollPosition == 0 && (
                    x1 < -this.panel1.AutoScrollPosition.X || x1 + w > -this.panel1.AutoScrollPosition.X + this.panel1.ClientSize.Width ||
                    y1 < -this.panel1.AutoScrollPosition.Y || y1 + h > -this.panel1.AutoScrollPosition.Y + this.panel1.ClientSize.Height))
                {
                    // Scrolls so the rectangle's top-left corner sits near the middle of the view
                    // on each axis.
                    double dispx = this.calcDisp(x1, this.panel1.ClientSize.Width, this.panel1.DisplayRectangle.Width);
                    double dispy = this.calcDisp(y1, this.panel1.ClientSize.Height, this.panel1.DisplayRectangle.Height);
                    this.panel1.AutoScrollPosition = new Point((int)dispx, (int)dispy);
                }
                // Repaints first and then draws the red frame directly, so the frame is not lost
                // to the repaint.
                this.Refresh();
                this.WordSelection(this.m_CurrentRect, false, null);
            }
        }
        /// <summary>
        /// Returns a scroll offset that centres pos in a view of clientSize, clamped to the range
        /// 0..maxPos-clientSize. With pos=900, clientSize=300 and maxPos=1000, 750 is reduced to
        /// 700.
        /// </summary>
        double calcDisp(double pos, double clientSize, double maxPos)
        {
            if (pos >= maxPos)
                pos = maxPos;
            double res = pos - clientSize / 2;
            if (res < 0)
                res = 0;
            if (res + clientSize > maxPos)
                res = maxPos - clientSize;
            return res;
        }
        /// <summary>
        /// Greater than zero while a click-driven selection is in progress; incremented and
        /// decremented in pairs, so nested assignments also skip scrolling.
        /// </summary>
        int m_NotChangeScrollPosition = 0;
		void tsbTextOverPict_Click(object sender, EventArgs e)
		{
            // Only flips the flag; the next paint decides whether text is drawn over the picture.
            this.tsbTextOverPict.Checked = !this.tsbTextOverPict.Checked;
            this.Refresh();
		}
	}
}
