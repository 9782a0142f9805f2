/*
 * Converts a docx package into a UnitextDocument. Read opens the package, copies package
 * properties into document attributes and walks the body with ReadBlocks. When structure is
 * requested, it then reads the headers and footers of each section properties element. ReadBlocks
 * sends paragraphs to ReadParagraph, which collects inline items through ReadInlines and either
 * adds them to the container or passes them to AddListItem. The instance fields are shared walking
 * state: the styled fragment new items attach to, the list that consecutive numbered paragraphs
 * extend, and per-numbering counters. ReadTable and ReadFootnote save and restore that state
 * around nested content, and GetStyle deduplicates styles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocProperties = DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties;

namespace Dratalix.Unitext.Internal
{
    /// <summary>
    /// Чтение документов Word OpenXML (docx) пакетом DocumentFormat.OpenXml
    /// </summary>
    class DocxReader
    {
        /// <summary>
        /// The document being built; Read returns it.
        /// </summary>
        UnitextDocument m_Doc = new UnitextDocument();
        MainDocumentPart m_Main;
        /// <summary>
        /// Загружать стили, стилевые фрагменты и колонтитулы
        /// </summary>
        bool m_Struct;
        /// <summary>
        /// Текущий стилевой фрагмент-владелец (null - фрагменты не создаются)
        /// </summary>
        UnitextStyledFragment m_Frag;
        /// <summary>
        /// Текущий список и счётчики нумерации (numId -> счётчики по уровням)
        /// </summary>
        UnitextList m_List;
        /// <summary>
        /// Counters keyed by numbering id text, with ten slots, one for each list level 0..9.
        /// </summary>
        Dictionary<string, int[]> m_Counters = new Dictionary<string, int[]>();

        internal static UnitextDocument Read(byte[] content, bool loadStructure)
        {
            // A new reader per call, so walking state never passes from one document to another.
            DocxReader rd = new DocxReader() { m_Struct = loadStructure };
            using (MemoryStream ms = new MemoryStream(content))
            {
                // The package is opened read-only.
                using (WordprocessingDocument wd = WordprocessingDocument.Open(ms, false))
                {
                    rd.m_Main = wd.MainDocumentPart;
                    var pp = wd.PackageProperties;
                    rd.AddAttr("title", pp.Title);
                    rd.AddAttr("subject", pp.Subject);
                    rd.AddAttr("author", pp.Creator);
                    rd.AddAttr("keywords", pp.Keywords);
                    rd.AddAttr("description", pp.Description);
                    rd.AddAttr("lastmodifiedby", pp.LastModifiedBy);
                    // Absent dates give null, which AddAttr ignores.
                    rd.AddAttr("created", pp.Created?.ToString("yyyy-MM-dd HH:mm:ss"));
                    rd.AddAttr("modified", pp.Modified?.ToString("yyyy-MM-dd HH:mm:ss"));
                    // The root Document fragment; paragraph and table fragments hang below it.
                    // Without structure, m_Frag stays null and no styled fragments are created
                    // anywhere.
                    if (loadStructure)
                        rd.m_Doc.StyledFragment = rd.m_Frag = new UnitextStyledFragment() { Typ = UnitextStyledFragmentType.Document };
                    UnitextContainer cnt = new UnitextContainer();
                    Body body = rd.m_Main.Document.Body;
                    rd.ReadBlocks(body, cnt);
                    rd.m_Doc.SetContent(cnt);
                    if (loadStructure)
                    {
                        // Headers and footers are read with no owner fragment, so their content
                        // gets no styled fragments.
                        rd.m_Frag = null;
                        foreach (SectionProperties sp in body.Descendants<SectionProperties>())
                        {
                            rd.ReadSection(sp);
                        }
                    }
                }
            }
            return rd.m_Doc;
        }

        /// <summary>
        /// Null or empty values are not stored; a repeated name overwrites the earlier value.
        /// </summary>
        void AddAttr(string name, string val)
        {
            if (!string.IsNullOrEmpty(val))
                this.m_Doc.Attrs[name] = val;
        }

        /// <summary>
        /// Builds one page section from a section's header and footer references. Each reference id
        /// is resolved to a part through the main part's relationships. The section is added only
        /// if at least one part was read.
        /// </summary>
        void ReadSection(SectionProperties sp)
        {
            UnitextPagesection sec = new UnitextPagesection() { Parent = this.m_Doc };
            foreach (OpenXmlElement r in sp.Elements())
            {
                string id = (r as HeaderReference)?.Id?.Value ?? (r as FooterReference)?.Id?.Value;
                if (id == null)
                    continue;
                OpenXmlPart part = this.m_Main.GetPartById(id);
                // A referenced part that is neither a header nor a footer is skipped.
                OpenXmlElement root = (part as HeaderPart)?.Header ?? (OpenXmlElement)(part as FooterPart)?.Footer;
                if (root == null)
                    continue;
                UnitextContainer cnt = new UnitextContainer();
                this.ReadBlocks(root, cnt);
                UnitextPagesectionItem it = new UnitextPagesectionItem() { IsFooter = r is FooterReference, Parent = sec };
                it.SetContent(cnt.Simplify());
                sec.Items.Add(it);
            }
            if (sec.Items.Count > 0)
                this.m_Doc.Sections.Add(sec);
        }

        /// <summary>
        /// Прочитать блочные элементы (абзацы, таблицы)
        /// </summary>
        void ReadBlocks(OpenXmlElement parent, UnitextContainer cnt)
        {
            foreach (OpenXmlElement el in parent.Elements())
            {
                // Content controls and custom XML blocks are unwrapped recursively, so their
                // paragraphs land in the same container.
                if (el is Paragraph p)
                    this.ReadParagraph(p, cnt);
                else if (el is Table t)
                {
                    // A table ends the current list, so numbered paragraphs after it start a new
                    // list.
                    this.m_List = null;
                    cnt.Add(this.ReadTable(t));
                }
                else if (el is SdtBlock || el is SdtContentBlock || el is CustomXmlBlock)
                    this.ReadBlocks(el, cnt);
            }
        }

        UnitextTable ReadTable(Table t)
        {
            UnitextTable tab = new UnitextTable();
            // Saved here and restored after the rows, because each cell points m_Frag at its own
            // cell fragment.
            UnitextStyledFragment frag0 = this.m_Frag;
            UnitextStyledFragment tfrag = this.m_Frag?.AddChild(UnitextStyledFragmentType.Table, null);
            tab.StyledFrag = tfrag;
            int row = 0;
            foreach (TableRow tr in t.Elements<TableRow>())
            {
                int col = 0;
                foreach (TableCell tc in tr.Elements<TableCell>())
                {
                    // GridSpan counts grid columns, and col advances by it. A row with spans 2 and
                    // 1 gives cells at columns 0..1 and 2.
                    int span = tc.TableCellProperties?.GridSpan?.Val?.Value ?? 1;
                    VerticalMerge vm = tc.TableCellProperties?.VerticalMerge;
                    UnitextTablecell up = tab.GetCell(row - 1, col);
                    // A vertical-merge mark without a value, or with Continue, extends the cell
                    // above at the same grid column down to this row instead of creating a cell. A
                    // restart, or a continuation with no cell above, creates a new cell.
                    if (vm != null && (vm.Val == null || vm.Val.Value == MergedCellValues.Continue) && up != null)
                        up.RowEnd = row;
                    else
                    {
                        this.m_Frag = tfrag?.AddChild(UnitextStyledFragmentType.Tablecell, null);
                        UnitextContainer cnt = new UnitextContainer();
                        this.ReadBlocks(tc, cnt);
                        // Clears the list after each cell, so numbering in one cell does not
                        // continue into the next.
                        this.m_List = null;
                        tab.AddCell(row, row, col, col + span - 1, cnt.Simplify()).StyledFrag = this.m_Frag;
                    }
                    col += span;
                }
                // Rows made only of merge continuations still count toward RowsCount.
                if (row >= tab.RowsCount)
                    tab.RowsCount = row + 1;
                row++;
            }
            this.m_Frag = frag0;
            return tab;
        }

        void ReadParagraph(Paragraph p, UnitextContainer cnt)
        {
            ParagraphProperties pp = p.ParagraphProperties;
            // Paragraph attributes: alignment as text-align and the paragraph style id under
            // "name".
            SortedDictionary<string, string> pcss = new SortedDictionary<string, string>();
            if (pp?.Justification?.Val != null)
                pcss["text-align"] = pp.Justification.Val.InnerText;
            if (pp?.ParagraphStyleId?.Val != null)
                pcss["name"] = pp.ParagraphStyleId.Val.Value;
            // элементы абзаца с их оформлением
            List<KeyValuePair<UnitextItem, string>> items = new List<KeyValuePair<UnitextItem, string>>();
            this.ReadInlines(p, items);
            UnitextItem res = null;
            // A paragraph holding a single plain text uses that text item directly, and its run
            // CSS is merged into the paragraph attributes. A bold, centred paragraph thus gets one
            // style with name, text-align and font-weight. Otherwise the items go into a Parag
            // container.
            bool single = items.Count == 1 && items[0].Key is UnitextPlaintext;
            if (single)
            {
                res = items[0].Key;
                DocxReader.ParseCss(items[0].Value, pcss);
            }
            else if (items.Count > 0)
            {
                UnitextContainer pcnt = new UnitextContainer() { Typ = UnitextContainerType.Parag };
                foreach (var kp in items)
                {
                    pcnt.Add(kp.Key);
                }
                res = pcnt;
            }
            UnitextStyledFragment pfrag = null;
            // Fragments are made only when structure is loaded and the paragraph is not empty.
            // Inline fragments go only to items with non-empty CSS, so hyperlinks, breaks,
            // footnotes and images get none.
            if (this.m_Frag != null && res != null)
            {
                pfrag = this.m_Frag.AddChild(UnitextStyledFragmentType.Paragraph, this.GetStyle(pcss));
                res.StyledFrag = pfrag;
                if (!single)
                {
                    foreach (var kp in items)
                    {
                        if (kp.Value.Length > 0)
                            kp.Key.StyledFrag = pfrag.AddChild(UnitextStyledFragmentType.Inline, this.GetStyle(DocxReader.ParseCss(kp.Value, null)));
                    }
                }
            }
            NumberingProperties np = pp?.NumberingProperties;
            // Numbering id 0 counts as no numbering. A numbered paragraph goes into the list at
            // its level (default 0) and, unlike a plain paragraph, is not followed by a newline.
            if (np?.NumberingId?.Val != null && np.NumberingId.Val.Value != 0 && res != null)
            {
                this.AddListItem(np.NumberingId.Val.Value.ToString(), np.NumberingLevelReference?.Val?.Value ?? 0, res, cnt);
                return;
            }
            // A paragraph without numbering ends the current list. Every plain paragraph, even an
            // empty one, adds a newline.
            this.m_List = null;
            if (res != null)
                cnt.Add(res);
            cnt.Add(new UnitextNewline());
        }

        /// <summary>
        /// The first item creates the list and places it in the container at that point. Later
        /// numbered paragraphs append to the same list object until m_List is cleared.
        /// </summary>
        void AddListItem(string numId, int lev, UnitextItem content, UnitextContainer cnt)
        {
            if (this.m_List == null)
            {
                this.m_List = new UnitextList();
                cnt.Add(this.m_List);
            }
            UnitextList list = this.m_List;
            // Descends lev levels through the last item's sublist, creating sublists as needed,
            // and stops early at an empty list. A level-2 item right after a single level-0 item
            // thus lands in the new level-1 sublist.
            for (int i = 0; i < lev && list.Items.Count > 0; i++)
            {
                UnitextListitem last = list.Items[list.Items.Count - 1];
                if (last.Sublist == null)
                    last.Sublist = new UnitextList() { Parent = last };
                list = last.Sublist;
            }
            UnitextListitem it = new UnitextListitem() { Parent = list, Content = content };
            content.Parent = it;
            string pref = this.GetListPrefix(numId, lev);
            if (pref != null)
                it.Prefix = new UnitextPlaintext() { Text = pref, Parent = it };
            list.Items.Add(it);
        }

        /// <summary>
        /// Префикс элемента списка: маркер или номер по шаблону уровня (%1.%2.)
        /// </summary>
        string GetListPrefix(string numId, int lev)
        {
            // Counters are created on first use of a numbering id. Levels outside 0..9 get no
            // prefix.
            int[] cou;
            if (!this.m_Counters.TryGetValue(numId, out cou))
                this.m_Counters.Add(numId, cou = new int[10]);
            if (lev < 0 || lev > 9)
                return null;
            // Counting an item resets every deeper level: levels 0, 1, 1, 0 give counters 1, 1.1,
            // 1.2, 2.
            cou[lev]++;
            for (int i = lev + 1; i < cou.Length; i++)
            {
                cou[i] = 0;
            }
            // Follows the chain from numbering instance to abstract numbering to level definition.
            // A gap anywhere leaves the format or text null, which yields a bullet.
            Numbering num = this.m_Main.NumberingDefinitionsPart?.Numbering;
            NumberingInstance inst = num?.Elements<NumberingInstance>().FirstOrDefault(n => n.NumberID?.Value.ToString() == numId);
            int? absId = inst?.AbstractNumId?.Val?.Value;
            AbstractNum abs = num?.Elements<AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == absId);
            Level lv = abs?.Elements<Level>().FirstOrDefault(l => l.LevelIndex?.Value == lev);
            string fmt = lv?.NumberingFormat?.Val?.InnerText;
            string txt = lv?.LevelText?.Val?.Value;
            if (fmt == null || fmt == "bullet" || txt == null)
                return "•";
            // Replaces %1..%(lev+1) with the counters: level text "%1.%2." with counters [1, 2]
            // becomes "1.2.".
            for (int i = 0; i <= lev; i++)
            {
                txt = txt.Replace("%" + (i + 1), cou[i].ToString());
            }
            return txt;
        }

        /// <summary>
        /// Прочитать элементы внутри абзаца (прогоны, гиперссылки, сноски, картинки)
        /// </summary>
        void ReadInlines(OpenXmlElement parent, List<KeyValuePair<UnitextItem, string>> items)
        {
            foreach (OpenXmlElement el in parent.Elements())
            {
                if (el is Run r)
                {
                    // без загрузки структуры оформление не учитывается: абзац - один фрагмент текста
                    string css = this.m_Struct ? DocxReader.GetRunCss(r.RunProperties) : "";
                    UnitextPlaintextType typ = UnitextPlaintextType.Undefined;
                    VerticalTextAlignment va = r.RunProperties?.VerticalTextAlignment;
                    if (va?.Val != null && va.Val.Value == VerticalPositionValues.Superscript)
                        typ = UnitextPlaintextType.Sup;
                    else if (va?.Val != null && va.Val.Value == VerticalPositionValues.Subscript)
                        typ = UnitextPlaintextType.Sub;
                    // Text, tab and non-breaking hyphen become text. A page break becomes a page
                    // break, and other breaks or carriage returns become newlines. A footnote
                    // reference is replaced by the footnote's content, and a drawing becomes an
                    // image named by its description, or by its name when no description is set.
                    // Other run children are ignored.
                    foreach (OpenXmlElement rc in r.Elements())
                    {
                        if (rc is Text t)
                            DocxReader.AddText(items, t.Text, css, typ);
                        else if (rc is TabChar)
                            DocxReader.AddText(items, "\t", css, typ);
                        else if (rc is NoBreakHyphen)
                            DocxReader.AddText(items, "-", css, typ);
                        else if (rc is Break br && br.Type != null && br.Type.Value == BreakValues.Page)
                            items.Add(new KeyValuePair<UnitextItem, string>(new UnitextPagebreak(), ""));
                        else if (rc is Break || rc is CarriageReturn)
                            items.Add(new KeyValuePair<UnitextItem, string>(new UnitextNewline(), ""));
                        else if (rc is FootnoteReference fr)
                            items.Add(new KeyValuePair<UnitextItem, string>(this.ReadFootnote(fr.Id?.Value), ""));
                        else if (rc is Drawing dr)
                        {
                            DocProperties dp = dr.Descendants<DocProperties>().FirstOrDefault();
                            items.Add(new KeyValuePair<UnitextItem, string>(new UnitextImage() { Text = dp?.Description?.Value ?? dp?.Name?.Value }, ""));
                        }
                    }
                }
                else if (el is Hyperlink h)
                {
                    // Hyperlink content is read into its own list and container, dropping its run
                    // CSS. An id is resolved through the main part's hyperlink relationships to a
                    // URI, and an anchor becomes "#anchor".
                    List<KeyValuePair<UnitextItem, string>> sub = new List<KeyValuePair<UnitextItem, string>>();
                    this.ReadInlines(h, sub);
                    UnitextContainer hc = new UnitextContainer();
                    foreach (var kp in sub)
                    {
                        hc.Add(kp.Key);
                    }
                    UnitextHyperlink hl = new UnitextHyperlink();
                    hl.SetContent(hc.Simplify());
                    if (h.Id?.Value != null)
                        hl.Href = this.m_Main.HyperlinkRelationships.FirstOrDefault(x => x.Id == h.Id.Value)?.Uri.ToString();
                    else if (h.Anchor?.Value != null)
                        hl.Href = "#" + h.Anchor.Value;
                    items.Add(new KeyValuePair<UnitextItem, string>(hl, ""));
                }
                else if (el is SimpleField || el is SdtRun || el is SdtContentRun || el is InsertedRun || el is CustomXmlRun)
                    this.ReadInlines(el, items);
            }
        }

        static void AddText(List<KeyValuePair<UnitextItem, string>> items, string text, string css, UnitextPlaintextType typ)
        {
            // Empty text adds nothing.
            if (string.IsNullOrEmpty(text))
                return;
            // соседние фрагменты с одинаковым оформлением объединяются
            if (items.Count > 0 && items[items.Count - 1].Key is UnitextPlaintext last && items[items.Count - 1].Value == css && last.Typ == typ)
                last.Text += text;
            else
                items.Add(new KeyValuePair<UnitextItem, string>(new UnitextPlaintext() { Text = text, Typ = typ }, css));
        }

        UnitextFootnote ReadFootnote(long? id)
        {
            // An id with no matching footnote yields an empty footnote item.
            UnitextFootnote res = new UnitextFootnote();
            Footnote fn = this.m_Main.FootnotesPart?.Footnotes?.Elements<Footnote>().FirstOrDefault(f => f.Id?.Value == id);
            if (fn == null)
                return res;
            // Cleared during the footnote so its paragraphs neither attach to the surrounding
            // fragments nor join or end the surrounding list; restored afterwards.
            UnitextStyledFragment frag0 = this.m_Frag;
            UnitextList list0 = this.m_List;
            this.m_Frag = null;
            this.m_List = null;
            UnitextContainer cnt = new UnitextContainer();
            this.ReadBlocks(fn, cnt);
            this.m_Frag = frag0;
            this.m_List = list0;
            res.SetContent(cnt.Simplify());
            return res;
        }

        /// <summary>
        /// Оформление прогона в виде строки CSS
        /// </summary>
        static string GetRunCss(RunProperties rp)
        {
            if (rp == null)
                return "";
            StringBuilder res = new StringBuilder();
            // A Bold or Italic element without a value means on, and an explicit false means off.
            // Underline "none" adds nothing.
            if (rp.Bold != null && (rp.Bold.Val == null || rp.Bold.Val.Value))
                res.Append("font-weight:bold;");
            if (rp.Italic != null && (rp.Italic.Val == null || rp.Italic.Val.Value))
                res.Append("font-style:italic;");
            if (rp.Underline?.Val != null && rp.Underline.Val.Value != UnderlineValues.None)
                res.Append("text-decoration:underline;");
            // Font size is stored in half-points: "24" gives "font-size:12pt;". Only the ASCII
            // font name is used.
            if (rp.FontSize?.Val != null)
                res.AppendFormat("font-size:{0}pt;", double.Parse(rp.FontSize.Val.Value) / 2);
            if (rp.RunFonts?.Ascii != null)
                res.AppendFormat("font-family:{0};", rp.RunFonts.Ascii.Value);
            return res.ToString();
        }

        /// <summary>
        /// Adds pairs to the given dictionary, or to a new one when null. Each ';'-separated entry
        /// splits at its first ':', and entries with no name before the colon are dropped.
        /// "font-weight:bold;font-size:12pt;" yields two pairs, and a repeated name keeps the last
        /// value.
        /// </summary>
        static SortedDictionary<string, string> ParseCss(string css, SortedDictionary<string, string> res)
        {
            if (res == null)
                res = new SortedDictionary<string, string>();
            foreach (string a in css.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = a.IndexOf(':');
                if (i > 0)
                    res[a.Substring(0, i)] = a.Substring(i + 1);
            }
            return res;
        }

        /// <summary>
        /// Стиль документа с такими атрибутами (создаётся при отсутствии)
        /// </summary>
        UnitextStyle GetStyle(SortedDictionary<string, string> attrs)
        {
            // No attributes means no style. Otherwise the first existing style with exactly the
            // same pairs is reused.
            if (attrs.Count == 0)
                return null;
            foreach (UnitextStyle s in this.m_Doc.Styles)
            {
                if (s.Attrs.Count == attrs.Count && attrs.All(kp => s.Attrs.TryGetValue(kp.Key, out string v) && v == kp.Value))
                    return s;
            }
            // New ids follow the style count: the first style is "s1", the next "s2".
            UnitextStyle res = new UnitextStyle() { Id = "s" + (this.m_Doc.Styles.Count + 1), Attrs = attrs };
            this.m_Doc.Styles.Add(res);
            return res;
        }
    }
}
