/*
 * Under the Stub provider, this runs the normal authenticated check, then replaces the request's
 * user with a StubPrincipal. It then re-registers the fixed manager account with the stub employee
 * name on every authorized request.
 */
using System.Web;
using System.Web.Mvc;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;

namespace Ralbedor.Manager.WebApp
{
    public class ManagerAuthorizeAttribute : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            if (!base.AuthorizeCore(httpContext))
                return false;
            httpContext.User = new StubPrincipal();

            var userController = new UserController();
            userController.UpdateRegistration(new StoreConnectionType(null), "manager", R.StubEmployeeName);
            return true;
        }
    }
}
