/*
 * Checks the queue board controller. With two tickets issued and the first called to window 1, the
 * monitor's page and data split tickets into called and waiting. A monitor also leaves the admin
 * failure list once it polls, and returns to it when its last activity is a day old.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Controllers;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Model;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.Consumer
{
    public class QueueBoardTests
    {
        [Fact]
        public void BoardOfMonitorShowsCalledAndWaitingTicketsOfItsSector()
        {
            var place = new KernelPlace();
            place.Issue();
            place.Issue();
            place.Login(place.Window1);
            // Window 1 logs in and calls the next ticket, so T001 is in process at window 1 and
            // T002 is still waiting.
            place.Act(place.Window1, null, TicketAction.Next);
            var board = App.Controller<QueueTableController>();

            var page = Assert.IsType<ViewResult>(board.Index(place.MonitorID));
            Assert.Equal("Index", page.ViewName);
            Assert.Equal("s" + place.Tag, board.ViewBag.Title);
            // Pages poll this URL; it carries the monitor ID and the view code.
            Assert.Equal("/QueueTable/QueueDisplayInfo?deviceId=" + place.MonitorID + "&code=Index", board.ViewBag.QueryUrl);
            Assert.Contains("url('/QueueTable/clock?Color=000000')", (string)board.ViewBag.StyleScript);

            var info = App.Json(board.QueueDisplayInfo(place.MonitorID, "Index"));
            // "numbers" holds called tickets and "others" holds waiting ones.
            var called = (Dictionary<string, object>)Assert.Single((IEnumerable)info["numbers"]);
            Assert.Equal(new object[] { "T001", "1", true }, new[] { called["number"], called["windowNumber"], called["inProcess"] });
            Assert.Equal("T002", ((Dictionary<string, object>)Assert.Single((IEnumerable)info["others"]))["number"]);
        }

        [Fact]
        public void PollingBoardLeavesFailureDashboardAndStoppedOneReturns()
        {
            var place = new KernelPlace();
            var failures = new Ralbedor.Kernel.Admin.Controller.MonitorController();
            // A new monitor has no recorded activity, so it is listed as failed.
            Assert.Contains(failures.GetFailureList(new StoreConnectionType()), item => item.ID == place.MonitorID);

            App.Controller<QueueTableController>().QueueDisplayInfo(place.MonitorID, "Index");
            Assert.DoesNotContain(failures.GetFailureList(new StoreConnectionType()), item => item.ID == place.MonitorID);

            // Back-dating LastActivity by a day makes the monitor count as stopped again.
            place.Exec("UPDATE adm.Monitor SET LastActivity = NOW() - INTERVAL 1 DAY WHERE ID = 'm{0}'");
            Assert.Contains(failures.GetFailureList(new StoreConnectionType()), item => item.ID == place.MonitorID);
        }
    }
}
