/*
 * Converts HTML into a UnitextDocument via HtmlAgilityPack. Read stores the page title as an
 * attribute and walks the body, or the whole document when there is no body, with ReadNodes.
 * ReadNodes appends to a container: block tags become nested containers followed by a newline,
 * other unknown tags are flattened into the current container, and tables and lists go to
 * ReadTable and ReadList. Those call ReadNodes again for each cell or item and tidy the result
 * with Simplify. Whitespace in text is collapsed except directly inside pre.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using HtmlAgilityPack;

namespace Dratalix.Unitext.Internal
{
    /// <summary>
    /// Чтение HTML пакетом HtmlAgilityPack
    /// </summary>
    static class HtmlReader
    {
        /// <summary>
        /// Tags that get their own container and trailing newline. Tags neither here nor handled in
        /// the switch are unwrapped into the enclosing container.
        /// </summary>
        static readonly HashSet<string> m_Blocks = new HashSet<string>() { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "blockquote", "address", 
            "section", "article", "header", "footer", "main", "nav", "aside", "form", "fieldset", "dl", "dt", "dd", "center", "figure", "figcaption", "li", "caption" };

        internal static UnitextDocument Read(string html)
        {
            HtmlDocument hd = new HtmlDocument();
            hd.LoadHtml(html);
            UnitextDocument doc = new UnitextDocument();
            HtmlNode title = hd.DocumentNode.SelectSingleNode("//title");
            if (title != null && !string.IsNullOrWhiteSpace(title.InnerText))
                doc.Attrs["title"] = HtmlEntity.DeEntitize(title.InnerText).Trim();
            UnitextContainer cnt = new UnitextContainer();
            HtmlReader.ReadNodes(hd.DocumentNode.SelectSingleNode("//body") ?? hd.DocumentNode, cnt);
            doc.SetContent(cnt);
            return doc;
        }

        static void ReadNodes(HtmlNode parent, UnitextContainer cnt)
        {
            foreach (HtmlNode n in parent.ChildNodes)
            {
                if (n.NodeType == HtmlNodeType.Text)
                {
                    string txt = HtmlEntity.DeEntitize(n.InnerText);
                    if (parent.Name != "pre")
                        txt = HtmlReader.CollapseSpaces(txt);
                    // Whitespace-only text is dropped at the start of a container or after an item
                    // reporting IsWhitespaces, so indentation between tags does not pile up. Other
                    // text joins the previous plain text.
                    if (txt.Trim().Length == 0 && (cnt.Children.Count == 0 || cnt.Children.Last().IsWhitespaces))
                        continue;
                    if (cnt.Children.Count > 0 && cnt.Children.Last() is UnitextPlaintext last)
                        last.Text += txt;
                    else
                        cnt.Add(new UnitextPlaintext() { Text = txt });
                    continue;
                }
                if (n.NodeType != HtmlNodeType.Element)
                    continue;
                switch (n.Name)
                {
                    // These elements are skipped together with all their content.
                    case "script": case "style": case "head": case "noscript": case "title":
                        break;
                    case "br":
                        cnt.Add(new UnitextNewline());
                        break;
                    case "img":
                        cnt.Add(new UnitextImage() { Text = n.GetAttributeValue("alt", null) });
                        break;
                    case "table":
                        cnt.Add(HtmlReader.ReadTable(n));
                        break;
                    case "ul": case "ol":
                        cnt.Add(HtmlReader.ReadList(n));
                        break;
                    // Link content is read into its own container. The href value is stored as
                    // written, or as null when absent.
                    case "a":
                        UnitextContainer ac = new UnitextContainer();
                        HtmlReader.ReadNodes(n, ac);
                        UnitextHyperlink hl = new UnitextHyperlink() { Href = n.GetAttributeValue("href", null) };
                        hl.SetContent(HtmlReader.Simplify(ac));
                        cnt.Add(hl);
                        break;
                    case "sup": case "sub":
                        // Superscript and subscript take the whole inner text as one item,
                        // flattening any markup inside.
                        cnt.Add(new UnitextPlaintext() { Text = HtmlEntity.DeEntitize(n.InnerText).Trim(), Typ = n.Name == "sup" ? UnitextPlaintextType.Sup : UnitextPlaintextType.Sub });
                        break;
                    default:
                        if (m_Blocks.Contains(n.Name))
                        {
                            // Within the block set, only h1..h6 are two characters long and start
                            // with 'h', so they become Head; div becomes Div and the rest Parag. A
                            // block with no children is dropped along with its newline.
                            UnitextContainer pc = new UnitextContainer() { Typ = n.Name == "div" ? UnitextContainerType.Div : 
                                (n.Name.Length == 2 && n.Name[0] == 'h' ? UnitextContainerType.Head : UnitextContainerType.Parag) };
                            HtmlReader.ReadNodes(n, pc);
                            if (pc.Children.Count > 0)
                            {
                                cnt.Add(pc);
                                cnt.Add(new UnitextNewline());
                            }
                        }
                        else
                            HtmlReader.ReadNodes(n, cnt);
                        break;
                }
            }
        }

        static string CollapseSpaces(string txt)
        {
            StringBuilder res = new StringBuilder();
            foreach (char ch in txt)
            {
                // Runs of whitespace shrink to one space, while the no-break space is kept: "a
                // \n\t b" becomes "a b".
                bool sp = char.IsWhiteSpace(ch) && ch != '\u00A0';
                if (!sp)
                    res.Append(ch);
                else if (res.Length == 0 || res[res.Length - 1] != ' ')
                    res.Append(' ');
            }
            return res.ToString();
        }

        static UnitextItem Simplify(UnitextContainer cnt)
        {
            // Drops trailing newlines left by blocks and trims every plain text before the
            // container's own Simplify.
            while (cnt.Children.Count > 0 && cnt.Children.Last() is UnitextNewline)
                cnt.Children.RemoveAt(cnt.Children.Count - 1);
            foreach (UnitextItem it in cnt.Children)
            {
                if (it is UnitextPlaintext pt)
                    pt.Text = pt.Text.Trim();
            }
            return cnt.Simplify();
        }

        static UnitextList ReadList(HtmlNode n)
        {
            UnitextList list = new UnitextList();
            int num = 0;
            // Only direct li children count. Ordered lists number them "1.", "2." and so on;
            // unordered lists use a bullet.
            foreach (HtmlNode li in n.ChildNodes.Where(x => x.Name == "li"))
            {
                num++;
                UnitextListitem it = new UnitextListitem() { Parent = list };
                it.Prefix = new UnitextPlaintext() { Text = n.Name == "ol" ? num + "." : "•", Parent = it };
                UnitextContainer c = new UnitextContainer();
                // The first nested list becomes the item's sublist. Every nested list is detached
                // from the parsed tree so that ReadNodes does not read its text again as item
                // content. ToList keeps the iteration valid while nodes are removed.
                foreach (HtmlNode sub in li.ChildNodes.Where(x => x.Name == "ul" || x.Name == "ol").ToList())
                {
                    if (it.Sublist == null)
                    {
                        it.Sublist = HtmlReader.ReadList(sub);
                        it.Sublist.Parent = it;
                    }
                    sub.Remove();
                }
                HtmlReader.ReadNodes(li, c);
                it.Content = HtmlReader.Simplify(c);
                if (it.Content != null)
                    it.Content.Parent = it;
                list.Items.Add(it);
            }
            return list;
        }

        static UnitextTable ReadTable(HtmlNode n)
        {
            UnitextTable tab = new UnitextTable();
            int row = 0;
            // Takes rows whose nearest table ancestor is this table, thead and tbody rows
            // included. Rows of nested tables are read as part of their cell.
            foreach (HtmlNode tr in n.Descendants("tr").Where(x => x.Ancestors("table").First() == n))
            {
                int col = 0;
                foreach (HtmlNode td in tr.ChildNodes.Where(x => x.Name == "td" || x.Name == "th"))
                {
                    // пропуск позиций, занятых объединёнными ячейками предыдущих строк
                    while (tab.GetCell(row, col) != null)
                        col++;
                    // Span values below 1 are raised to 1.
                    int rs = Math.Max(td.GetAttributeValue("rowspan", 1), 1);
                    int cs = Math.Max(td.GetAttributeValue("colspan", 1), 1);
                    UnitextContainer c = new UnitextContainer();
                    HtmlReader.ReadNodes(td, c);
                    tab.AddCell(row, row + rs - 1, col, col + cs - 1, HtmlReader.Simplify(c));
                    col += cs;
                }
                // Every tr takes a row index, even one without cells.
                row++;
            }
            return tab;
        }
    }
}
