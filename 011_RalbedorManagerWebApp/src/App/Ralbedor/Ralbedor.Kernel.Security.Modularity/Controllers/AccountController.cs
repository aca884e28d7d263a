using DotNetCasClient;
using DotNetCasClient.Security;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Implementation;

namespace Ralbedor.Manager.WebApp.Controllers
{
    [ErrorHandling]
    public class AccountController : Controller
    {
        public ActionResult StubLogout()
        {
            FormsAuthentication.SignOut();
            Session.Clear();
            return new EmptyResult();
        }

        public ActionResult Logout()
        {
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Stub)
                return StubLogout();

            Response.Cookies.Clear();
            FormsAuthentication.SignOut();
            
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Oib)
                CasAuthentication.SingleSignOut();

            Session.Clear();

            if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                return RedirectToAction("Index", "Zone");

            return new EmptyResult();
        }
    }
}
