/*
 * Handles sign-in and sign-out across the three authentication providers. The Ralbedor provider
 * uses the local login form and a forms cookie. PreLogOff records the operator's window logout,
 * then falls into Logout. Logout clears cookies and session and, depending on the provider, signs
 * out of CAS or redirects home.
 */
using DotNetCasClient;
using DotNetCasClient.Security;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Ralbedor.Kernel.BusinessLogic;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Controller;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Kernel.Security.Model;

namespace Ralbedor.Manager.WebApp.Controllers
{
    [ErrorHandling]
    public class AccountController : Controller
    {
        /// <summary>
        /// Форма входа (подсистема аутентификации Ralbedor)
        /// </summary>
        [AllowAnonymous]
        public ActionResult Login(string returnUrl)
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        /// <summary>
        /// Вход: проверка учётной записи и пароля, выдача куки аутентификации
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public ActionResult Login(User user, string returnUrl)
        {
            // Only Fail and UserDeactivated reject the login; any other check result is treated as
            // success.
            CheckUserResult result = new UserController().CheckUser(new StoreConnectionType(null), user);
            if (result == CheckUserResult.Fail || result == CheckUserResult.UserDeactivated)
            {
                ViewBag.ReturnUrl = returnUrl;
                ViewBag.ErrorMessage = R.LoginError;
                return View();
            }
            // Passing false makes the cookie session-only, so it is not kept across browser
            // restarts.
            FormsAuthentication.SetAuthCookie(user.Login, false);
            return Redirect(Url.IsLocalUrl(returnUrl) || Uri.TryCreate(returnUrl, UriKind.Absolute, out Uri address)
                && Uri.Compare(address, Request.Url, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0 ? returnUrl : Url.Content("~/"));
        }

        /// <summary>
        /// Выход оператора: регистрация закрытия окна, затем выход из системы
        /// </summary>
        /// <param name="id">Идентификатор окна</param>
        public ActionResult PreLogOff(int id)
        {
            new WindowManager().Logout(id, User.Identity.Name);
            return Logout();
        }

        public ActionResult StubLogout()
        {
            FormsAuthentication.SignOut();
            Session.Clear();
            return new EmptyResult();
        }

        public ActionResult Logout()
        {
            // Settings.AuthenticationProvider rereads configuration on each call and throws
            // ConfigurationErrorsException if the setting is missing or unknown.
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Stub)
                return StubLogout();

            // Response cookies are cleared before SignOut so that the expired authentication
            // cookie SignOut adds stays in the response.
            Response.Cookies.Clear();
            FormsAuthentication.SignOut();
            
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Oib)
                CasAuthentication.SingleSignOut();

            Session.Clear();

            if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                return Redirect(Url.Content("~/"));

            return new EmptyResult();
        }
    }
}
