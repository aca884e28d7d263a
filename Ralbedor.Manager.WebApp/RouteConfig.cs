using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Ralbedor.Manager.WebApp
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps .axd handler requests out of MVC routing; it must come before the catch-all
            // Default route.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // An empty path resolves to Zone/Index, and id may be omitted.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Zone", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
