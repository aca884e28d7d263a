using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Operator.WebApp
{
    /// <summary>
    /// Рабочее место оператора: маршруты, вход через модуль аутентификации Ralbedor, только для вошедших пользователей
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // The filter is global, so every action of every controller requires a signed-in user
            // unless it is marked AllowAnonymous.
            GlobalFilters.Filters.Add(new AuthorizeAttribute());
            // Requests for .axd handlers bypass MVC routing and reach their own handlers.
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Operator", action = "Index", id = UrlParameter.Optional });
        }

        protected void Application_AuthenticateRequest()
        {
            // The Ralbedor module handles sign-in only when settings select it as the provider;
            // otherwise nothing is done here.
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                RalbedorAuthenticationModule.OnAuthenticateRequest();
        }

        protected void Application_EndRequest()
        {
            // Checked under the same setting as the authenticate step.
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                RalbedorAuthenticationModule.OnEndRequest();
        }
    }
}
