/*
 * Helpers for a Windows Forms front end over referents: placing a form, forwarding wait-window
 * calls to WaitForm, turning referents and slots into images, captions and multi-line
 * descriptions, and building a tree of TreeNodeWrapper nodes. CreateTreeWrapper wraps each
 * referent in a node and links nodes through general or parent referents, plus ShowAsParent slots
 * for ownership. It then flags cycles, picks roots, and can group the roots under one node per
 * type and sort them. It writes node keys into each input referent's Tag, so those Tag values
 * change as a side effect. ProgramName is the only static field, and nothing in this class reads
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using Dratalix.Ner.Core;
using Dratalix.Ner.Core.Internal;
using Dratalix.Ner;
using Dratalix.Ner.Metadata;
using Dratalix.Morph;

namespace Dratalix.Ner
{
    /// <summary>
    /// Рмплементация некоторый пользовательских функций для интерфейса
    /// </summary>
    public static class GuiHelper
    {
        /// <summary>
        /// Название текущей программы (если понадобится обратиться из DLL)
        /// </summary>
        public static string ProgramName = "";

        /// <summary>
        /// Размещение формы по центру
        /// </summary>
        /// <param name="frm">форма</param>
        public static void SetWinForm(Form frm)
        {
            // Manual start position makes the form use the Location set next instead of a position
            // chosen by Windows Forms.
            frm.StartPosition = FormStartPosition.Manual;
            // Centers on the full bounds of the primary screen, not its working area, using
            // integer division: for a 1920x1080 screen and an 800x600 form the corner lands at
            // (560, 240). A form larger than the screen gets a negative coordinate.
            frm.Location = new Point((Screen.PrimaryScreen.Bounds.Width - frm.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - frm.Height) / 2);
        }

        /// <summary>
        /// Начать показ окна ожидания длительного процесса
        /// </summary>
        /// <param name="msg">сообщение в окне ожидания</param>
        public static void WaitBegin(string msg, bool useProgress = false)
        {
            // Forwards to WaitForm with useProgress unchanged; no wait state is kept in this
            // class.
            WaitForm.WaitBegin(msg, useProgress);
        }

        /// <summary>
        /// Установить текущий процент прогресса
        /// </summary>
        /// <param name="percent">процент от 0 до 100 (если > 100, то будет индикация выполнения)</param>
        /// <returns>true, если прервать обработку запросом пользователя</returns>
        public static bool WaitPercent(int percent)
        {
            // Returns WaitForm's answer unchanged; percent is not clamped here, so values above
            // 100 reach WaitForm as given.
            return WaitForm.WaitPercent(percent);
        }

        /// <summary>
        /// Закончить показ окна ожидания
        /// </summary>
        public static void WaitEnd()
        {
            // Forwards to WaitForm, closing what WaitBegin opened.
            WaitForm.WaitEnd();
        }

        /// <summary>
        /// Получить картинку, представляющую объект
        /// </summary>
        /// <param name="item">объект из Referent или id картинки</param>
        /// <returns>картинка</returns>
        public static Image GetImage(object item)
        {
            // A string argument is taken as the image id itself; anything else must be a Referent
            // to supply one.
            string id = item as string;
            if (id == null)
            {
                Referent r = item as Referent;
                // Null, and objects that are neither strings nor referents, get the bundled
                // unknown image rather than null.
                if (r == null)
                    return Properties.Resources.unknown;
                id = r.GetImageId();
            }
            // An id with no registered image, or a wrapper without bytes, yields null, so callers
            // must handle a missing image.
            ImageWrapper iw = ProcessorService.GetImageById(id);
            if (iw == null || iw.Content == null)
                return null;
            try
            {
                // The decoded bitmap is cached on the wrapper, so the bytes are decoded once and
                // later calls for the same id return the same Image instance.
                if (iw.Image == null)
                {
                    using (MemoryStream ms = new MemoryStream(iw.Content))
                    {
                        iw.Image = new Bitmap(ms);
                    }
                }
                // A cached Image that is not a Bitmap comes back as null through the as cast.
                return iw.Image as Bitmap;
            }
            catch (Exception)
            {
                // A decode failure returns null and leaves iw.Image unset, so the next call for
                // that id tries to decode again.
                return null;
            }
        }

        /// <summary>
        /// Для вывода в Tree или ListBox
        /// </summary>
        /// <param name="item">объект для вывода (чаще всего Referent или Slot)</param>
        /// <param name="lang">выходная локализация</param>
        /// <returns>строка</returns>
        public static string GetCaption(object item, MorphLang lang = null)
        {
            // Slots are tested first; a null item is not a Slot, so it falls through to the "Null"
            // text below.
            Slot sl = item as Slot;
            if (sl != null)
            {
                // A slot's caption is its feature's caption in the owner's type, falling back to
                // the feature name, then to the raw TypeName when the owner, the type or the
                // feature is missing.
                if (sl.Owner == null || sl.Owner.InstanceOf == null)
                    return sl.TypeName;
                Feature f = sl.Owner.InstanceOf.FindFeature(sl.TypeName);
                if (f == null)
                    return sl.TypeName;
                return f.Caption ?? f.Name;
            }
            if (item == null)
                return "Null";
            // lang is passed through even when null, unlike CreateTreeWrapper, which substitutes
            // MorphLang.Unknown; the first argument is true here but false in GetDescription's
            // short description.
            if (item is Referent)
                return (item as Referent).ToStringEx(true, lang, 0);
            return item.ToString();
        }

        /// <summary>
        /// Для вывода в отдельность
        /// </summary>
        /// <param name="item">объект для вывода (чаще всего Referent или Slot)</param>
        /// <param name="lang">выходная локализация</param>
        /// <param name="addOccurence">выводить ли вхождения</param>
        /// <param name="outShortDsc">вывести ли краткое описание и историю привязок к онтологиям</param>
        /// <returns>строка</returns>
        public static string GetDescription(object item, MorphLang lang = null, bool addOccurence = true, bool outShortDsc = true)
        {
            // Non-referents get no structured text: null gives null and anything else its
            // ToString.
            Referent r = item as Referent;
            if (r == null)
            {
                if (item == null)
                    return null;
                return item.ToString();
            }
            // Sections are joined with CRLF: type, optional short description and ontology links,
            // plain properties, links to other referents, then occurrences.
            StringBuilder res = new StringBuilder();
            // Uses the caption from the type metadata and falls back to TypeName when InstanceOf
            // is null.
            res.AppendFormat("Тип объекта: {0}", r.InstanceOf == null ? r.TypeName : r.InstanceOf.Caption);
            if (outShortDsc)
            {
                res.AppendFormat("\r\nКраткое описание: {0}", r.ToStringEx(false, lang, 0));
                if (r.OntologyItems != null)
                {
                    foreach (ExtOntologyItem ex in r.OntologyItems)
                    {
                        // Each external ontology link is shown by its ExtId when present,
                        // otherwise by the item's own text.
                        res.AppendFormat("\r\nПривязка к внешней онтологии: {0}", ex.ExtId == null ? ex.ToString() : ex.ExtId.ToString());
                    }
                }
            }
            // This header is written even when every slot is skipped.
            res.Append("\r\nСвойства: ");
            string val;
            // First pass: internal slots and slots pointing to referents are skipped; the referent
            // slots are listed in the second pass.
            foreach (Slot s in r.Slots)
            {
                if (s.IsInternal)
                    continue;
                if (s.Value is Referent)
                    continue;
                val = s.ToStringEx(lang);
                // Long values keep head and tail: a 1000-character value becomes 300 + 5 + 200 =
                // 505 characters, while a value of exactly 500 stays whole.
                if (val.Length > 500)
                    val = val.Substring(0, 300) + " ... " + val.Substring(val.Length - 200);
                res.AppendFormat("\r\n\t{0}", val);
            }
            // Despite its name, first becomes true once a section heading has been written, so a
            // heading appears only when at least one matching item exists.
            bool first = false;
            // Second pass lists only non-internal slots whose value is a referent.
            foreach (Slot s in r.Slots)
            {
                if (s.IsInternal)
                    continue;
                if (!(s.Value is Referent))
                    continue;
                if (!first)
                {
                    first = true;
                    res.AppendFormat("\r\n\r\nСвязи с другими объектами");
                }
                res.AppendFormat("\r\n\t{0}", s.ToStringEx(lang));
            }
            if (addOccurence)
            {
                first = false;
                // The referent's own occurrences share one line, each given as quoted text with
                // its begin and end characters.
                foreach (TextAnnotation occ in r.Occurrence)
                {
                    if (!first)
                    {
                        res.Append("\r\n\r\nФрагменты исходных текстов:\r\n");
                        first = true;
                    }
                    res.AppendFormat("'{0}' [{1}..{2}] ", occ.ToString(), occ.BeginChar, occ.EndChar);
                }
                // Per-slot occurrences follow; this loop does not skip internal slots, and it
                // prints each fragment with GetText rather than ToString.
                foreach (Slot s in r.Slots)
                {
                    if (s.Occurrence != null && s.Occurrence.Count > 0)
                    {
                        res.AppendFormat("\r\nФрагменты исходных текстов для '{0}':", s.ToString());
                        foreach (TextAnnotation occ in s.Occurrence)
                        {
                            res.AppendFormat(" '{0}'", occ.GetText());
                        }
                    }
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// A display node for one referent or for a type group, with links in both directions;
        /// Parents and Children stay null until a link is added, and Error marks nodes found on a
        /// parent cycle.
        /// </summary>
        public class TreeNodeWrapper : IComparable
        {
            /// <summary>
            /// CompareTo and the Display fallback dereference Source, so a node needs one before it
            /// is displayed or sorted.
            /// </summary>
            public Referent Source;
            string m_Display;
            public List<TreeNodeWrapper> Parents;
            public List<TreeNodeWrapper> Children;
            public string Error;
            /// <summary>
            /// Cached Source.ToSortString result, filled lazily by CompareTo on either side of a
            /// comparison.
            /// </summary>
            string m_SortString;
            /// <summary>
            /// Not set anywhere in this class; it is left to callers.
            /// </summary>
            public object Tag;

            /// <summary>
            /// An explicit Display overrides the Source text; setting it back to null restores the
            /// fallback.
            /// </summary>
            public string Display
            {
                get 
                {
                    if (m_Display != null)
                        return m_Display;
                    return Source.ToString();
                }
                set
                {
                    m_Display = value;
                }
            }

            /// <summary>
            /// Error text takes precedence, so flagged nodes show as "ERR &lt;error&gt;:
            /// &lt;source&gt;" even when Display is set.
            /// </summary>
            public override string ToString()
            {
                if (Error != null)
                    return string.Format("ERR {0}: {1}", Error, Source);
                if (m_Display != null)
                    return m_Display;
                return Source.ToString();
            }

            /// <summary>
            /// Recursion stops at nodes with an Error, which keeps it from looping forever through
            /// nodes flagged as lying on a cycle.
            /// </summary>
            public void Sorting()
            {
                if (Children != null && Error == null)
                {
                    Children.Sort();
                    foreach (TreeNodeWrapper ch in Children)
                    {
                        ch.Sorting();
                    }
                }
            }

            /// <summary>
            /// Compares the cached sort strings with string.Compare, which is culture-sensitive;
            /// obj must be a TreeNodeWrapper.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (this.m_SortString == null)
                    this.m_SortString = Source.ToSortString();
                if ((obj as TreeNodeWrapper).m_SortString == null)
                    (obj as TreeNodeWrapper).m_SortString = (obj as TreeNodeWrapper).Source.ToSortString();
                return string.Compare(this.m_SortString, (obj as TreeNodeWrapper).m_SortString);
            }
        }

        /// <summary>
        /// Chooses the links CreateTreeWrapper builds: No adds none, General follows
        /// GeneralReferent, and Ownership follows ParentReferent plus ShowAsParent slots.
        /// </summary>
        public enum TreeNodeWrapperTyp
        {
            No,
            General,
            Ownership,
            
        }

        /// <summary>
        /// Iterative depth-first search over parent links with an explicit stack; seen stops any
        /// node from being expanded twice, so the search ends even when other cycles are reachable.
        /// w.Parents must not be null.
        /// </summary>
        private static bool IsInCycle(TreeNodeWrapper w)
        {
            List<TreeNodeWrapper> seen = new List<TreeNodeWrapper>();
            List<TreeNodeWrapper> stack = new List<TreeNodeWrapper>(w.Parents);
            while (stack.Count > 0)
            {
                TreeNodeWrapper x = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                // Reaching w again means w lies on a cycle, for example w -> a -> w.
                if (x == w)
                    return true;
                if (seen.Contains(x))
                    continue;
                seen.Add(x);
                if (x.Parents != null)
                    stack.AddRange(x.Parents);
            }
            return false;
        }

        /// <summary>
        /// Преобразовать результат иерархии типов в иерархию для TreeView
        /// </summary>
        /// <param name="objs">входная коллекция</param>
        /// <returns>иерархия</returns>
        public static List<TreeNodeWrapper> CreateTreeWrapper(ICollection<Referent> objs, TreeNodeWrapperTyp typ, bool groupByTypes = true, bool sorting = true, MorphLang lang = null)
        {
            // Nodes are keyed by a running counter rather than by referent, so a referent listed
            // twice gets two nodes, and its Tag keeps only the later key.
            Dictionary<string, TreeNodeWrapper> dic = new Dictionary<string, TreeNodeWrapper>();
            int i = 1;
            foreach (Referent r in objs)
            {
                string tag = i.ToString();
                i++;
                // When lang is null, MorphLang.Unknown is used for the node text.
                dic.Add(tag, new TreeNodeWrapper() { Source = r, Display = r.ToStringEx(false, lang == null ? MorphLang.Unknown : lang, 0) });
                // The referent's Tag is overwritten with the node key ("1", "2", ...). Parent
                // links are later resolved through this Tag, and a key left by an earlier call on
                // a referent outside objs leads to a node of another source, which is not linked.
                r.Tag = tag;
            }
            // Links each node to the node of its general or parent referent; with
            // TreeNodeWrapperTyp.No nothing is linked here.
            foreach (TreeNodeWrapper w in dic.Values)
            {
                Referent tomy = null;
                if (typ == TreeNodeWrapperTyp.General)
                    tomy = w.Source.GeneralReferent;
                else if (typ == TreeNodeWrapperTyp.Ownership)
                    tomy = w.Source.ParentReferent;
                if (tomy != null)
                {
                    string tag = tomy.Tag as string;
                    TreeNodeWrapper twr;
                    // The Source check rejects a Tag that maps to another referent's node, and twr
                    // != w rejects a self link; the Contains checks keep links unique.
                    if (tag != null && dic.TryGetValue(tag, out twr) && twr != w && twr.Source == tomy)
                    {
                        if (twr.Children == null)
                            twr.Children = new List<TreeNodeWrapper>();
                        if (!twr.Children.Contains(w))
                            twr.Children.Add(w);
                        if (w.Parents == null)
                            w.Parents = new List<TreeNodeWrapper>();
                        if (!w.Parents.Contains(twr))
                            w.Parents.Add(twr);
                    }
                }
            }
            // For ownership, a slot whose feature has ShowAsParent makes the slot's owner the
            // parent of the referent it points to.
            if (typ == TreeNodeWrapperTyp.Ownership)
            {
                foreach (TreeNodeWrapper w in dic.Values)
                {
                    foreach (Slot s in w.Source.Slots)
                    {
                        if (s.DefiningFeature != null && s.DefiningFeature.ShowAsParent && (s.Value is Referent))
                        {
                            string tag = (s.Value as Referent).Tag as string;
                            TreeNodeWrapper twr2;
                            // Only referents present in objs are linked; the Source check again
                            // rejects stale Tags.
                            if (tag != null && dic.TryGetValue(tag, out twr2) && twr2.Source == s.Value)
                            {
                                if (w.Children == null)
                                    w.Children = new List<TreeNodeWrapper>();
                                if (!w.Children.Contains(twr2))
                                    w.Children.Add(twr2);
                                if (twr2.Parents == null)
                                    twr2.Parents = new List<TreeNodeWrapper>();
                                if (!twr2.Parents.Contains(w))
                                    twr2.Parents.Add(w);
                            }
                        }
                    }
                }
            }
            // rt holds the first-parent chain being walked and is cleared for each parent.
            List<TreeNodeWrapper> rt = new List<TreeNodeWrapper>();
            foreach (TreeNodeWrapper w in dic.Values)
            {
                if (w.Parents != null)
                {
                    // From each parent, the walk follows first parents upward, and a node met
                    // twice flags the whole chain. For w -> a -> b -> a, rt is [w, a, b] when a
                    // repeats, so w is flagged although it only leads into the cycle.
                    foreach (TreeNodeWrapper v in w.Parents)
                    {
                        rt.Clear();
                        rt.Add(w);
                        TreeNodeWrapper xx = v;
                        while (xx != null)
                        {
                            if (rt.Contains(xx))
                            {
                                foreach (TreeNodeWrapper yy in rt)
                                {
                                    yy.Error = "Circle dep";
                                }
                                break;
                            }
                            // A node without parents ends the chain at a root, and nothing is
                            // flagged.
                            if (xx.Parents == null || xx.Parents.Count < 1)
                                break;
                            rt.Add(xx);
                            xx = xx.Parents[0];
                        }
                    }
                    // A node that can reach itself through any of its parents is flagged too.
                    if (w.Error == null && IsInCycle(w))
                        w.Error = "Circle dep";
                }
            }
            // Roots are the nodes without parents plus every flagged node, so cycles, which have
            // no parentless entry, still appear at the top; flagged nodes also stay in their
            // parents' Children.
            List<TreeNodeWrapper> res = new List<TreeNodeWrapper>();
            foreach (TreeNodeWrapper w in dic.Values)
            {
                if (w.Parents == null || w.Error != null)
                    res.Add(w);
            }
            if (groupByTypes)
            {
                List<TreeNodeWrapper> newres = new List<TreeNodeWrapper>();
                // dic is reused, now keyed by type name, to hold one group node per type.
                dic.Clear();
                foreach (TreeNodeWrapper rr in res)
                {
                    string typname = rr.Source.TypeName;
                    TreeNodeWrapper tr;
                    if (!dic.TryGetValue(typname, out tr))
                    {
                        tr = new TreeNodeWrapper();
                        // The group's Source is whatever the first analyzer returning a referent
                        // for this type creates; it supplies the caption and sort string.
                        foreach (Analyzer a in ProcessorService.Analyzers)
                        {
                            if ((tr.Source = a.CreateReferent(typname)) != null)
                                break;
                        }
                        // Without such an analyzer the root stays ungrouped at the top level; no
                        // group is stored, so later roots of that type retry the analyzers and
                        // also stay ungrouped.
                        if (tr.Source == null)
                        {
                            newres.Add(rr);
                            continue;
                        }
                        newres.Add(tr);
                        dic.Add(typname, tr);
                    }
                    // Group links are added after cycle detection, so they never set Error.
                    if (tr.Children == null)
                        tr.Children = new List<TreeNodeWrapper>();
                    tr.Children.Add(rr);
                    if (rr.Parents == null)
                        rr.Parents = new List<TreeNodeWrapper>();
                    rr.Parents.Add(tr);
                }
                // Top-level nodes keep the order in which they first appear; only their
                // descendants are sorted.
                foreach (TreeNodeWrapper tr in newres)
                {
                    if (tr.Children != null)
                    {
                        // Only group nodes get a count caption: three roots of one type give "(3)
                        // " followed by the type caption. Ungrouped roots with children keep their
                        // text but are still sorted.
                        if (dic.ContainsValue(tr))
                            tr.Display = string.Format("({0}) {1}", tr.Children == null ? 0 : tr.Children.Count, tr.Source.InstanceOf.Caption);
                        if (sorting)
                        {
                            tr.Sorting();
                        }
                    }
                }
                res = newres;
            }
            // When groupByTypes is false, no node is sorted, whatever sorting says.
            return res;
        }
    }
}
