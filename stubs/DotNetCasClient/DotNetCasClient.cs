// Stand-in for DotNetCasClient, the client of the CAS sign-in service (not on NuGet; CAS is not rebuilt here).
// It carries only the members Ralbedor calls and signs nobody in by itself: the principal is whatever the
// request's sign-in (the Ralbedor provider) has set, when that principal is a CAS one.
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using DotNetCasClient.Security;

namespace DotNetCasClient
{
    public static class CasAuthentication
    {
        public static ICasPrincipal CurrentPrincipal
        {
            get { return HttpContext.Current == null ? null : HttpContext.Current.User as ICasPrincipal; }
        }

        public static void SingleSignOut()
        {
            FormsAuthentication.SignOut();
        }
    }
}

namespace DotNetCasClient.Security
{
    public interface IAssertion
    {
        Dictionary<string, IList<string>> Attributes { get; }
        string PrincipalName { get; }
        DateTime ValidFromDate { get; }
        DateTime ValidUntilDate { get; }
    }

    public interface ICasPrincipal : IPrincipal
    {
        IAssertion Assertion { get; }
        string GetPassword();
        IEnumerable<string> Proxies { get; }
        string ProxyGrantingTicket { get; }
    }
}

namespace DotNetCasClient.Validation.TicketValidator
{
}
