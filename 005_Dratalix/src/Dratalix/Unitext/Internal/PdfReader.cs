/*
 * Converts PDF bytes into a UnitextDocument using PdfPig. Document info goes into attributes, and
 * each page becomes a UnilayPage holding word rectangles. GetLines groups a page's words into
 * lines. Read then turns each line into one plaintext fragment, whose Layout refers to the same
 * rectangle objects added to the page, and ends it with a newline. Pages are separated by
 * pagebreaks. When requested, GetPageImage supplies a page image, but only for pages that look
 * like a single scanned picture.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace Dratalix.Unitext.Internal
{
    /// <summary>
    /// Чтение PDF пакетом PdfPig: по странице UnilayPage с прямоугольниками слов,
    /// строки страниц - фрагменты текста со ссылками на прямоугольники
    /// </summary>
    static class PdfReader
    {
        /// <summary>
        /// pars must not be null, because its ExtractPageImageContent and MaxImageSize are read for
        /// every page.
        /// </summary>
        internal static UnitextDocument Read(byte[] content, CreateDocumentParam pars)
        {
            UnitextDocument doc = new UnitextDocument();
            UnitextContainer cnt = new UnitextContainer();
            // All page data is copied into Unitext objects inside this block, since the
            // PdfDocument is disposed when it ends.
            using (PdfDocument pdf = PdfDocument.Open(content))
            {
                doc.Attrs["pages"] = pdf.NumberOfPages.ToString();
                if (!string.IsNullOrEmpty(pdf.Information.Title))
                    doc.Attrs["title"] = pdf.Information.Title;
                if (!string.IsNullOrEmpty(pdf.Information.Author))
                    doc.Attrs["author"] = pdf.Information.Author;
                if (!string.IsNullOrEmpty(pdf.Information.Producer))
                    doc.Attrs["producer"] = pdf.Information.Producer;
                foreach (Page page in pdf.GetPages())
                {
                    // Page size is rounded to whole units here, while word rectangles keep their
                    // fractional double coordinates.
                    UnilayPage up = new UnilayPage() { Number = page.Number, Width = (int)Math.Round(page.Width), Height = (int)Math.Round(page.Height) };
                    doc.Pages.Add(up);
                    // The break is only added when earlier pages produced content, so there is
                    // none before the first page. There is also none after leading pages that had
                    // no words.
                    if (cnt.Children.Count > 0)
                        cnt.Add(new UnitextPagebreak());
                    if (pars.ExtractPageImageContent)
                        up.ImageContent = PdfReader.GetPageImage(page, pars.MaxImageSize);
                    // Line numbers restart at 1 on every page and match the order returned by
                    // GetLines.
                    int lineNum = 0;
                    foreach (List<Word> line in PdfReader.GetLines(page))
                    {
                        lineNum++;
                        UnitextPlaintext txt = new UnitextPlaintext() { Text = "", Layout = new List<UnilayRectangle>() };
                        Word prev = null;
                        foreach (Word w in line)
                        {
                            // PDF y grows upward, so Top and Bottom are flipped to distances from
                            // the page's top edge. Example: page height 800, word box top 700 and
                            // bottom 690 give Top 100 and Bottom 110.
                            UnilayRectangle r = new UnilayRectangle()
                            {
                                Page = up, Text = w.Text, LineNumber = lineNum,
                                Left = w.BoundingBox.Left, Right = w.BoundingBox.Right,
                                Top = page.Height - w.BoundingBox.Top, Bottom = page.Height - w.BoundingBox.Bottom,
                            };
                            // слово вплотную к предыдущему (например, после смены шрифта) - без пробела
                            r.NoWhitespaceBefore = prev != null && w.BoundingBox.Left - prev.BoundingBox.Right < w.BoundingBox.Height * 0.1;
                            // Example: for a word 12 units high, a gap under 1.2 units (or an
                            // overlap) joins it to the previous word; a wider gap inserts one
                            // space.
                            if (prev != null && !r.NoWhitespaceBefore)
                                txt.Text += " ";
                            txt.Text += w.Text;
                            // The same rectangle object goes into both the page's Rects and the
                            // fragment's Layout, so a change made through either is seen by both.
                            up.Rects.Add(r);
                            txt.Layout.Add(r);
                            prev = w;
                        }
                        cnt.Add(txt);
                        // Every line ends with a newline, including the last line on a page before
                        // the pagebreak.
                        cnt.Add(new UnitextNewline());
                    }
                }
            }
            doc.SetContent(cnt);
            return doc;
        }

        /// <summary>
        /// Слова страницы, разбитые на строки (сверху вниз, в строке - слева направо)
        /// </summary>
        static List<List<Word>> GetLines(Page page)
        {
            List<List<Word>> res = new List<List<Word>>();
            List<Word> line = null;
            double top = 0, bottom = 0;
            // Whitespace-only words are dropped. The rest are ordered by descending Top (top of
            // the page first in PDF coordinates), then by Left.
            foreach (Word w in page.GetWords().Where(x => !string.IsNullOrWhiteSpace(x.Text)).OrderByDescending(x => x.BoundingBox.Top).ThenBy(x => x.BoundingBox.Left))
            {
                double center = (w.BoundingBox.Top + w.BoundingBox.Bottom) / 2;
                // A new line starts when the word's vertical center falls outside the top..bottom
                // band of the line's first word. The band is never widened. Example: with a band
                // of 700..690, a word spanning 702..688 (center 695) joins the line, while one
                // spanning 685..675 (center 680) starts a new one.
                if (line == null || center > top || center < bottom)
                {
                    res.Add(line = new List<Word>());
                    top = w.BoundingBox.Top;
                    bottom = w.BoundingBox.Bottom;
                }
                line.Add(w);
            }
            // Words were ordered by Top first, so a taller word can come before a word to its
            // left; this re-sort restores left-to-right order within each line.
            foreach (List<Word> l in res)
            {
                l.Sort((a, b) => a.BoundingBox.Left.CompareTo(b.BoundingBox.Left));
            }
            return res;
        }

        /// <summary>
        /// Картинка страницы - единственная картинка, занимающая большую часть страницы (скан)
        /// </summary>
        static byte[] GetPageImage(Page page, int maxSize)
        {
            List<IPdfImage> imgs = page.GetImages().ToList();
            // The page qualifies only with exactly one image covering at least half the page area.
            // Example: a 600x800 page needs an image of at least 240000 square units.
            if (imgs.Count != 1 || imgs[0].Bounds.Width * imgs[0].Bounds.Height < page.Width * page.Height / 2)
                return null;
            byte[] res;
            // If PNG conversion fails, the image's raw stored bytes are returned instead.
            if (!imgs[0].TryGetPng(out res))
                res = imgs[0].RawBytes.ToArray();
            // A maxSize of zero or less means no limit. An oversized image yields null; it is
            // never truncated.
            if (maxSize > 0 && res.Length > maxSize)
                return null;
            return res;
        }
    }
}
