/*
 * Supplies a fixed CAS assertion for the Stub provider. Each instance grants the full set of
 * manager permissions, carries a stub display name and reports the stub login as principal name.
 * StubPrincipal creates one per instance, and the authorize attributes check its permission list.
 */
using System;
using System.Collections.Generic;
using DotNetCasClient.Security;

namespace Ralbedor.Manager.WebApp
{
    /// <summary>
    /// <see cref="http://code.google.com/p/dotnetcasclient/source/browse/trunk/tests/DotNetCasClient.Tests/StubAssertion.cs"/>
    /// </summary>
    public class StubAssertion : IAssertion
    {
        private Dictionary<string, IList<string>> _attributes =
            new Dictionary<string, IList<string>>();

        public StubAssertion()
        {
            // The scoped permissions carry a ":*" suffix. View, DeactivateWindow, TicketManagement
            // and ReportManagement are stored bare, which is the exact form the authorize
            // attributes compare against.
            _attributes[R.CLAIM_Permissions] =
                new string[] { 
                    R.PERMISSION_View,
                    R.PERMISSION_DeactivateWindow,
                    R.PERMISSION_TicketManagement,
                    R.PERMISSION_ReportManagement,
                    R.PERMISSION_Checkin + ":*",
                    R.PERMISSION_Bank + ":*",
                    R.PERMISSION_FingerprintAnalysis + ":*",
                    R.PERMISSION_Fms + ":*",
                    R.PERMISSION_LicenceIssuing + ":*",
                    R.PERMISSION_Medicine + ":*",
                    R.PERMISSION_Testing + ":*",
                    R.PERMISSION_Atrium + ":*",
                    R.PERMISSION_BankPassage + ":*"
                };
            _attributes[R.CLAIM_EmployeeDisplayName] =
                new string[] { R.StubEmployeeName };
        }

        public Dictionary<string, IList<string>> Attributes
        {
            get { return _attributes; }
        }

        public string PrincipalName
        {
            get { return R.StubLogin; }
        }

        public DateTime ValidFromDate
        {
            // Reading either validity date throws NotImplementedException, so code using this stub
            // must not touch them.
            get { throw new NotImplementedException(); }
        }

        public DateTime ValidUntilDate
        {
            get { throw new NotImplementedException(); }
        }
    }
}
