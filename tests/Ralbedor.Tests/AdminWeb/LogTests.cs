/*
 * Checks two admin log pages against data written outside them. An error traced by the security
 * controller while a database trace listener is attached must be found through the trace viewer's
 * Error category and text search. A device registration stored by a database procedure must appear
 * in the JSON of the device log page.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Controllers;
using Ralbedor.Administrator.WebApp.Formaters;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Tests.Admin;
using Xunit;

namespace Ralbedor.Tests.AdminWeb
{
    public class LogTests
    {
        [Fact]
        public void TraceViewerShowsErrorTracedByApp()
        {
            Web.SignIn("admin", "admin");
            var listener = new Ralbedor.Kernel.Common.Trace.TraceController("connectionString=RalbedorLogConnectionString");
            // The listener is attached only around the failing call, so the database log receives
            // the error that call traces.
            Trace.Listeners.Add(listener);
            try
            {
                // The traced message is expected to contain this ID, which is how the search below
                // finds this run's entry among older ones.
                Web.Controller(new SecurityController()).DeactivateUser(-12345);
            }
            finally
            {
                // Removing the listener in finally keeps later tests from writing to the log
                // database, even when the call throws.
                Trace.Listeners.Remove(listener);
            }
            var viewer = Web.Controller(new TraceController());

            viewer.Index();
            var error = ((List<TraceCategory>)viewer.ViewBag.Categories).Single(item => item.Name == "Error");
            var found = (List<TraceItem>)((CustomJsonResult)viewer.GetList(error.ID, null, null, "DeactivateUser error")).Data;

            Assert.Contains("= -12345", found.First().Message);
        }

        [Fact]
        public void DeviceLogShowsRegistration()
        {
            var device = Setup.Unique("device");
            Setup.Exec("CALL log.RegisterDeviceData_Register(@p0, '127.0.0.1', 9001)", device);
            Web.SignIn("admin", "admin");
            Assert.False(AdminTests.InvokeByGet(Web.Controller(new DeviceLogController()), "Clear"));

            var page = (CustomJsonResult)((ViewResult)Web.Controller(new DeviceLogController()).Index()).Model;

            Assert.Contains("\"DeviceID\":\"" + device + "\",\"IP\":\"127.0.0.1\",\"Port\":9001", page.Encode());
        }
    }
}
