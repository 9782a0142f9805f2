/*
 * Shows a page's recognized text in a read-only rich text box and keeps a per-character map back
 * to the page's rectangles. Setting TargetPage or HideWordHighlighting calls OnTargetChanged,
 * which rebuilds the text, the map and the quality colours from scratch. Selections turns the
 * current text selection into rectangles through that map, and SelectRect does the reverse. While
 * code moves the selection, m_SelChangedIgnore is set so that the public SelectionChanged event
 * reports only user selections and clicks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Dratalix.Unitext.Gui.Internal
{
    internal partial class LayoutTextsControl : UserControl
    {
        public LayoutTextsControl()
        {
            InitializeComponent();
        }

        UnilayPage m_Page;

        [Description("Редактируемая страница"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue((string)null) ]
        public UnilayPage TargetPage
        {
            get { return this.m_Page; }
            set
            {
                // Any assignment, even of the same page, rebuilds the whole text.
                this.m_Page = value;
                OnTargetChanged();
            }
        }

        [Description("Скрыть подсветку качества распознанных слов"), DefaultValue(false)]
        public bool HideWordHighlighting
        {
            get { return this.m_HideHighlighting; }
            set
            {
                m_HideHighlighting = value;
                OnTargetChanged();
            }
        }
        bool m_HideHighlighting;

        [Description("Событие изменения выделения участка текста мышью")]
        public event EventHandler SelectionChanged;

        /// <summary>
        /// One entry per character of the box text: the rectangle whose text produced it, or null
        /// for an inserted space or line break, so a text index is also an index here.
        /// </summary>
        List<UnilayRectangle> m_Map = new List<UnilayRectangle>();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<UnilayRectangle> Selections
        {
            get
            {
                List<UnilayRectangle> res = new List<UnilayRectangle>();
                if (this.m_Page == null)
                    return res;
                // The range read runs from start to start + SelectionLength inclusive: start 5 and
                // length 3 reads entries 5 to 8, and a bare caret at 5 still yields the rectangle
                // at 5. Null entries are skipped and each rectangle is added once, in text order.
                int start = richText.SelectionStart;
                if (start >= m_Map.Count)
                    return res;
                for (int i = 0; i <= richText.SelectionLength && (start + i) < m_Map.Count; i++)
                {
                    UnilayRectangle r = m_Map[start + i];
                    if (r != null && !res.Contains(r))
                        res.Add(r);
                }
                return res;
            }
        }

        public void SelectRect(UnilayRectangle r)
        {
            if (r == null)
                return;
            try
            {
                // The flag is cleared after the try, so it is reset even when an exception is
                // swallowed.
                this.m_SelChangedIgnore = 1;
                for (int ind = 0; ind < this.m_Map.Count; ind++)
                {
                    if (this.m_Map[ind] == r)
                    {
                        // Only the first run of consecutive entries for r is selected; if r fills
                        // entries 10 to 13, i stops at 14, giving start 10 and length 4.
                        int i = ind + 1;
                        for (; i < this.m_Map.Count; i++)
                        {
                            if (this.m_Map[i] != r)
                                break;
                        }
                        // Length is cleared first because setting SelectionStart keeps the current
                        // length, which could stretch past the new run.
                        richText.SelectionLength = 0;
                        richText.SelectionStart = ind;
                        richText.SelectionLength = i - ind; 
                        richText.ScrollToCaret();
                        break;
                    }
                }
            }
            catch
            {
            }
            this.m_SelChangedIgnore = 0;
        }

        void richText_SelectionChanged(object sender, EventArgs e)
        {
            if (this.m_SelChangedIgnore == 0 && this.SelectionChanged != null)
                this.SelectionChanged(sender, e);
        }

        int m_SelChangedIgnore;

        void OnTargetChanged()
        {
            // Suppression and the hidden selection last to the end, so the internal selections
            // used for colouring are neither reported nor shown.
            this.m_SelChangedIgnore = 1;
            richText.Text = "";
            richText.SelectionColor = Color.Black;
            richText.ReadOnly = true;
            this.m_Map.Clear();
            richText.SuspendLayout();
            richText.HideSelection = true;
            if (this.m_Page != null)
            {
                for (int i = 0; i < this.m_Page.Rects.Count; i++)
                {
                    UnilayRectangle r = this.m_Page.Rects[i];
                    // Rectangles without text add nothing to the text or the map.
                    if (r.Text != null)
                    {
                        if (i > 0)
                        {
                            // The separator is decided against the previous rectangle in Rects,
                            // whether or not it had text: a different line number, or line number
                            // 0, starts a new line; otherwise a space is added unless
                            // NoWhitespaceBefore is set.
                            if (this.m_Page.Rects[i - 1].LineNumber != r.LineNumber || r.LineNumber == 0)
                            {
                                richText.AppendText("\n");
                                this.m_Map.Add(null);
                            }
                            else if (!r.NoWhitespaceBefore)
                            {
                                richText.AppendText(" ");
                                this.m_Map.Add(null);
                            }
                        }
                        for(int ii = 0; ii < r.Text.Length; ii++)
                        {
                            this.m_Map.Add(r);
                        }
                        int pos0 = richText.TextLength;
                        richText.AppendText(r.Text);
                        // Colour is applied by selecting the appended run: Excellent and Unknown
                        // black, Good green, Fair blue, Sufficient orange, any other quality red.
                        if (!this.HideWordHighlighting)
                        {
                            richText.SelectionStart = pos0;
                            richText.SelectionLength = r.Text.Length;
                            switch (r.Quality)
                            {
                                case UnilayOcrQuality.Excellent:
                                case UnilayOcrQuality.Unknown:
                                    richText.SelectionColor = Color.Black;
                                    break;
                                case UnilayOcrQuality.Good:
                                    richText.SelectionColor = Color.Green;
                                    break;
                                case UnilayOcrQuality.Fair:
                                    richText.SelectionColor = Color.Blue;
                                    break;
                                case UnilayOcrQuality.Sufficient:
                                    richText.SelectionColor = Color.Orange;
                                    break;
                                default:
                                    richText.SelectionColor = Color.Red;
                                    break;
                            }
                        }
                    }
                }
            }
            richText.SelectionStart = 0;
            richText.SelectionLength = 0;
            richText.HideSelection = false;
            richText.ResumeLayout();
            richText.ScrollToCaret();
            this.m_SelChangedIgnore = 0;
        }

        void richText_MouseClick(object sender, MouseEventArgs e)
        {
            richText_SelectionChanged(sender, e);
        }

    }
}
