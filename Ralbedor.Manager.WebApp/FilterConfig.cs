/*
 * Registers the global MVC filters, so every action needs authorization unless it is marked
 * AllowAnonymous. Under the Stub provider, the authorize filter also swaps in the stub principal.
 */
using System.Web;
using System.Web.Mvc;
using Ralbedor.Kernel.Security.Implementation;

namespace Ralbedor.Manager.WebApp
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Stub)
                filters.Add(new ManagerAuthorizeAttribute());
            else
                filters.Add(new AuthorizeAttribute());
        }
    }
}
