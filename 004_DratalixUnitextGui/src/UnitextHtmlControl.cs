/*
 * Displays a Unitext document and its inner documents in one of two views chosen at construction:
 * a WebBrowser fed with generated HTML, or, under Mono, a RichTextBox fed with the document's
 * plain text. Assigning Target rebuilds an id-to-item map from all items. It then either renders
 * HTML through the recursive OutItem, or shows the plain text with a map from plain-text offsets
 * to RichTextBox offsets. Goto uses element ids in the browser and item character ranges in the
 * text box to scroll, highlight and select. BeforeClosing drops the document and blanks the
 * browser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Dratalix.Unitext.Gui
{
    /// <summary>
    /// Просмотр документа Unitext в виде HTML (у каждого элемента свой id).
    /// Под Mono, где у WebBrowser нет движка, документ выводится в RichTextBox.
    /// </summary>
    public class UnitextHtmlControl : UserControl
    {
        UnitextDocument m_Target;
        WebBrowser m_Browser;
        RichTextBox m_Text;
        /// <summary>
        /// Maps an id to its item for Goto. It is filled from the main and inner documents, and the
        /// first item wins when an id repeats.
        /// </summary>
        Dictionary<string, UnitextItem> m_Items = new Dictionary<string, UnitextItem>();
        /// <summary>
        /// Позиция в RichTextBox для позиции в плоском тексте (переходы "\r\n" там - один символ)
        /// </summary>
        int[] m_PosMap;
        /// <summary>
        /// The element Goto last gave a background style, so the next call can clear it.
        /// </summary>
        HtmlElement m_HighlightedElement;

        public UnitextHtmlControl()
        {
            // The Mono.Runtime type exists only on the Mono runtime, so this lookup picks the
            // view; exactly one of m_Text and m_Browser is created.
            if (Type.GetType("Mono.Runtime") != null)
            {
                this.m_Text = new RichTextBox() { Dock = DockStyle.Fill, ReadOnly = true, HideSelection = false, BackColor = SystemColors.Window };
                this.Controls.Add(this.m_Text);
            }
            else
            {
                this.m_Browser = new WebBrowser() { Dock = DockStyle.Fill, AllowWebBrowserDrop = false };
                this.Controls.Add(this.m_Browser);
            }
        }

        /// <summary>
        /// Выводить оформление (стили) фрагментов
        /// </summary>
        [DefaultValue(false)]
        public bool OutStyles { get; set; }

        /// <summary>
        /// Показываемый документ
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(null)]
        public UnitextDocument Target
        {
            get { return this.m_Target; }
            set
            {
                this.m_Target = value;
                this.OnTargetChanged();
            }
        }

        void OnTargetChanged()
        {
            this.m_Items.Clear();
            this.m_HighlightedElement = null;
            StringBuilder txt = new StringBuilder();
            if (this.m_Target != null)
            {
                // позиции элементов и стилевых фрагментов в плоском тексте
                this.m_Target.GetPlaintext(txt, new GetPlaintextParam() { SetPositions = true, UseInnerDocuments = true });
                List<UnitextItem> all = new List<UnitextItem>();
                this.m_Target.GetAllItems(all, 0);
                foreach (UnitextDocument d in this.m_Target.InnerDocuments)
                {
                    d.GetAllItems(all, 0);
                }
                foreach (UnitextItem it in all)
                {
                    if (it.Id != null && !this.m_Items.ContainsKey(it.Id))
                        this.m_Items.Add(it.Id, it);
                }
            }
            // The plain text built above is shown only in the RichTextBox view. The browser gets
            // generated HTML, or an empty page when there is no document.
            if (this.m_Browser != null)
                this.m_Browser.DocumentText = this.m_Target == null ? "<html></html>" : this.GetHtml();
            else
                this.ShowText(txt.ToString());
        }

        /// <summary>
        /// HTML документа
        /// </summary>
        public string GetHtml()
        {
            // The inline stylesheet gives tables collapsed gray cell borders and removes list
            // bullets.
            StringBuilder res = new StringBuilder("<html><head><meta charset=\"utf-8\"/><style>table{border-collapse:collapse} td{border:1px solid gray;vertical-align:top} ul{list-style:none}</style></head><body>");
            if (this.m_Target != null)
            {
                this.OutItem(this.m_Target.Content, res);
                foreach (UnitextDocument d in this.m_Target.InnerDocuments)
                {
                    // Each inner document follows a rule and a heading with its encoded source
                    // file name, or an empty heading when there is none.
                    res.AppendFormat("<hr/><h3>{0}</h3>", WebUtility.HtmlEncode(d.SourceFileName ?? ""));
                    this.OutItem(d.Content, res);
                }
            }
            return res.Append("</body></html>").ToString();
        }

        void OutItem(UnitextItem it, StringBuilder res)
        {
            if (it == null)
                return;
            // For the tag, the first matching type check wins and anything unmatched stays a span.
            // A plaintext item with a defined Typ uses the lower-cased name of that value as the
            // tag.
            string tag = "span";
            if (it is UnitextContainer cnt)
                tag = cnt.Typ == UnitextContainerType.Parag ? "p" : (cnt.Typ == UnitextContainerType.Head ? "h3" : (cnt.Typ == UnitextContainerType.Div ? "div" : "span"));
            else if (it is UnitextTable)
                tag = "table";
            else if (it is UnitextList)
                tag = "ul";
            else if (it is UnitextListitem)
                tag = "li";
            else if (it is UnitextHyperlink)
                tag = "a";
            else if (it is UnitextFootnote)
                tag = "small";
            else if (it is UnitextNewline)
            {
                // Line and page breaks become empty br and hr elements with no id, so Goto cannot
                // find them in the browser.
                res.Append("<br/>");
                return;
            }
            else if (it is UnitextPagebreak)
            {
                res.Append("<hr/>");
                return;
            }
            else if (it is UnitextPlaintext pt && pt.Typ != UnitextPlaintextType.Undefined)
                tag = pt.Typ.ToString().ToLower();
            res.AppendFormat("<{0}", tag);
            // The id attribute is what Goto looks up with GetElementById.
            if (it.Id != null)
                res.AppendFormat(" id=\"{0}\"", it.Id);
            if (it is UnitextHyperlink hl && hl.Href != null)
                res.AppendFormat(" href=\"{0}\"", WebUtility.HtmlEncode(hl.Href));
            if (this.OutStyles && (it is UnitextPlaintext || it is UnitextContainer))
            {
                UnitextStyledFragment fr = it.GetStyledFragment(it.BeginChar);
                // A style is written only when the fragment at the item's first character covers
                // the whole item range.
                if (fr != null && fr.Style != null && fr.BeginChar <= it.BeginChar && it.EndChar <= fr.EndChar)
                    res.AppendFormat(" style=\"{0}\"", WebUtility.HtmlEncode(fr.Style.GetCss()));
            }
            res.Append('>');
            // Plain text is encoded, and then its tabs become em spaces. A text data item is shown
            // as a bracketed label: its class name without the first seven characters, plus the
            // encoded text if there is any.
            if (it is UnitextPlaintext t)
                res.Append(WebUtility.HtmlEncode(t.Text ?? "").Replace("\t", "&emsp;"));
            else if (it is UnitextTextDataItem di)
                res.AppendFormat("[{0}{1}]", it.GetType().Name.Substring(7), di.Text == null ? "" : ": " + WebUtility.HtmlEncode(di.Text));
            else if (it is UnitextTable tab)
            {
                for (int r = 0; r < tab.RowsCount; r++)
                {
                    res.Append("<tr>");
                    for (int c = 0; c < tab.ColsCount; c++)
                    {
                        UnitextTablecell cel = tab.GetCell(r, c);
                        // Grid positions without a cell get an empty td.
                        if (cel == null)
                            res.Append("<td></td>");
                        else if (cel.RowBegin == r && cel.ColBegin == c)
                        {
                            // A merged cell is written once, at its top-left position, with spans
                            // taken from its bounds. For example, rows 0-1 in column 2 give
                            // rowspan 2 and colspan 1 at (0,2), and position (1,2) writes nothing.
                            res.AppendFormat("<td id=\"{0}\" rowspan=\"{1}\" colspan=\"{2}\">", cel.Id, cel.RowEnd - cel.RowBegin + 1, cel.ColEnd - cel.ColBegin + 1);
                            this.OutItem(cel.Content, res);
                            res.Append("</td>");
                        }
                    }
                    res.Append("</tr>");
                }
            }
            else if (it is UnitextListitem li)
            {
                // Writes the prefix, a space, the content and then any sublist, all inside the li.
                this.OutItem(li.Prefix, res);
                res.Append(' ');
                this.OutItem(li.Content, res);
                this.OutItem(li.Sublist, res);
            }
            else if (it is UnitextList list)
            {
                foreach (UnitextListitem i in list.Items)
                {
                    this.OutItem(i, res);
                }
            }
            else if (it is UnitextContainer cn)
            {
                foreach (UnitextItem ch in cn.Children)
                {
                    this.OutItem(ch, res);
                }
            }
            else if (it is UnitextContentItem ci)
                this.OutItem(ci.Content, res);
            else if (it is UnitextDocblock db)
            {
                this.OutItem(db.Head, res);
                this.OutItem(db.Body, res);
                this.OutItem(db.Tail, res);
                this.OutItem(db.Appendix, res);
            }
            // Each branch that reaches this line closes the tag opened above, so children nest
            // inside it.
            res.AppendFormat("</{0}>", tag);
        }

        /// <summary>
        /// Вывод плоского текста с оформлением в RichTextBox
        /// </summary>
        void ShowText(string text)
        {
            // Text beyond one million characters is cut off, so items past that point cannot be
            // selected.
            if (text.Length > 1000000)
                text = text.Substring(0, 1000000);
            this.m_PosMap = new int[text.Length + 1];
            StringBuilder tmp = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                this.m_PosMap[i] = tmp.Length;
                // A \r directly followed by \n is dropped and maps to the position of the \n. For
                // example, "a\r\nb" gives "a\nb" and the map 0,1,1,2,3.
                if (text[i] != '\r' || i + 1 >= text.Length || text[i + 1] != '\n')
                    tmp.Append(text[i]);
            }
            // The extra last entry lets SelectRange use end + 1 for the final character.
            this.m_PosMap[text.Length] = tmp.Length;
            this.m_Text.Text = tmp.ToString();
            // Styles are applied after the text is set, because they work through selections in
            // it.
            if (this.OutStyles && this.m_Target?.StyledFragment != null)
                this.OutFragmentStyles(this.m_Target.StyledFragment);
            this.m_Text.Select(0, 0);
        }

        /// <summary>
        /// Parents are styled before their children, so a nested fragment's font replaces its
        /// parent's font over the shared range.
        /// </summary>
        void OutFragmentStyles(UnitextStyledFragment fr)
        {
            if (fr.Style != null && this.SelectRange(fr.BeginChar, fr.EndChar))
            {
                string css = fr.Style.GetCss();
                FontStyle fs = FontStyle.Regular;
                // Only bold, italic and underline are taken from the CSS, by substring match; a
                // fragment with none of them keeps its current font.
                if (css.Contains("font-weight:bold"))
                    fs |= FontStyle.Bold;
                if (css.Contains("font-style:italic"))
                    fs |= FontStyle.Italic;
                if (css.Contains("text-decoration:underline"))
                    fs |= FontStyle.Underline;
                if (fs != FontStyle.Regular)
                    this.m_Text.SelectionFont = new Font(this.Font, fs);
            }
            foreach (UnitextStyledFragment ch in fr.Children)
            {
                this.OutFragmentStyles(ch);
            }
        }

        bool SelectRange(int begin, int end)
        {
            // The range includes end and must lie inside the mapped text. For example, begin 1 and
            // end 3 over the map above select from offset 1 with length map[4]-map[1] = 2.
            if (this.m_PosMap == null || begin < 0 || end < begin || end >= this.m_PosMap.Length - 1)
                return false;
            this.m_Text.Select(this.m_PosMap[begin], this.m_PosMap[end + 1] - this.m_PosMap[begin]);
            return true;
        }

        /// <summary>
        /// Перейти к элементу
        /// </summary>
        /// <param name="id">идентификатор элемента (null - только снять подсветку)</param>
        /// <param name="selectText">выделить текст элемента</param>
        /// <param name="highlight">подсветить элемент</param>
        /// <param name="color">цвет подсветки (null - жёлтый)</param>
        public void Goto(string id, bool selectText, bool highlight, string color)
        {
            UnitextItem it = null;
            if (id != null)
                this.m_Items.TryGetValue(id, out it);
            if (this.m_Browser != null)
            {
                // The previous highlight is cleared on every call, even when id is null or not
                // found.
                if (this.m_HighlightedElement != null)
                    this.m_HighlightedElement.Style = "";
                this.m_HighlightedElement = null;
                HtmlElement el = id == null ? null : this.m_Browser.Document?.GetElementById(id);
                if (el == null)
                    return;
                // Scrolls the element into view, aligned to the top.
                el.ScrollIntoView(true);
                if (highlight)
                {
                    el.Style = "background-color:" + (color ?? "yellow");
                    this.m_HighlightedElement = el;
                }
                if (selectText)
                    el.Focus();
                return;
            }
            // без HTML-движка подсветка - выделение текста элемента
            if (it == null || !highlight || !this.SelectRange(it.BeginChar, it.EndChar))
                this.m_Text.Select(0, 0);
            else
                this.m_Text.ScrollToCaret();
        }

        /// <summary>
        /// Вызывается перед закрытием формы: освобождает документ браузера
        /// </summary>
        public void BeforeClosing()
        {
            // After this call Goto finds no items until Target is set again.
            this.m_Target = null;
            this.m_Items.Clear();
            this.m_HighlightedElement = null;
            if (this.m_Browser != null)
            {
                this.m_Browser.Stop();
                this.m_Browser.DocumentText = "";
            }
        }
    }
}
