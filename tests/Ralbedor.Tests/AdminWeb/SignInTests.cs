/*
 * Signs the administrator in with a wrong password and then the right one, and checks the identity
 * and permissions that the Ralbedor authentication module builds from the cookie. It then logs out
 * and confirms that a request carrying the cleared cookie yields no principal.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Ralbedor.Kernel.Security;
using Ralbedor.Manager.WebApp.Controllers;
using Xunit;

namespace Ralbedor.Tests.AdminWeb
{
    public class SignInTests
    {
        [Fact]
        public void AdministratorSignsInAndOut()
        {
            var refused = Assert.IsType<ViewResult>(Web.SignIn("admin", "wrong"));
            Assert.NotNull(refused.ViewBag.ErrorMessage);
            Assert.False(HttpContext.Current.User != null && HttpContext.Current.User.Identity.IsAuthenticated);

            // A successful login redirects to the return URL that Web.SignIn passes.
            Assert.Equal("/", Assert.IsType<RedirectResult>(Web.SignIn("admin", "admin")).Url);
            Assert.Equal("admin", HttpContext.Current.User.Identity.Name);
            Assert.Equal("admin", RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name);
            Assert.Contains("Settings:Edit", RalbedorAuthenticationModule.CurrentPrincipal.Permissions);

            Web.AddSession();
            Assert.Equal("/", Assert.IsType<RedirectResult>(Web.Controller(new AccountController()).Logout()).Url);
            var cookie = HttpContext.Current.Response.Cookies.Get(FormsAuthentication.FormsCookieName);
            Assert.True(string.IsNullOrEmpty(cookie.Value));
            // Replaying the emptied cookie on a fresh request proves the logout took effect.
            Web.NewRequest(cookie);
            Assert.Null(RalbedorAuthenticationModule.CurrentPrincipal);
        }
    }
}
