/*
 * Restricts ticket-management actions to callers with that permission. Stub and Oib search the
 * assertion's permissions claim for an exact match. Ralbedor splits the permission constant into a
 * list for RalbedorAuthenticationModule and redirects a denied user when RalbedorUnauthorizeUrl is
 * set. Any other provider relies on the base authenticated-user check.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DotNetCasClient.Security;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Implementation;

namespace Ralbedor.Manager.WebApp
{
    public class TicketManagementAuthorizeAttribute : AuthorizeAttribute
    {
        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            var authProvider = Settings.AuthenticationProvider();
            if (authProvider == AuthenticationProvider.Stub || authProvider == AuthenticationProvider.Oib)
            {
                // The principal is chosen before the base check. The StubPrincipal's list always
                // includes ticket management, while the CAS principal's list comes from the
                // authentication server's assertion.
                ICasPrincipal principal = (authProvider == AuthenticationProvider.Stub) ? new StubPrincipal() : DotNetCasClient.CasAuthentication.CurrentPrincipal;
                if (base.AuthorizeCore(httpContext))
                    return principal.Assertion.Attributes[R.CLAIM_Permissions].Any(permission => permission == R.PERMISSION_TicketManagement);
                else
                    return false;
            }
            else if (authProvider == AuthenticationProvider.Ralbedor)
            {
                // A comma-separated constant such as "P1 , P2" yields ["P1", "P2"]; blank segments
                // between commas are discarded.
                var permissions = R.PERMISSION_TicketManagement.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var permissionsTrimmed = permissions.Select(item => item.Trim()).ToArray();

                bool accessGranted = base.AuthorizeCore(httpContext) && RalbedorAuthenticationModule.CheckPermissions(httpContext, permissionsTrimmed);
                string unauthorizedUrl = Kernel.Security.Implementation.ConfigTools.GetAppSetting("RalbedorUnauthorizeUrl");
                if (!accessGranted && !string.IsNullOrEmpty(unauthorizedUrl))
                {
                    // The return target is the current absolute URL for GET and the Referer header
                    // otherwise, since a POST target cannot be replayed.
                    string returnUrl = (httpContext.Request.HttpMethod == "GET") ? httpContext.Request.Url.AbsoluteUri : httpContext.Request.Headers["Referer"];
                    httpContext.Response.Redirect(RalbedorAuthenticationModule.AddReturnUrlAndCookieName(unauthorizedUrl, returnUrl));
                }
                return accessGranted;
            }
            else
                return base.AuthorizeCore(httpContext);
        }
    }
}
