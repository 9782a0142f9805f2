/*
 * Lists every rubric known to MvcApplication.Engine as an HTML table of names and term counts,
 * passed to the view as the "html" entry.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System;
using System.Text;
using Dratalix.Util;

namespace CLASS.Controllers
{
    public class RubricsController : Controller
    {
        public ActionResult Index()
        {
            StringBuilder sb = new StringBuilder();
            List<RubricInfo> ss = MvcApplication.Engine.GetRubrics();
            if (MvcApplication.Eng)
                 sb.Append("<table border=\"1\"><tr><th>Category</th><th>Terms count</th></tr>");
            else
                sb.Append("<table border=\"1\"><tr><th>Рубрика</th><th>Число термов</th></tr>");
            if (ss != null)
            {
                // The list is sorted in place by RubricInfo's own comparison, and the count column
                // adds Bigrams to Terms.
                ss.Sort();
                foreach (RubricInfo ri in ss)
                    sb.AppendFormat("\r\n<tr><td>{0}</td><td style=\"text-align:right\">{1}</td></tr>", HttpUtility.HtmlEncode(ri.Name), ri.Terms + ri.Bigrams);
            }
            sb.Append("\r\n</table>");
            ViewData["html"] = sb.ToString();
            return View();
        }

    }
}
