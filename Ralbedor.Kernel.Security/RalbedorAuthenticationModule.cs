/*
 * Performs forms authentication for each web request. OnAuthenticateRequest gets a validated
 * ticket from GetFormsAuthenticationTicket, loads the user named in it, and flattens the
 * permissions of the user's roles. It then installs a RalbedorPrincipal on the HTTP context, the
 * thread and a thread-static field. A bad or expired cookie, or an inactive user, causes
 * ClearAuthCookie to send an expired replacement cookie. OnEndRequest rewrites 302 redirects to
 * login pages so they carry ReturnUrl and codeName. CheckPermissions rebuilds the same permission
 * list on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Threading;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Controller;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Kernel.Security.Model;

namespace Ralbedor.Kernel.Security
{
    public static class RalbedorAuthenticationModule
    {
        /// <summary>
        /// Each thread holds its own copy, so the value belongs to whichever request last ran
        /// authentication on that thread.
        /// </summary>
        [ThreadStatic]
        private static RalbedorPrincipal _currentPrincipal;

        public static RalbedorPrincipal CurrentPrincipal
        {
            get { return _currentPrincipal; }
        }

        public static void OnAuthenticateRequest()
        {
            var context = HttpContext.Current;
            // This is cleared before any early return, so a request without a valid ticket or
            // active user leaves CurrentPrincipal null instead of inheriting one.
            _currentPrincipal = null;
            FormsAuthenticationTicket ticket = GetFormsAuthenticationTicket();
            if (null == ticket)
                return;

            User user = new UserController().LoadByLogin(new StoreConnectionType(null), ticket.Name);
            // An inactive user loses the cookie and gets an anonymous principal with an empty name
            // and no roles; Thread.CurrentPrincipal and CurrentPrincipal are not set.
            if (!user.IsActive)
            {
                ClearAuthCookie();
                context.User = new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);
                return;
            }

            // For each role whose module loads, every module action listing that role's id becomes
            // "securityItemCode:actionCode", for example "Orders:Edit". Duplicates across roles
            // are kept.
            var permissions = new List<string>();
            var moduleController = new ModuleController();
            foreach (var role in user.Roles)
            {
                var module = moduleController.Load(new StoreConnectionType(null), role.ModuleId);
                if (module != null)
                    permissions.AddRange(module.Actions.Where(item => item.Roles.Any(actionRole => actionRole.Id == role.Id))
                        .Select(action => new {action, securityItem = module.SecurityItems.Find(item => item.Id == action.SecurityItemId)})
                        .Select(i => i.securityItem.Code + ":" + i.action.Code));
            }
            var principal = new RalbedorPrincipal(user.Login, user.FirstName, user.LastName, user.MiddleName, user.Roles.Select(item => item.Code).ToList(), permissions);

            // Setting the principal in all three places lets readers of HttpContext.User,
            // Thread.CurrentPrincipal and CurrentPrincipal see the same principal.
            context.User = principal;
            Thread.CurrentPrincipal = principal;
            _currentPrincipal = principal;

            //продлеваем жизнь куки, если время работы с системой истекает, а она запущена постоянно
            if (FormsAuthentication.SlidingExpiration)
            {
                // RenewTicketIfOld hands back the same instance unless the ticket is old enough to
                // renew. A new cookie is written only when a different ticket comes back.
                FormsAuthenticationTicket renewedTicket = FormsAuthentication.RenewTicketIfOld(ticket);
                if (null != renewedTicket && !ReferenceEquals(renewedTicket, ticket))
                {
                    SetAuthCookie(renewedTicket);
                }
            }
        }

        private static FormsAuthenticationTicket GetFormsAuthenticationTicket()
        {
            HttpContext context = HttpContext.Current;
            // With no cookie there is nothing to clear, so this returns null directly.
            HttpCookie cookie = context.Request.Cookies[FormsAuthentication.FormsCookieName];
            if (null == cookie)
                return null;

            // MinValue means no expiry was set, so only a set, past expiry is rejected here.
            if (cookie.Expires != DateTime.MinValue && cookie.Expires < DateTime.Now)
            {
                ClearAuthCookie();
                return null;
            }
            if (string.IsNullOrEmpty(cookie.Value))
            {
                ClearAuthCookie();
                return null;
            }

            FormsAuthenticationTicket ticket;
            // Malformed cookie data makes Decrypt throw; any exception is treated as no ticket.
            try
            {
                ticket = FormsAuthentication.Decrypt(cookie.Value);
            }
            catch
            {
                ClearAuthCookie();
                return null;
            }

            if (ticket == null)
            {
                ClearAuthCookie();
                return null;
            }
            // The ticket carries its own expiration, which is checked apart from the cookie's.
            if (ticket.Expired)
            {
                ClearAuthCookie();
                return null;
            }
            return ticket;
        }

        public static void ClearAuthCookie()
        {
            HttpContext context = HttpContext.Current;
            // Removing the request cookie hides it from the rest of this request. The response
            // cookie, dated a month back with the configured domain and path, makes the browser
            // drop its copy.
            context.Request.Cookies.Remove(FormsAuthentication.FormsCookieName);
            var cookie = new HttpCookie(FormsAuthentication.FormsCookieName)
            {
                Expires = DateTime.Now.AddMonths(-1),
                Domain = FormsAuthentication.CookieDomain,
                Path = FormsAuthentication.FormsCookiePath
            };
            context.Response.Cookies.Add(cookie);
        }

        public static void OnEndRequest()
        {
            HttpContext context = HttpContext.Current;
            HttpResponse response = context.Response;
            HttpRequest request = context.Request;
            //Если на сервере получен ответ 302 (т.е. произошел редирект) и адрес перенаправления указывает на страницу авторизации,
            //то подменяем redirect uri
            bool isOwinRedirectionWith302 = response.StatusCode == 302;
            string unauthorizeUrl = ConfigTools.GetAppSetting("RalbedorUnauthorizeUrl");
            // A redirect matches when it starts with the forms login URL, or with the
            // RalbedorUnauthorizeUrl app setting if that setting is non-empty.
            bool isRalbedorAuthenticationUrl = !string.IsNullOrEmpty(response.RedirectLocation) && (response.RedirectLocation.StartsWith(FormsAuthentication.LoginUrl)
                || (!string.IsNullOrEmpty(unauthorizeUrl) && response.RedirectLocation.StartsWith(unauthorizeUrl)));
            if (isOwinRedirectionWith302)
            {
                if (isRalbedorAuthenticationUrl)
                {
                    // A GET can be returned to by its own URL; for other methods the Referer
                    // header supplies the page to go back to.
                    string requestUrl = (request.HttpMethod == "GET" ? request.Url.AbsoluteUri : request.Headers["Referer"]);
                    var redirUrl = AddReturnUrlAndCookieName(new Uri(request.Url, response.RedirectLocation).AbsoluteUri, requestUrl);
                    response.RedirectLocation = redirUrl;
                }
            }
        }

        /// <summary>
        /// UriBuilder.Query includes a leading "?", which is why each rebuild drops the first
        /// character. For "?a=1&amp;ReturnUrl=old&amp;b=2", the match is at index 4, and
        /// Substring(1,14) gives "a=1&amp;ReturnUrl=". The new encoded value is then followed by
        /// "&amp;b=2", and "&amp;codeName=" plus the cookie name is appended last.
        /// </summary>
        public static string AddReturnUrlAndCookieName(string uri, string requestUrl)
        {
            var builder = new UriBuilder(uri);
            int index = builder.Query.IndexOf("?returnurl=", StringComparison.InvariantCultureIgnoreCase);
            if(index<0) index = builder.Query.IndexOf("&returnurl=", StringComparison.InvariantCultureIgnoreCase);
            if (index >= 0)
            {
                // Searching from index+1 skips the match's own "&" and finds the next parameter,
                // if any.
                int nextParameterIndex = builder.Query.IndexOf("&", index + 1,StringComparison.InvariantCultureIgnoreCase);
                builder.Query = builder.Query.Substring(1, index + 10) + HttpUtility.UrlEncode(requestUrl) + (nextParameterIndex >= 0 ? builder.Query.Substring(nextParameterIndex) : string.Empty);
            }
            else builder.Query = (string.IsNullOrEmpty(builder.Query)? string.Empty: builder.Query.Substring(1)+"&") + "ReturnUrl=" + HttpUtility.UrlEncode(requestUrl);
            builder.Query = builder.Query.Substring(1) + "&codeName=" + FormsAuthentication.FormsCookieName;
            return builder.ToString();
        }

        public static void SetAuthCookie(FormsAuthenticationTicket ticket)
        {
            HttpContext context = HttpContext.Current;
            // When RequireSSL is on and the request is not HTTPS, this throws instead of issuing
            // the cookie.
            if (!context.Request.IsSecureConnection && FormsAuthentication.RequireSSL)
                throw new HttpException("Connection not secure while creating secure cookie");
            context.Response.Cookies.Add(GetAuthCookie(ticket));
        }

        public static HttpCookie GetAuthCookie(FormsAuthenticationTicket ticket)
        {
            // An empty encryption result is treated as failure and throws.
            string encodedTicket = FormsAuthentication.Encrypt(ticket);
            if (string.IsNullOrEmpty(encodedTicket))
                throw new HttpException("Unable to encrypt cookie ticket");

            var authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encodedTicket)
            {
                HttpOnly = true,
                Path = FormsAuthentication.FormsCookiePath,
                Secure = FormsAuthentication.RequireSSL
            };
            // Domain is set only when one is configured. The Secure and HttpOnly flags and the
            // path come from forms settings.
            if (null != FormsAuthentication.CookieDomain)
                authCookie.Domain = FormsAuthentication.CookieDomain;
            // Persistent tickets give the cookie their expiration; others stay session cookies.
            if (ticket.IsPersistent)
            {
                authCookie.Expires = ticket.Expiration;
            }

            return authCookie;
        }


        /// <summary>
        /// Rebuilds the permission list the same way for the context's user name. It returns true
        /// if any expected permission is present, and false for an empty list.
        /// </summary>
        public static bool CheckPermissions(HttpContextBase httpContext, IEnumerable<string> expectedPermissions)
        {
            User user = new UserController().LoadByLogin(new StoreConnectionType(null), httpContext.User.Identity.Name);
            var permissions = new List<string>();

            var moduleController = new ModuleController();
            foreach (var role in user.Roles)
            {
                var module = moduleController.Load(new StoreConnectionType(null), role.ModuleId);
                if (module != null)
                    permissions.AddRange(module.Actions.Where(item => item.Roles.Any(actionRole => actionRole.Id == role.Id))
                    .Select(action => new { action, securityItem = module.SecurityItems.Find(item => item.Id == action.SecurityItemId) })
                    .Select(i => i.securityItem.Code + ":" + i.action.Code));
            }
        
            return expectedPermissions.Any(permission => permissions.Any(item => item == permission));
        }
    }
}
