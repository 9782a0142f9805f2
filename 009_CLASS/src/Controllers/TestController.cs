/*
 * Runs a batch accuracy test of the classifier. Load takes an uploaded CSV of "category;text"
 * lines, stores them in the static Texts list and starts a background thread that classifies each
 * text into its Result, publishing progress in LoadingPercent. Index can be reloaded at any time:
 * it reads whatever results exist so far and builds three HTML fragments, a per-text table,
 * summary counts and a table of which rubric came first for each true category. GetResult exports
 * the processed texts as a CSV download, and Break or Stop ask the worker to end through m_Stop.
 * All this state is static, so one run is shared by every request and user.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System;
using System.Text;
using System.IO;
using Dratalix.Util;
using System.Threading;
using Dratalix.Unitext;

namespace CLASS.Controllers
{
    public class TestController : Controller
    {
        /// <summary>
        /// Null until the first Load; an entry whose Result is still null has not been classified
        /// yet.
        /// </summary>
        public static List<TextWrapper> Texts;
        /// <summary>
        /// -1 while no worker is running; otherwise the whole-number percentage of texts started so
        /// far.
        /// </summary>
        public static int LoadingPercent = -1;

        static Thread m_Tread;
        static string m_FileName;
        static bool m_Stop;

        /// <summary>
        /// Sets the stop flag, gives the worker one second to see it and leave its loop, then
        /// aborts the thread if it is still referenced; any exception from the abort is ignored.
        /// </summary>
        public static void Stop()
        {
            m_Stop = true;
            Thread.Sleep(1000);
            try
            {
                if (m_Tread != null)
                {
                    m_Tread.Abort();
                    m_Tread = null;
                }
            }
            catch
            {
            }
        }

        public ActionResult Index()
        {
            if (m_FileName != null)
                ViewData["fname"] = m_FileName;

            if (Texts != null)
                ViewData["count"] = Texts.Count;

            if (LoadingPercent >= 0)
                ViewData["percent"] = LoadingPercent;

            if (Texts != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\r\n<table border=\"1\">");
                if (MvcApplication.Eng)
                {
                    sb.Append("<tr><th>True category</th><th title=\"Position of true category in result list\">Position</th>");
                    sb.Append("<th>First category</th><th>Probability</th><th>Text</th></tr>");
                }
                else
                {
                    sb.Append("<tr><th>Правильная рубрика</th><th title=\"Позиция правильной рубрики в списке найденных рубрик\">Позиция</th>");
                    sb.Append("<th>Первая рубрика</th><th>Вероятность</th><th>Текст</th></tr>");
                }
                // The error statistics are rebuilt from scratch on every page view, so they match
                // the results present at that moment.
                m_ErrStat.Clear();

                // rs1, rs2 and rs3 count texts whose true category is first, second, or further
                // down or absent; rsUncert counts texts whose flag below stays false.
                int rs1 = 0;
                int rs2 = 0;
                int rs3 = 0;
                int rsUncert = 0;
                int num = 0;

                for (int i = 0; i < Texts.Count; i++)
                {
                    TextWrapper tw = Texts[i];
                    if (tw.Result == null)
                        continue;

                    bool uncertain = false;
                    // The flag is set when the result has a single rubric or when the top rank is
                    // more than twice the second, e.g. 0.6 against 0.25; with 0.4 against 0.3, or
                    // with an empty result, it stays false.
                    if (tw.Result.Count == 1 ||
                        tw.Result.Count > 1 && tw.Result[0].Rank > 2 * tw.Result[1].Rank)
                    {
                        uncertain = true;
                    }

                    // After this loop k is the zero-based position of the true category in the
                    // result, or equals Result.Count when the category is absent.
                    int k = 0;
                    for (; k < tw.Result.Count; k++)
                    {
                        if (tw.Result[k].Name == Texts[i].RightClass)
                            break;
                    }

                    // Each text goes into exactly one counter. A false flag is checked first, so
                    // those texts are not counted by position at all.
                    if (!uncertain)
                        rsUncert++;
                    else if (k >= tw.Result.Count)
                        rs3++;
                    else if (k == 1)
                        rs2++;
                    else if (k == 0)
                        rs1++;
                    else
                        rs3++;

                    if (tw.Result.Count > 0)
                    {
                        // For flagged texts the top rubric is tallied under the true category
                        // (null becomes ""), giving counts of what each category was classified
                        // as, correct hits included.
                        if (uncertain)
                        {
                            List<RubricStat> list;
                            if (!m_ErrStat.TryGetValue(tw.RightClass ?? "", out list))
                            {
                                m_ErrStat.Add(tw.RightClass ?? "", list = new List<RubricStat>());
                            }
                            // Находит число ошибок по конкретной рубрике
                            bool isnw = false;
                            foreach (RubricStat s in list)
                            {
                                if (s.Name == tw.Result[0].Name)
                                {
                                    s.Count++;
                                    isnw = true;
                                    break;
                                }
                            }
                            if (!isnw)
                                list.Add(new RubricStat() { Count = 1, Name = tw.Result[0].Name });
                        }
                    }

                    num++;
                    // Only texts at index below 1000 get a row, but num still counts every
                    // processed text for the truncation note and the statistics.
                    if (i < 1000)
                    {
                        sb.AppendFormat("\r\n<tr style=\"border-width:3pt\"><td>{0}</td>", HttpUtility.HtmlEncode(tw.RightClass));
                        // Position cell colours: pink "?" for a false flag, magenta "?" when the
                        // true category is missing, green for position 1, yellow for 2 and magenta
                        // for 3 or more; positions are shown one-based.
                        if (!uncertain)
                            sb.Append("<td style=\"background:lightpink\">?</td>");
                        else if (k >= tw.Result.Count)
                            sb.Append("<td style=\"background:magenta\">?</td>");
                        else if (k > 0)
                            sb.AppendFormat("<td style=\"background:{1}\">{0}</td>", k + 1, k == 1 ? "yellow" : "magenta");
                        else
                            sb.AppendFormat("<td style=\"background:lightgreen\">1</td>");

                        if (tw.Result.Count == 0)
                            sb.AppendFormat("<td>?</td><td>?</td>");
                        else
                            sb.AppendFormat("<td>{0}</td><td>{1}</td>", HttpUtility.HtmlEncode(tw.Result[0].Name), tw.Result[0].Rank);
                        // The text cell is cut to 500 characters plus "..." and HTML-encoded.
                        string txt = Texts[i].Text;
                        if (txt.Length > 500)
                            txt = txt.Substring(0, 500) + "...";
                        sb.AppendFormat("<td>{0}</td>", HttpUtility.HtmlEncode(txt));
                        sb.Append("</tr>");
                    }
                }
                sb.Append("\r\n</table>");

                if (num > 1000)
                    sb.AppendFormat(MvcApplication.Eng ? "<p>Count of texts ({0}) too large - table truncated to 1000 rows.</p>" :
                        "<p>Количество текстов ({0}) слишком большое - таблица обрезана до 1000.</p>", num);

                string html = sb.ToString();
                ViewData["html"] = html;

                sb.Length = 0;
                sb.AppendFormat(MvcApplication.Eng ? "<p>Texts in process: {0}</p>" : "<p>Обработано текстов: {0}</p>", num);
                if (num > 0)
                {
                    if (MvcApplication.Eng)
                    {
                        // Percentages use integer division and round down: 7 of 9 texts gives 700
                        // / 9 = 77.
                        sb.AppendFormat("<p>Uncertain classification: {0} ({1}%)</p>", rsUncert, rsUncert * 100 / num);
                        sb.AppendFormat("<p>True category on 1-st position: {0} ({1}%)</p>", rs1, rs1 * 100 / num);
                        sb.AppendFormat("<p>True category on 2-nd position: {0} ({1}%)</p>", rs2, rs2 * 100 / num);
                        sb.AppendFormat("<p>True category on 3-rd position: {0} ({1}%)</p>", rs3, rs3 * 100 / num);
                    }
                    else
                    {
                        sb.AppendFormat("<p>Неуверенная классификация: {0} ({1}%)</p>", rsUncert, rsUncert * 100 / num);
                        sb.AppendFormat("<p>Правильная рубрика на 1-й позиции: {0} ({1}%)</p>", rs1, rs1 * 100 / num);
                        sb.AppendFormat("<p>Правильная рубрика на 2-й позиции: {0} ({1}%)</p>", rs2, rs2 * 100 / num);
                        sb.AppendFormat("<p>Правильная рубрика за 2-й позицией: {0} ({1}%)</p>", rs3, rs3 * 100 / num);
                    }
                }

                ViewData["stat"] = sb.ToString();

                sb.Length = 0;
                sb.Append("\r\n<table border=\"1\">");
                if (MvcApplication.Eng)
                    sb.Append("<tr><th>True category</th><th>Calculated category</th><th>Percent</th><th>Count</th></tr>");
                else
                    sb.Append("<tr><th>Правильная рубрика</th><th>Определяемая рубрика</th><th>Процент</th><th>Количество</th></tr>");
                foreach (KeyValuePair<string, List<RubricStat>> kvp in m_ErrStat)
                {
                    // num is reused here as the number of distinct first rubrics, which becomes
                    // the rowspan of the true-category cell.
                    num = kvp.Value.Count;
                    sb.AppendFormat("\r\n<tr><td rowspan=\"{0}\" style=\"vertical-align:top\">{1}</td>", num, HttpUtility.HtmlEncode(kvp.Key));

                    List<RubricStat> tmp = kvp.Value;

                    int num2 = 0;
                    foreach (RubricStat q in tmp)
                    {
                        num2 += q.Count;
                    }

                    if (num2 > 0)
                    {
                        foreach (RubricStat stat in tmp)
                        {
                            // Coef becomes each rubric's share of the category's tally, e.g. 2 of
                            // 3 gives 0.667; sorting then puts the largest share first.
                            stat.Coef = stat.Count;
                            stat.Coef /= num2;
                        }
                        tmp.Sort();
                    }

                    foreach (RubricStat s in tmp)
                    {
                        // The first entry continues the row opened with the rowspan cell, and each
                        // later entry opens its own row.
                        if (s != tmp[0])
                            sb.Append("\r\n<tr>");
                        // The percent is Coef times 1000, cut to an int and then integer-divided
                        // by 10, so 0.667 becomes 667 / 10 and shows as 66.
                        sb.AppendFormat("<td>{0}</td><td>{1}%</td><td>{2}</td></tr>", HttpUtility.HtmlEncode(s.Name), ((int)(s.Coef * 1000)) / 10, s.Count);
                    }
                }
                sb.Append("\r\n</table>");
                ViewData["errstat"] = sb.ToString();
            }

            return View();
        }

        public static SortedDictionary<string, List<RubricStat>> m_ErrStat = new SortedDictionary<string, List<RubricStat>>();

        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Load(HttpPostedFileBase uploadFile)
        {
            if (uploadFile != null && uploadFile.ContentLength > 0)
            {
                // The upload is saved in the system temp folder under its own file name, replacing
                // any earlier file of that name.
                m_FileName = Path.GetFileName(uploadFile.FileName);
                string path = Path.Combine(Path.GetTempPath(), m_FileName);

                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
                uploadFile.SaveAs(path);

                // Any previous run is aborted and dropped before Texts is replaced and a new
                // worker starts.
                if (m_Tread != null)
                {
                    m_Tread.Abort();
                    m_Tread = null;
                }

                LoadingPercent = -1;

                FileFormat fmt = FileFormatsHelper.AnalizeFileFormat(path, null);
                // Only CSV, as detected by FileFormatsHelper, is accepted; any other format throws
                // after the file has been saved and after any earlier worker has been aborted.
                if (fmt != FileFormat.Csv && fmt != FileFormat.CsvWin)
                    throw new Exception(string.Format(MvcApplication.Eng ? "This format ({0}) is not supported, only CSV " : 
                        "Данный формат ({0}) не поддержан: нужен CSV ", fmt));

                // Чтение CSV
                Texts = new List<TextWrapper>();
                string data = TextHelper.ReadStringFromFile(path, false);
                // Parses line by line: whitespace, line breaks included, is skipped until a line
                // starts, then j scans to the next '\r' or '\n'. The text before the first ';'
                // becomes RightClass and the rest, trimmed, becomes Text, so later semicolons stay
                // in the text. For example, "Economy;Prices rose;again" gives RightClass "Economy"
                // and Text "Prices rose;again", while a line without ';' has a null RightClass and
                // the whole line as Text.
                for (int i = 0; i < data.Length; i++)
                {
                    if (!char.IsWhiteSpace(data[i]))
                    {
                        // определить конец строки
                        int j = i + 1;
                        int start = i;
                        string rc = null;
                        for (; j < data.Length; j++)
                        {
                            if (data[j] == '\r' || data[j] == '\n')
                                break;

                            if (data[j] == ';' && rc == null)
                            {
                                rc = data.Substring(i, j - i);
                                start = j + 1;
                            }
                        }
                        string t = data.Substring(start, j - start).Trim();
                        Texts.Add(new TextWrapper() { Text = t, RightClass = rc });
                        // Setting i to j lets the loop's increment step past the line break.
                        i = j;
                    }
                }

                // The stop flag must be cleared before the start, or a leftover Break would end
                // the new run at once.
                m_Stop = false;
                m_Tread = new Thread(new ThreadStart(_process));
                m_Tread.Start();

                // Waits one second before the redirect, so Index usually already shows some
                // progress.
                Thread.Sleep(1000);
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Only asks the worker to stop. Unlike Stop it does not abort the thread, so the worker
        /// finishes the text it is on before it leaves its loop.
        /// </summary>
        public ActionResult Break()
        {
            m_Stop = true;
            Thread.Sleep(1000);
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Worker thread body. It reads the engine once, checks m_Stop before each text, and
        /// computes LoadingPercent in 64-bit arithmetic so i * 100 cannot overflow: text 50 of 200
        /// reports 25. A text whose classification throws or returns null gets an empty list, so it
        /// counts as processed with no rubrics; texts left after a stop keep a null Result.
        /// </summary>
        static void _process()
        {
            IClassificator classificator = MvcApplication.Engine;

            LoadingPercent = 0;
            for (int i = 0; i < Texts.Count; i++)
            {
                if (m_Stop)
                    break;
                LoadingPercent = (int)(i * 100L / Texts.Count);
                try
                {
                    Texts[i].Result = classificator.Classify(Texts[i].Text, false);
                }
                catch (Exception)
                {
                }

                if (Texts[i].Result == null)
                    Texts[i].Result = new List<RubricInfo>();
            }

            // -1 marks both a finished and a stopped run, since the loop ends the same way in both
            // cases.
            LoadingPercent = -1;
        }

        public class TextWrapper
        {
            public string Text;
            public string RightClass;
            public List<RubricInfo> Result;
        }

        /// <summary>
        /// Builds a CSV download with one line per processed text: true category, one-based
        /// position (Result.Count + 1 when the category is absent), top rubric and its rank (empty
        /// fields if there is none), then the text. It stops at the first unprocessed text and
        /// encodes with Windows code page 1251. If anything throws, for example because nothing has
        /// been loaded yet, it returns an empty result.
        /// </summary>
        public ActionResult GetResult()
        {
            try
            {
                HttpContext.Response.AddHeader("content-disposition", "attachment; filename=result.csv");
                string cont = "application/vnd.ms-excel";

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Texts.Count; i++)
                {
                    if (Texts[i].Result == null)
                        break; // Не обработаны

                    int k = 0;
                    for (; k < Texts[i].Result.Count; k++)
                    {
                        if (Texts[i].Result[k].Name == Texts[i].RightClass)
                            break;
                    }

                    sb.AppendFormat("{0};{1};", Texts[i].RightClass, k + 1);

                    if (Texts[i].Result.Count == 0)
                        sb.Append(";;");
                    else
                        sb.AppendFormat("{0};{1};", Texts[i].Result[0].Name, Texts[i].Result[0].Rank);
                    sb.AppendFormat("{0}\r\n", Texts[i].Text);
                }

                byte[] b = Encoding.GetEncoding(1251).GetBytes(sb.ToString());
                if (b != null)
                    return new FileContentResult(b, cont);
            }
            catch (Exception)
            {
            }
            return new EmptyResult();
        }

        /// <summary>
        /// Tally of one rubric that came first for a true category. Coef holds its share of that
        /// category's tally, and CompareTo puts larger shares first, so List.Sort gives a
        /// descending list.
        /// </summary>
        public class RubricStat : IComparable<RubricStat>
        {
            public string Name;
            public float Coef;
            public int Count;
            public override string ToString()
            {
                return string.Format("{0}: {1}", Coef, Name);
            }

            #region IComparable<RubricStat> Members

            public int CompareTo(RubricStat other)
            {
                if (this.Coef < other.Coef)
                    return 1;
                if (this.Coef > other.Coef)
                    return -1;
                return 0;
            }

            #endregion
        }
    }
}
