using System;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using CLASS.Controllers;
using CLASS.Models;

namespace CLASS
{
    /// <summary>
    /// Веб-приложение демонстрации классификации
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        /// <summary>
        /// Классификатор, открытый при старте на индексе из Web.config (appSettings IndexPath)
        /// </summary>
        public static IClassificator Engine;
        /// <summary>
        /// Страницы на английском (для всех пользователей)
        /// </summary>
        public static bool Eng { get; set; }
        /// <summary>
        /// Папка для загружаемых файлов
        /// </summary>
        public static string AppPath;

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }

        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
            ControllerBuilder.Current.SetControllerFactory(new ControllerFactory());
            AppPath = HostingEnvironment.MapPath("~/App_Data");
            Directory.CreateDirectory(AppPath);
            EngineService.Initialize();
            IClassificator eng = EngineService.CreateClassificator();
            eng.Open(HostingEnvironment.MapPath(WebConfigurationManager.AppSettings["IndexPath"] ?? "~/App_Data/Index"));
            Engine = eng;
        }

        protected void Application_End()
        {
            TestController.Stop();
            if (Engine != null)
                Engine.Dispose();
            Engine = null;
        }

        /// <summary>
        /// Фабрика контроллеров: контроллеру учётных записей передаются службы аутентификации и членства
        /// </summary>
        class ControllerFactory : DefaultControllerFactory
        {
            protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
            {
                IController res = base.GetControllerInstance(requestContext, controllerType);
                AccountController acc = res as AccountController;
                if (acc != null)
                {
                    acc.FormsService = new FormsAuthenticationService();
                    acc.MembershipService = new AccountMembershipService();
                }
                return res;
            }
        }
    }
}
