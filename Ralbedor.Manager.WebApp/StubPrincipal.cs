/*
 * Stands in for the CAS principal under the Stub provider. Its identity is the stub login with
 * authentication type "Forms", and its assertion is a new StubAssertion. IsInRole grants every
 * role, and the proxy, ticket and password members throw NotImplementedException when used.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using DotNetCasClient.Security;

namespace Ralbedor.Manager.WebApp
{
    /// <summary>
    /// <see cref="http://code.google.com/p/dotnetcasclient/source/browse/trunk/tests/DotNetCasClient.Tests/StubPrincipal.cs"/>
    /// </summary>
    public class StubPrincipal : ICasPrincipal
    {
        private IAssertion _assertion = new StubAssertion();
        private IIdentity _identity = new GenericIdentity(R.StubLogin, "Forms");

        public DotNetCasClient.Security.IAssertion Assertion
        {
            get { return _assertion; }
        }

        public string GetPassword()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<string> Proxies
        {
            get { throw new NotImplementedException(); }
        }

        public string ProxyGrantingTicket
        {
            get { throw new NotImplementedException(); }
        }

        public System.Security.Principal.IIdentity Identity
        {
            get { return _identity; }
        }

        public bool IsInRole(string role)
        {
            // Any role-based check against this principal succeeds, whatever the role name.
            return true;
        }
    }
}
