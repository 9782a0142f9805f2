/*
 * Serves the classification demo. The home page shows a sample or uploaded text; Analyze runs
 * MvcApplication.Engine over it and renders HTML tables of the matching rubrics and of the terms
 * behind them; AnalyzeMin returns only the rubric table as raw content. FileUpload saves a posted
 * document, extracts its text, deletes the file and stores the text, or an error message, in the
 * session under "UploadText". The next Index or Analyze call reads that value once and clears it,
 * so FileUpload redirects to Analyze to classify the text, or to Index to show the message in the
 * text box. Captions follow the MvcApplication.Eng flag.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System;
using System.Text;
using System.IO;
using Dratalix.Util;
using Dratalix.Unitext;

namespace CLASS.Controllers
{
    [HandleError]
    public class HomeController : Controller
    {

        /// <summary>
        /// Russian sample news text, shown in the text box whenever no uploaded text is waiting in
        /// the session.
        /// </summary>
        private static string DefaultText = "По данным компании Microsoft, поставки новой версии операционной системы Windows Vista на рынке начнутся 30 числа будущего месяца. Корпорация делает все возможное, чтобы опередить конкурентов на рынке программного обеспечения. Выпуск новой ОС ожидается в будущем квартале, решение о дате выпуска будет принято советом директоров. В этой статье анализируется четвертый квартал по ставкам валют. Справку можно найти в словаре по экономике. ";

        public static bool CanClearIndex = true;

        /// <summary>
        /// Session-backed hand-off between FileUpload and the next Index or Analyze request; each
        /// reader sets it back to null, so a value is shown or classified only once.
        /// </summary>
        private static string UploadText
        {
            get { return System.Web.HttpContext.Current.Session["UploadText"] as string; }
            set { System.Web.HttpContext.Current.Session["UploadText"] = value; }
        }

        public static string Title
        {
            get
            {
                if (!MvcApplication.Eng)
                    return "Демонстрация классификации, версия";
                else
                    return "Classification demo, version";
            }
        }

        public ActionResult Index()
        {
            if (UploadText != null)
            {
                ViewData["Text"] = UploadText;
                UploadText = null;
            }
            else
                ViewData["Text"] = DefaultText;
            return View();
        }

        public ActionResult About()
        {
            return View();
        }

        public ActionResult Analyze(string text)
        {
            IClassificator classificator = MvcApplication.Engine;
            if (classificator == null)
                throw new Exception("Index in closed");
            // A pending upload overrides the text argument, which is how the redirect from
            // FileUpload, carrying no text, still has something to classify.
            if (UploadText != null)
            {
                text = UploadText;
                UploadText = null;
            }

            List<RubricInfo> rs = classificator.Classify(text, true);

            ViewData["Text"] = text;
            StringBuilder tmp = new StringBuilder();
            tmp.Append("\r\n<table border=\"1\">");
            if (MvcApplication.Eng)
                tmp.Append("<tr><th>Rank</th><th>Category</th><th title=\"Total terms for this category after training\">Total terms</th></tr>");
            else
                tmp.Append("<tr><th>Ранг</th><th>Рубрика</th><th title=\"Общее количество термов (слов), определяющих эту рубрику (на которых производилось обучение)\">Всего термов</th></tr>");
            // Rubrics ranked below 0.01 are cut off. The loop breaks instead of skipping, so any
            // rubric after the first low-ranked one is dropped even if its own rank is higher; for
            // ranks 0.5, 0.2, 0.005 two rows are written.
            float rate = 0.01F;
            int RecordCount = 0;
            if (rs != null)
            {
                foreach (RubricInfo r in rs)
                {
                    if (r.Rank < rate)
                        break;
                    // Rubric names are HTML-encoded because the table goes into the view as
                    // markup; rank and term count are numbers and are written as they are.
                    tmp.AppendFormat("\r\n<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", r.Rank, HttpUtility.HtmlEncode(r.Name), r.Terms);
                    RecordCount++;
                }
            }
            tmp.Append("\r\n</table>");
            string s = tmp.ToString();
            ViewData["Result"] = s;

            // The term detail table is built only when at least one rubric passed the threshold.
            if (RecordCount > 0)
            {
                // Maps each term to the number of rubrics in the result whose Items contain it;
                // the sorted dictionary puts the rows in the default string order of the terms.
                SortedDictionary<string, int> KeyWordsRank = new SortedDictionary<string, int>();
                // Reuses the builder, since the first table has already been copied into ViewData.
                tmp.Length = 0;
                tmp.Append("\r\n<table border=\"1\">");
                if (MvcApplication.Eng)
                    tmp.Append("<tr><th>Term</th><th title=\"Count of categories with this term\">Count of categories</th>");
                else
                    tmp.Append("<tr><th>Терм</th><th title=\"Число рубрик, в которых встречается терм\">Рубрик</th>");
                foreach (RubricInfo r in rs)
                {
                    // Header columns are added for every rubric at or above the threshold, with
                    // names longer than 20 characters cut to 20 plus "...". Term counting,
                    // however, runs over all rubrics, including low-ranked ones.
                    if (r.Rank >= rate)
                        tmp.AppendFormat("<th>{0}</th>", HttpUtility.HtmlEncode(r.Name.Length > 20 ? r.Name.Substring(0, 20) + "..." : r.Name));
                    if (r.Items != null)
                    {
                        foreach (string key in r.Items.Keys)
                        {
                            if (!KeyWordsRank.ContainsKey(key))
                            {
                                KeyWordsRank.Add(key, 1);
                            }
                            else
                            {
                                KeyWordsRank[key] += 1;
                            }
                        }
                    }
                }
                tmp.Append("</tr>");
                foreach (KeyValuePair<string, int> k in KeyWordsRank)
                {
                    tmp.AppendFormat("\r\n<tr><td>{0}</td><td>{1}</td>", HttpUtility.HtmlEncode(k.Key), k.Value);
                    // One cell per rubric, stopping at the same first low-ranked rubric as the
                    // summary table; a term missing from a rubric, or with a weight of exactly 0,
                    // gets an empty cell.
                    foreach (RubricInfo r in rs)
                    {
                        if (r.Rank < rate)
                            break;

                        float num = 0;
                        if(r.Items != null)
                            r.Items.TryGetValue(k.Key, out num);
                        if(num == 0)
                            tmp.Append("<td>&nbsp;</td>");
                        else
                            tmp.AppendFormat("<td>{0}</td>", num);
                    }

                    tmp.Append("</tr>");
                }
                tmp.Append("\r\n</table>");
                string s2 = tmp.ToString();
                ViewData["Detail"] = s2;
            }
            return View();
        }

        /// <summary>
        /// Builds the same rubric table as Analyze but returns it as bare HTML content, with no
        /// view, no session override and no term detail table.
        /// </summary>
        public ActionResult AnalyzeMin(string text)
        {
            IClassificator classificator = MvcApplication.Engine;
            if (classificator == null)
                throw new Exception("Index in closed");

            List<RubricInfo> rs = classificator.Classify(text, true);

            StringBuilder tmp = new StringBuilder();
            tmp.Append("\r\n<table border=\"1\">");
            if (MvcApplication.Eng)
                tmp.Append("<tr><th>Rank</th><th>Category</th><th title=\"Count of categories with this term\">Count of categories</th></tr>");
            else
                tmp.Append("<tr><th>Ранг</th><th>Рубрика</th><th title=\"Общее количество термов (слов), определяющих эту рубрику (на которых производилось обучение)\">Всего термов</th></tr>");
            float rate = 0.01F;
            int RecordCount = 0;
            if (rs != null)
            {
                foreach (RubricInfo r in rs)
                {
                    if (r.Rank < rate)
                        break;
                    tmp.AppendFormat("\r\n<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", r.Rank, HttpUtility.HtmlEncode(r.Name), r.Terms);
                    RecordCount++;
                }
            }
            tmp.Append("\r\n</table>");
            return Content(tmp.ToString());
        }

        /// <summary>
        /// Upload Document file and call extraction
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult FileUpload(HttpPostedFileBase uploadFile)
        {
            String txt = null;
            try
            {
                // A missing or empty upload extracts nothing, so txt stays null and the "text not
                // found" branch below reports it with an empty file name.
                if (uploadFile != null && uploadFile.ContentLength > 0)
                {
                    ConsoleHelper.Write("\r\nLoad file {0} ", uploadFile.FileName);

                    String fileName = Path.GetFileName(uploadFile.FileName);
                    String appPath = MvcApplication.AppPath;
                    // The saved copy gets a random GUID name under MvcApplication.AppPath and
                    // keeps only the original extension, so two uploads with the same name do not
                    // overwrite each other; the copy is deleted right after extraction.
                    String path = Path.Combine(appPath, Guid.NewGuid().ToString("N") + Path.GetExtension(fileName));

                    uploadFile.SaveAs(path);
                    txt = TextHelper.ExtractText(path, null, true);
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                // Any failure while saving or extracting becomes a message in UploadText, so Index
                // shows the error text in place of the document.
                UploadText = string.Format(MvcApplication.Eng ? "Text extraction error {0}: {1}" : 
                    "Ошибка извлечения текста из файла {0}: {1}", uploadFile.FileName, ex.Message);
                ConsoleHelper.Write("\r\n" + UploadText);
                return RedirectToAction("Index");
            }

            if (String.IsNullOrEmpty(txt))
            {
                UploadText = string.Format(MvcApplication.Eng ? "Text not found in file {0}" : 
                    "Не удалось извлечь текст из файла {0}", uploadFile != null ? uploadFile.FileName : "");
                ConsoleHelper.Write("\r\n" + UploadText);
                return RedirectToAction("Index");
            }

            if (txt != null)
                txt = txt.Trim();
            // The trimmed text goes to Analyze through the session rather than the query string.
            UploadText = txt;
            return RedirectToAction("Analyze");
        }

        public ActionResult IndexDy()
        {
            return View();
        }

    }
}
