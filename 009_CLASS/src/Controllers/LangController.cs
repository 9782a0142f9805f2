/*
 * Sets the MvcApplication.Eng flag, which chooses Russian or English captions, and then returns to
 * the home page.
 */
using System.Web;
using System.Web.Mvc;
using System;
using Dratalix.Util;
using Dratalix.Unitext;

namespace CLASS.Controllers
{
    public class LangController : Controller
    {
        public ActionResult Index()
        {
            MvcApplication.Eng = false;
            return RedirectToAction("Index", "Home");
        }

        public ActionResult Eng()
        {
            MvcApplication.Eng = true;
            return RedirectToAction("Index", "Home");
        }

    }
}
