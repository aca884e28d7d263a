/*
 * At start-up, registers the Web API attribute routes and the MVC routes, then starts a Ninject
 * kernel that creates the controllers.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using Ninject;
using Ninject.Web.Common;

namespace Ralbedor.Consumer.WebApp
{
    /// <summary>
    /// Приложение киосков, табло и турникетов: маршруты MVC и Web API, контроллеры создаёт Ninject
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config => config.MapHttpAttributeRoutes());
            // Routing ignores requests for .axd and .asmx resources, so their own handlers serve
            // them instead of MVC.
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.IgnoreRoute("{resource}.asmx/{*pathInfo}");
            // An empty path goes to KioskController.Test.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Kiosk", action = "Test", id = UrlParameter.Optional });
            new Bootstrapper().Initialize(() => new StandardKernel());
        }
    }
}
