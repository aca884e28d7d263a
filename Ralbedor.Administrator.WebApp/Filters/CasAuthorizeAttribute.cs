/*
 * Authorizes MVC requests against CAS-style permissions. When the provider is Oib or Stub and
 * permissions are configured, the user must pass the standard check and hold a matching
 * Permissions attribute. Each successful check is recorded through CommonController.AccountAction.
 * For other providers only the standard AuthorizeAttribute check applies.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using DotNetCasClient.Security;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Implementation;

using DotNetCasClient;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Filters
{
    public class CasAuthorizeAttribute : AuthorizeAttribute
    {
        private string _permissions;
        /// <summary>
        /// Список разрешений, перечисленных через запятую
        /// </summary>
        public string Permissions { 
            get { return _permissions; }
            set 
            {
                _permissions = value;
                // The split list is rebuilt on every assignment so the check never parses the
                // string per request.
                _splittedPermissions = SplitString(value);
            }
        }

        private string[] _splittedPermissions;

        /// <summary>
        /// Splits on commas, trims each piece and drops empty ones. For example, " A, ,B " gives
        /// ["A","B"], and null or "" gives an empty array.
        /// </summary>
        private static string[] SplitString(string original)
        {
            if (string.IsNullOrEmpty(original))
            {
                return new string[0];
            }

            var split = from piece in original.Split(',') let trimmed = piece.Trim() where !String.IsNullOrEmpty(trimmed) select trimmed;
            return split.ToArray();
        }

        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            AuthenticationProvider authProvider = Settings.AuthenticationProvider();

            // Stub mode builds a StubPrincipal so it can run without a CAS server.
            ICasPrincipal principal = authProvider == AuthenticationProvider.Stub ? new StubPrincipal() : CasAuthentication.CurrentPrincipal;

            if ((authProvider == AuthenticationProvider.Oib || authProvider == AuthenticationProvider.Stub)
                &&
                _splittedPermissions.Length > 0)
            {
                // base.AuthorizeCore runs first and short-circuits, so the assertion attributes
                // are read only for an authorized user. A configured permission "SystemTools:Open"
                // matches an attribute "SystemTools:Open:Read" because of the added colon; an
                // attribute equal to "SystemTools:Open" alone does not match.
                bool ok = base.AuthorizeCore(httpContext) && _splittedPermissions.Any(permission => principal.Assertion.Attributes["Permissions"].Any(item => item.StartsWith(permission + ":")));

                if (ok)
                {
                    CommonController controller = new CommonController();
                    // Runs only after access is granted, passing the principal name and false.
                    controller.AccountAction(new StoreConnectionType(), principal.Assertion.PrincipalName, false);
                }

                return ok;
            }

            return base.AuthorizeCore(httpContext);
        }
    }
}
