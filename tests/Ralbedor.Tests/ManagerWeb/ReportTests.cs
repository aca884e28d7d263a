/*
 * Checks the manager's ReportsController against statistics written straight into a StatScene for
 * a past day. Served records one ticket as archived, with Start and Complete actions and queue
 * time at the given moment. Each test calls Served at chosen hours before asking for a report over
 * that day or period, and Metrics picks the place's window group out of the deserialized JSON. The
 * class shares the Statistics collection with ZoneTests, whose Scene also signs the manager in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Statistics.Model;
using Ralbedor.Manager.WebApp.Controllers;
using Ralbedor.Manager.WebApp.Models;
using Ralbedor.Tests.AdminWeb;
using Ralbedor.Tests.Statistics;
using Xunit;

namespace Ralbedor.Tests.ManagerWeb
{
    /// <summary>Отчёты менеджера за случайные прошедшие сутки, в которые работало только место теста</summary>
    [Collection("Statistics")]
    public class ReportTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own scene and day.
        /// </summary>
        readonly StatScene _scene = ZoneTests.Scene();
        readonly DateTime _day = StatScene.PastDay();

        /// <summary>Талон, выданный, принятый и завершённый в момент at после 2 минут ожидания и минуты обслуживания</summary>
        void Served(DateTime at)
        {
            long ticket = _scene.Ticket(TicketStatus.Archive, at);
            _scene.Action(ticket, _scene.Window1, TicketAction.Start, at);
            // A processing time of 60 and a queue time of 120 show in the reports as 01:00 and
            // 02:00.
            _scene.Action(ticket, _scene.Window1, TicketAction.Complete, at, processingTime: 60);
            _scene.QueueTime(ticket, _scene.Window1, at, 120);
        }

        static ReportsController Reports()
        {
            return Web.Controller(new ReportsController());
        }

        /// <summary>Показатели группы окон места теста в отчёте по услугам</summary>
        dynamic Metrics(dynamic report)
        {
            // Report items are dictionaries; the loop returns the SessionMetrics of the item named
            // 'g' plus the tag, or null if there is none.
            foreach (dynamic item in report["ReportItems"])
                if (item["Name"] == "g" + _scene.Tag)
                    return item["SessionMetrics"];
            return null;
        }

        [Fact]
        public void ServiceReportShowsBothShiftsOfADay()
        {
            // Hours 9, 21 and 22 fall into the two shifts, one ticket in the first and two in the
            // second, so the counters read 1 and 2.
            Served(_day.AddHours(9));
            Served(_day.AddHours(21));
            Served(_day.AddHours(22));

            var report = ZoneTests.Json(Reports().ServicesSessionReport(new ServicesReportSessionFilter { SessionDate = _day }));

            Assert.Equal(new object[] { "День", "Ночь" }, ((object[])report["Sessions"]).Select(s => ((dynamic)s)["Name"]));
            var metrics = Metrics(report);
            Assert.Equal(1, metrics[0]["CompletedCounter"]);
            Assert.Equal(2, metrics[1]["CompletedCounter"]);
            Assert.Equal("01:00", metrics[1]["AverageProcessingTime"]["Value"]);
            Assert.Equal("02:00", metrics[1]["AverageWaitingTime"]["Value"]);
        }

        [Fact]
        public void ServiceReportSumsAPeriod()
        {
            Served(_day.AddHours(9));
            // The second ticket lies a day later, and the period from _day to the next day counts
            // both in its first metrics entry.
            Served(_day.AddDays(1).AddHours(21));

            var report = ZoneTests.Json(Reports().ServicesPeriodReport(new ServicesReportPeriodFilter { PeriodStart = _day, PeriodEnd = _day.AddDays(1) }));

            var metrics = Metrics(report);
            Assert.Equal(2, metrics[0]["CreatedCounter"]);
            Assert.Equal(2, metrics[0]["CompletedCounter"]);
        }

        [Fact]
        public void KioskReportCountsTicketsByService()
        {
            Served(_day.AddHours(9));

            // A period whose start and end are both _day still covers the ticket served at 9 that
            // day.
            var services = (List<TicketStallService>)Reports().TicketsReport(new ServicesFilter { PeriodStart = _day, PeriodEnd = _day }).Data;

            TicketStallService service = services.Single(s => s.ID == _scene.ServiceID);
            Assert.Equal(1, service.IssuedTickets);
            Assert.Equal(1, service.CompletedTickets);
        }

        [Fact]
        public void WindowReportShowsAShiftByGroupSectorAndWindow()
        {
            Served(_day.AddHours(9));
            Served(_day.AddHours(10));

            // The Day shift report is searched for the scene's group. Its two tickets, at 9 and
            // 10, were both served at Window1.
            dynamic group = ((object[])ZoneTests.Json(Reports().WindowsReport(_day, SessionPeriod.Day))).Cast<dynamic>().Single(g => g["Name"] == "g" + _scene.Tag);

            Assert.Equal(2, group["WindowCount"]);
            dynamic window = ((object[])group["Sectors"][0]["Windows"]).Cast<dynamic>().Single(w => w["ID"] == _scene.Window1);
            Assert.Equal(2, window["TicketCompleted"]);
            Assert.Equal("01:00", window["ProcessingTime"]["Value"]);
        }

        [Fact]
        public void ReportsRefuseAUserWithoutTheReportPermission()
        {
            // The manager signed in by Scene passes, giving a null result; after signing in as
            // operator the same check yields HttpUnauthorizedResult.
            Assert.Null(ZoneTests.Authorize(Reports(), "Services"));
            Web.SignIn("operator", "operator");
            Assert.IsType<HttpUnauthorizedResult>(ZoneTests.Authorize(Reports(), "Services"));
        }
    }
}
