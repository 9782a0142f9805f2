/*
 * Handles logging on and off, registration and password change through two services:
 * IMembershipService checks and stores credentials, and IFormsAuthenticationService issues or
 * clears the sign-in cookie. Each form has a GET action that shows the view and a POST action
 * that, on failure, adds a model error and shows the same view again with the submitted model. The
 * register and change-password views also receive the minimum password length in ViewData, and it
 * is set again before every redisplay because ViewData does not carry over between requests.
 */
using System;
using System.Web.Mvc;
using CLASS.Models;
using System.Web.Security;
using System.Web;
using Dratalix.Util;
using Dratalix.Unitext;

namespace CLASS.Controllers
{
    [HandleError]
    public class AccountController : Controller
    {

        /// <summary>
        /// Neither service is assigned in this class, so both must be set from outside before any
        /// action that uses them runs; otherwise those calls fail with a null reference.
        /// </summary>
        public IFormsAuthenticationService FormsService { get; set; }
        public IMembershipService MembershipService { get; set; }

        public ActionResult LogOn()
        {
            return View();
        }

        [HttpPost]
        public ActionResult LogOn(LogOnModel model, string returnUrl)
        {
            if (ModelState.IsValid)
            {
                if (MembershipService.ValidateUser(model.UserName, model.Password))
                {
                    FormsService.SignIn(model.UserName, model.RememberMe);
                    // Only a returnUrl that passes IsLocalUrl is followed; an absolute address or
                    // anything else sends the user to Home/Index instead.
                    if (!String.IsNullOrEmpty(returnUrl) && IsLocalUrl(returnUrl))
                    {
                        return Redirect(returnUrl);
                    }
                    else
                    {
                        return RedirectToAction("Index", "Home");
                    }
                }
                else
                {
                    ModelState.AddModelError("", "The user name or password provided is incorrect.");
                }
            }
            // If we got this far, something failed, redisplay form
            return View(model);
        }

        public ActionResult LogOff()
        {
            FormsService.SignOut();

            return RedirectToAction("Index", "Home");
        }

        public ActionResult Register()
        {
            ViewData["PasswordLength"] = MembershipService.MinPasswordLength;
            return View();
        }

        [HttpPost]
        public ActionResult Register(RegisterModel model)
        {
            if (ModelState.IsValid)
            {
                // Attempt to register the user
                MembershipCreateStatus createStatus = MembershipService.CreateUser(model.UserName, model.Password, model.Email);

                if (createStatus == MembershipCreateStatus.Success)
                {
                    // A newly registered user is signed in with a non-persistent cookie; the
                    // registration form offers no remember-me choice.
                    FormsService.SignIn(model.UserName, false /* createPersistentCookie */);
                    return RedirectToAction("Index", "Home");
                }
                else
                {
                    ModelState.AddModelError("", AccountValidation.ErrorCodeToString(createStatus));
                }
            }

            // If we got this far, something failed, redisplay form
            ViewData["PasswordLength"] = MembershipService.MinPasswordLength;
            return View(model);
        }

        [Authorize]
        public ActionResult ChangePassword()
        {
            ViewData["PasswordLength"] = MembershipService.MinPasswordLength;
            return View();
        }

        [Authorize]
        [HttpPost]
        public ActionResult ChangePassword(ChangePasswordModel model)
        {
            if (ModelState.IsValid)
            {
                // The user name comes from the authenticated identity, which [Authorize] requires,
                // so the model only supplies the old and new passwords.
                if (MembershipService.ChangePassword(User.Identity.Name, model.OldPassword, model.NewPassword))
                {
                    return RedirectToAction("ChangePasswordSuccess");
                }
                else
                {
                    ModelState.AddModelError("", "The current password is incorrect or the new password is invalid.");
                }
            }

            // If we got this far, something failed, redisplay form
            ViewData["PasswordLength"] = MembershipService.MinPasswordLength;
            return View(model);
        }

        public ActionResult ChangePasswordSuccess()
        {
            return View();
        }

        private static bool IsLocalUrl(string url)
        {
            return url.StartsWith("/") && !url.StartsWith("//") && !url.StartsWith("/\\");
        }
    }


}
