/*
 * Adds a permission check to MVC authorization, but only when the AuthenticationProvider app
 * setting names Ralbedor. When access is denied and RalbedorUnauthorizeUrl is set, it also
 * redirects to that URL and passes along a return address.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Kernel.Security.Implementation;

namespace Ralbedor.Kernel.Security.Filters
{
    /// <summary>
    /// Проверка полномочий пользователя, вошедшего через модуль аутентификации Ralbedor
    /// </summary>
    public class RalbedorAuthorizeAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Список полномочий "Объект:Действие", перечисленных через запятую
        /// </summary>
        public string Permissions { get; set; }

        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            AuthenticationProvider authProvider;
            // A missing or unparsable setting, or a provider other than Ralbedor, falls back to
            // the standard AuthorizeAttribute check alone.
            if (!Enum.TryParse(ConfigTools.GetAppSetting("AuthenticationProvider"), out authProvider) || authProvider != AuthenticationProvider.Ralbedor)
                return base.AuthorizeCore(httpContext);

            // For example, " Ticket:View, ,Ticket:Edit " becomes ["Ticket:View", "Ticket:Edit"]; a
            // null or blank Permissions value gives an empty array.
            var permissions = (Permissions ?? string.Empty).Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToArray();
            // CheckPermissions is called only when the base check passes. An empty permission list
            // grants access on the base check alone.
            bool accessGranted = base.AuthorizeCore(httpContext) && (permissions.Length == 0 || RalbedorAuthenticationModule.CheckPermissions(httpContext, permissions));
            string unauthorizedUrl = ConfigTools.GetAppSetting("RalbedorUnauthorizeUrl");
            if (!accessGranted && !string.IsNullOrEmpty(unauthorizedUrl))
            {
                // A GET request returns to its own URL. Other methods use the Referer header,
                // which may be null when the browser sends none.
                string returnUrl = (httpContext.Request.HttpMethod == "GET") ? httpContext.Request.Url.AbsoluteUri : httpContext.Request.Headers["Referer"];
                httpContext.Response.Redirect(RalbedorAuthenticationModule.AddReturnUrlAndCookieName(unauthorizedUrl, returnUrl));
            }
            return accessGranted;
        }
    }
}
