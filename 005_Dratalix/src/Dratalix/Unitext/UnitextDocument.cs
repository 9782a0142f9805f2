/*
 * Holds a whole Unitext document: the main content tree, page sections, styles, word layout pages,
 * attributes and attached inner documents, and turns them into plain text and XML and back.
 * Readers build the tree; UnitextService then calls Correct, which can clean text and join
 * hyphenated words, and SetIds, which numbers items. With SetPositions on, GetPlaintext first lets
 * every item record its character range, then widens the styled fragments from those ranges.
 * FromXml reads pages before it resolves the layout references kept on text fragments into real
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Dratalix.Unitext
{
    /// <summary>
    /// Документ модели Unitext
    /// </summary>
    public class UnitextDocument : UnitextItem
    {
        /// <summary>
        /// Содержимое
        /// </summary>
        public UnitextItem Content;
        /// <summary>
        /// Секции страниц с колонтитулами
        /// </summary>
        public List<UnitextPagesection> Sections = new List<UnitextPagesection>();
        /// <summary>
        /// Стили
        /// </summary>
        public List<UnitextStyle> Styles = new List<UnitextStyle>();
        /// <summary>
        /// Корневой стилевой фрагмент (null, если структура не загружалась)
        /// </summary>
        public UnitextStyledFragment StyledFragment;
        /// <summary>
        /// Внутренние документы (вложения)
        /// </summary>
        public List<UnitextDocument> InnerDocuments = new List<UnitextDocument>();
        /// <summary>
        /// Страницы с расположением слов
        /// </summary>
        public List<UnilayPage> Pages = new List<UnilayPage>();
        /// <summary>
        /// Имя исходного файла
        /// </summary>
        public string SourceFileName;
        /// <summary>
        /// Страницы исходного файла, из которых получен документ (для внутренних документов)
        /// </summary>
        public string SourceFilePages;
        /// <summary>
        /// Формат исходного файла
        /// </summary>
        public FileFormat SourceFormat = FileFormat.Undefined;
        /// <summary>
        /// Сообщение об ошибке, если документ не удалось прочитать
        /// </summary>
        public string ErrorMessage;
        /// <summary>
        /// Атрибуты документа (автор, заголовок и пр.)
        /// </summary>
        public Dictionary<string, string> Attrs = new Dictionary<string, string>();

        internal override string XmlName
        {
            // Must match the "doc" case in CreateFromXml, or inner documents would not be rebuilt
            // on reading.
            get { return "doc"; }
        }

        /// <summary>
        /// Yields only Content, which may be null, and Sections; styles, pages and inner documents
        /// are not children, so GetAllItems, SetIds and Correct never reach into inner documents.
        /// </summary>
        internal override IEnumerable<UnitextItem> GetChildren()
        {
            yield return this.Content;
            foreach (UnitextPagesection s in this.Sections)
            {
                yield return s;
            }
        }

        /// <summary>
        /// Установить содержимое
        /// </summary>
        public void SetContent(UnitextItem content)
        {
            this.Content = content;
            // Parent must be set so that GetStyledFragment, walking up from any item, reaches this
            // document.
            if (content != null)
                content.Parent = this;
        }

        protected override void AddPlaintext(StringBuilder res, GetPlaintextParam pars)
        {
            // Start of this document's text in the shared buffer; inner documents appended later
            // fall outside the root fragment's range.
            int begin = res.Length;
            if (this.Content != null)
                this.Content.GetPlaintext(res, pars);
            // Content.GetPlaintext must run first: with SetPositions it fills BeginChar and
            // EndChar on every item, and the fragment positions below are built from those ranges.
            if (pars != null && pars.SetPositions && this.StyledFragment != null)
            {
                // позиции фрагментов - по связанным с ними элементам (после FromXml связей нет, позиции сохраняются)
                List<UnitextItem> all = new List<UnitextItem>();
                this.GetAllItems(all, 0);
                // Only items linked to a styled fragment carry positions over; after FromXml no
                // item has such a link, so the stored fragment positions are left as they are.
                all.RemoveAll(it => it.StyledFrag == null);
                if (all.Count > 0)
                {
                    // Positions are cleared and then each fragment is widened to cover the ranges
                    // of its linked items, so stale ranges from an earlier run do not survive.
                    this.StyledFragment.ResetPositions();
                    foreach (UnitextItem it in all)
                    {
                        it.StyledFrag.Extend(it.BeginChar, it.EndChar);
                    }
                    // The root fragment spans this document's whole text, e.g. begin 0 and a
                    // buffer of 120 characters give 0..119.
                    this.StyledFragment.BeginChar = begin;
                    this.StyledFragment.EndChar = res.Length - 1;
                }
            }
            if (pars != null && pars.UseInnerDocuments)
            {
                foreach (UnitextDocument d in this.InnerDocuments)
                {
                    // BreakLine ends the current line if needed and the extra line break leaves an
                    // empty line, so each inner document starts after a blank line.
                    UnitextItem.BreakLine(res);
                    res.Append("\r\n");
                    d.GetPlaintext(res, pars);
                }
            }
        }

        /// <summary>
        /// Присвоить идентификаторы элементам, у которых их нет
        /// </summary>
        internal void SetIds()
        {
            // Ids are numbered in tree order over items without an Id, skipping the document
            // itself: three such items get "u1", "u2", "u3", and items that already have an Id do
            // not use up a number.
            List<UnitextItem> all = new List<UnitextItem>();
            this.GetAllItems(all, 0);
            int n = 0;
            foreach (UnitextItem it in all)
            {
                if (it != this && it.Id == null)
                    it.Id = "u" + (++n);
            }
        }

        /// <summary>
        /// Корректировать документ после чтения
        /// </summary>
        internal void Correct(CorrectDocumentParam pars)
        {
            // Without parameters or with ChooseAll off the document is left exactly as read.
            if (pars == null || !pars.ChooseAll)
                return;
            List<UnitextItem> all = new List<UnitextItem>();
            this.GetAllItems(all, 0);
            foreach (UnitextItem it in all)
            {
                // Non-breaking spaces become plain spaces and soft hyphens are removed, before the
                // joining below compares characters.
                if (it is UnitextPlaintext pt && pt.Text != null)
                    pt.Text = pt.Text.Replace('\u00A0', ' ').Replace("\u00AD", "");
            }
            foreach (UnitextItem it in all)
            {
                UnitextContainer cnt = it as UnitextContainer;
                if (cnt == null)
                    continue;
                // Removing at i is paired with i-- so the element that moves into slot i is still
                // checked.
                for (int i = 0; i < cnt.Children.Count; i++)
                {
                    UnitextPlaintext t1 = cnt.Children[i] as UnitextPlaintext;
                    if (t1 == null)
                        continue;
                    // пустой фрагмент текста удаляется
                    if (string.IsNullOrEmpty(t1.Text) && t1.Layout == null)
                    {
                        cnt.Children.RemoveAt(i--);
                        continue;
                    }
                    // перенос слова в конце строки: "сло-" + новая строка + "во" => "слово"
                    if (i + 2 >= cnt.Children.Count || !(cnt.Children[i + 1] is UnitextNewline))
                        continue;
                    UnitextPlaintext t2 = cnt.Children[i + 2] as UnitextPlaintext;
                    string s1 = t1.Text;
                    if (t2 == null || string.IsNullOrEmpty(t2.Text) || s1.Length < 2 || s1[s1.Length - 1] != '-' || 
                        !char.IsLetter(s1[s1.Length - 2]) || !char.IsLower(t2.Text[0]))
                        continue;
                    t1.Text = s1.Substring(0, s1.Length - 1) + t2.Text;
                    // The merged fragment keeps the word rectangles of both parts so its layout
                    // still covers the whole word.
                    if (t2.Layout != null)
                    {
                        if (t1.Layout == null)
                            t1.Layout = new List<UnilayRectangle>();
                        t1.Layout.AddRange(t2.Layout);
                    }
                    // Drops the newline and the second part; i-- makes the merged fragment be
                    // checked again, so a word split over several lines is joined step by step.
                    cnt.Children.RemoveRange(i + 1, 2);
                    i--;
                }
            }
        }

        protected override void WriteXmlAttrs(XmlWriter xml)
        {
            // The format is always written, even when Undefined, while the other attributes are
            // only written when not null.
            xml.WriteAttributeString("format", this.SourceFormat.ToString());
            if (this.SourceFileName != null)
                xml.WriteAttributeString("filename", this.SourceFileName);
            if (this.SourceFilePages != null)
                xml.WriteAttributeString("pages", this.SourceFilePages);
            if (this.ErrorMessage != null)
                xml.WriteAttributeString("error", this.ErrorMessage);
        }

        protected override void WriteXmlContent(XmlWriter xml)
        {
            // Element order is attrs, styles, pages, content, sections, sfrags, inner; styles must
            // come before sfrags because FromXml reads fragments against the styles already
            // loaded.
            foreach (var kp in this.Attrs)
            {
                xml.WriteStartElement("attr");
                xml.WriteAttributeString("name", kp.Key);
                // A null value is written as an empty string, so after FromXml it comes back as ""
                // instead of null.
                xml.WriteAttributeString("value", kp.Value ?? "");
                xml.WriteEndElement();
            }
            if (this.Styles.Count > 0)
            {
                xml.WriteStartElement("styles");
                foreach (UnitextStyle s in this.Styles)
                {
                    s.GetXml(xml);
                }
                xml.WriteEndElement();
            }
            if (this.Pages.Count > 0)
            {
                xml.WriteStartElement("pages");
                foreach (UnilayPage p in this.Pages)
                {
                    p.GetXml(xml);
                }
                xml.WriteEndElement();
            }
            UnitextItem.WriteWrapped(xml, "content", this.Content);
            if (this.Sections.Count > 0)
            {
                xml.WriteStartElement("sections");
                foreach (UnitextPagesection s in this.Sections)
                {
                    s.GetXml(xml);
                }
                xml.WriteEndElement();
            }
            if (this.StyledFragment != null)
            {
                xml.WriteStartElement("sfrags");
                this.StyledFragment.GetXml(xml, null, true);
                xml.WriteEndElement();
            }
            if (this.InnerDocuments.Count > 0)
            {
                xml.WriteStartElement("inner");
                foreach (UnitextDocument d in this.InnerDocuments)
                {
                    d.GetXml(xml);
                }
                xml.WriteEndElement();
            }
        }

        public override void FromXml(XmlNode xml)
        {
            base.FromXml(xml);
            FileFormat frm;
            // Parsing is case sensitive and matches ToString output; a missing or unknown name
            // leaves SourceFormat at Undefined.
            if (Enum.TryParse(UnitextItem.GetAttr(xml, "format") ?? "", out frm))
                this.SourceFormat = frm;
            this.SourceFileName = UnitextItem.GetAttr(xml, "filename");
            this.SourceFilePages = UnitextItem.GetAttr(xml, "pages");
            this.ErrorMessage = UnitextItem.GetAttr(xml, "error");
            foreach (XmlNode x in xml.ChildNodes)
            {
                switch (x.LocalName)
                {
                    case "attr":
                        // A repeated name overwrites the earlier value, and a missing name is
                        // stored under the empty key.
                        this.Attrs[UnitextItem.GetAttr(x, "name") ?? ""] = UnitextItem.GetAttr(x, "value");
                        break;
                    case "styles":
                        foreach (XmlNode xx in x.ChildNodes)
                        {
                            UnitextStyle st = new UnitextStyle();
                            st.FromXml(xx);
                            this.Styles.Add(st);
                        }
                        break;
                    case "pages":
                        foreach (XmlNode xx in x.ChildNodes)
                        {
                            UnilayPage p = new UnilayPage();
                            p.FromXml(xx);
                            this.Pages.Add(p);
                        }
                        break;
                    case "content":
                        // ReadWrapped looks up the first "content" element under the document node
                        // and returns its first element that CreateFromXml recognises, with this
                        // document as its parent.
                        this.Content = this.ReadWrapped(xml, "content");
                        break;
                    case "sections":
                        foreach (XmlNode xx in x.ChildNodes)
                        {
                            if (UnitextItem.CreateFromXml(xx, this) is UnitextPagesection s)
                                this.Sections.Add(s);
                        }
                        break;
                    case "sfrags":
                        if (x.FirstChild != null)
                        {
                            this.StyledFragment = new UnitextStyledFragment();
                            // Fragments are read against this.Styles, which is why styles have to
                            // be loaded first.
                            this.StyledFragment.FromXml(x.FirstChild, this.Styles);
                        }
                        break;
                    case "inner":
                        foreach (XmlNode xx in x.ChildNodes)
                        {
                            // Inner documents get a null parent, so GetStyledFragment from their
                            // items stops at the inner document, not at this one.
                            if (UnitextItem.CreateFromXml(xx, null) is UnitextDocument d)
                                this.InnerDocuments.Add(d);
                        }
                        break;
                }
            }
            // ссылки фрагментов текста на прямоугольники страниц
            List<UnitextItem> all = new List<UnitextItem>();
            this.GetAllItems(all, 0);
            foreach (UnitextItem it in all)
            {
                UnitextPlaintext pt = it as UnitextPlaintext;
                if (pt == null || pt.LayoutRefs == null)
                    continue;
                pt.Layout = new List<UnilayRectangle>();
                // Each reference is "page number.rectangle index": "3.0 3.2" takes rectangles 0
                // and 2 of the page whose Number is 3. Malformed tokens, unknown pages and
                // out-of-range indexes are skipped.
                foreach (string rf in pt.LayoutRefs.Split(' '))
                {
                    string[] pp = rf.Split('.');
                    int pn, ri;
                    if (pp.Length != 2 || !int.TryParse(pp[0], out pn) || !int.TryParse(pp[1], out ri))
                        continue;
                    UnilayPage page = this.Pages.Find(p => p.Number == pn);
                    if (page != null && ri >= 0 && ri < page.Rects.Count)
                        pt.Layout.Add(page.Rects[ri]);
                }
                // Cleared so the raw references are not resolved again.
                pt.LayoutRefs = null;
            }
        }

        public override string ToString()
        {
            // A missing file name shows as empty text, e.g. "Document  (Pdf)".
            return string.Format("Document {0} ({1})", this.SourceFileName ?? "", this.SourceFormat);
        }
    }
}
