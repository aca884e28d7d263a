/*
 * Tests the statistics reports against tickets placed at chosen moments of a random past day from
 * StatScene: sessions, period summary, kiosk, window tree and single KPI figures. Served writes
 * one archived ticket per moment on the first window, with start and complete actions, 60 seconds
 * of processing and a 120 second queue time. Every served ticket therefore adds the same averages.
 * The moments sit on both sides of the shift edges, which the assertions expect at 08:00 and
 * 20:00, so each test checks which side a boundary ticket falls on.
 */
using System;
using System.Linq;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Statistics.Controller;
using Ralbedor.Kernel.Statistics.Model;
using Xunit;

namespace Ralbedor.Tests.Statistics
{
    [Collection("Statistics")]
    public class ReportTests
    {
        /// <summary>Талоны, выданные и завершённые в заданные моменты, по талону на момент</summary>
        static int Served(StatScene scene, params DateTime[] moments)
        {
            foreach (DateTime at in moments)
            {
                long ticket = scene.Ticket(TicketStatus.Archive, at);
                scene.Action(ticket, scene.Window1, TicketAction.Start, at);
                scene.Action(ticket, scene.Window1, TicketAction.Complete, at, processingTime: 60);
                scene.QueueTime(ticket, scene.Window1, at, 120);
            }
            // Returns the window used so callers can add more rows for it.
            return scene.Window1;
        }

        [Fact]
        public void SessionReportSplitsTheDayAt0800And2000()
        {
            var scene = new StatScene();
            DateTime day = StatScene.PastDay();
            // The day shift gets 08:00 and 19:59:59, and the night shift gets 20:00 and 07:59:59
            // of the next day (32 h minus a second). The ticket just before the first 08:00 and
            // the one at the next 08:00 fall outside, giving 2 per session and 4 for the day.
            Served(scene, day.AddHours(8).AddSeconds(-1), day.AddHours(8), day.AddHours(20).AddSeconds(-1), day.AddHours(20), day.AddHours(32).AddSeconds(-1), day.AddHours(32));

            // Any moment inside the day, here 15:00, selects that day's report.
            ServiceReport report = new ServiceController().GetSessionReport(StatScene.Store, day.AddHours(15));

            Assert.Equal(new[] { new TimeSpan(8, 0, 0), new TimeSpan(20, 0, 0) }, report.Sessions.Select(s => s.StartPeriod));
            foreach (ServiceSession session in report.Sessions)
            {
                ServiceWindowGroup group = session.ServiceWindowGroups.Single(g => g.ID == scene.GroupID);
                Assert.Equal(2, group.Created);
                Assert.Equal(2, group.Completed);
                Assert.Equal(2, group.Present);
                Assert.Equal(TimeSpan.FromSeconds(60), group.AvgProcessing);
                Assert.Equal(TimeSpan.FromMinutes(2), group.AvgWaiting);
            }
            ServiceWindowGroup fullDay = report.Summary.Single(g => g.ID == scene.GroupID);
            // The counts are compared as long, since boxed int and long are never equal.
            Assert.Equal(new object[] { 4L, 4L, TimeSpan.FromSeconds(60), TimeSpan.FromMinutes(2) },
                         new object[] { fullDay.Created, fullDay.Completed, fullDay.AvgProcessing, fullDay.AvgWaiting });
        }

        [Fact]
        public void PeriodReportSumsShiftsFromFirstMorningToLastNight()
        {
            var scene = new StatScene();
            DateTime day = StatScene.PastDay();
            // The range runs from the first 08:00 to the 08:00 two days later. It takes 09:00,
            // 23:00, 40 h and 55 h plus 59 s (07:00:59 two days on), but not 07:00 or 56 h.
            int window = Served(scene, day.AddHours(7), day.AddHours(9), day.AddHours(23), day.AddHours(40), day.AddHours(55).AddSeconds(59), day.AddHours(56));
            // The refused ticket at 10:00 adds to Created but not to Completed, giving 5, 4 and 1.
            scene.Action(scene.Ticket(TicketStatus.Refused, day.AddHours(10)), window, TicketAction.Refuse, day.AddHours(10));

            ServiceReport report = new ServiceController().GetSummarySessionReport(StatScene.Store, day, day.AddDays(1));

            ServiceWindowGroup group = report.Summary.Single(g => g.ID == scene.GroupID);
            Assert.Equal(5, group.Created);
            Assert.Equal(4, group.Completed);
            Assert.Equal(1, group.Refused);
            // A reversed range must throw. Assert.Throws matches exactly Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => new ServiceController().GetSummarySessionReport(StatScene.Store, day.AddDays(1), day));
        }

        [Fact]
        public void KioskReportCountsIssuedCompletedAndRefusedTicketsByService()
        {
            var scene = new StatScene();
            DateTime day = StatScene.PastDay();
            // For a one-day range the assertions count 09:00 and 30 h (06:00 next morning), but
            // not 33 h. With the refused ticket that gives 3 issued, 2 completed and 1 refused.
            int window = Served(scene, day.AddHours(9), day.AddHours(30), day.AddHours(33));
            scene.Action(scene.Ticket(TicketStatus.Refused, day.AddHours(12)), window, TicketAction.ManagerRefuse, day.AddHours(12));

            TicketStallService service = new TicketStallController().GetSummaryReport(StatScene.Store, day, day).Single(s => s.ID == scene.ServiceID);

            Assert.Equal("v" + scene.Tag, service.Name);
            Assert.Equal(3, service.IssuedTickets);
            Assert.Equal(2, service.CompletedTickets);
            Assert.Equal(1, service.RefusedTickets);
        }

        [Fact]
        public void WindowReportBuildsGroupSectorWindowTreeForTheShift()
        {
            var scene = new StatScene();
            DateTime day = StatScene.PastDay();
            // Two of busy's tickets, 09:00 and 10:00, fall in the day shift, and the 21:00 one
            // falls in the night shift, so the day report counts 2.
            int busy = Served(scene, day.AddHours(9), day.AddHours(10), day.AddHours(21));
            int quiet = scene.Window2;
            scene.WorkTime(busy, day.AddHours(9), day.AddHours(11));
            scene.WorkTime(quiet, day.AddHours(9), day.AddHours(9).AddMinutes(30));
            // A Next row with ticket id 0 and 300 seconds idle gives the 5 minute IdleTime.
            scene.Action(0, busy, TicketAction.Next, day.AddHours(9), idleTime: 300);

            WindowGroupWindow group = new WindowController().GetReport(StatScene.Store, day, SessionPeriod.Day).Single(g => g.ID == scene.GroupID);

            WindowSector sector = group.Sectors.Single();
            Window window = sector.Windows.Single(w => w.ID == busy);
            Assert.Equal("s" + scene.Tag, sector.Name);
            Assert.Equal(2, group.WindowCount);
            Assert.Equal(1, group.WorkedWindows);
            Assert.Equal(2, group.TicketCompleted);
            Assert.Equal(TimeSpan.FromSeconds(60), window.ProcessingTime);
            Assert.Equal(TimeSpan.FromMinutes(2), window.WaitingTime);
            Assert.Equal(TimeSpan.FromMinutes(5), window.IdleTime);
            Assert.Equal(TimeSpan.FromHours(2), window.WorkedTime);
            // 7200 seconds worked (09:00 to 11:00) minus two 60 second processings gives 7080.
            Assert.Equal(7200 - 120, window.FactIdlTime);
        }

        [Fact]
        public void SingleKpiFiguresPerWindowGroupAndShift()
        {
            var scene = new StatScene();
            DateTime day = StatScene.PastDay();
            int window = Served(scene, day.AddHours(9), day.AddHours(10));
            // Work from 19:00 to 21:00 crosses 20:00, so it splits into 3600 seconds for each
            // shift.
            scene.WorkTime(window, day.AddHours(19), day.AddHours(21));
            var kpi = new SingleKPIController();
            // Ending at 19:59:59 limits the range to the day shift.
            DateTime from = day.AddHours(8), to = day.AddHours(20).AddSeconds(-1);

            // Only a positive value is required here.
            Assert.True(kpi.GetTimeOfWorkWindow(StatScene.Store) > 0);
            Assert.Equal(new[] { 1, 2 }, kpi.GetSessionTotalWindows(StatScene.Store, day).Where(s => s.WindowGroupID == scene.GroupID).Select(s => s.SessionRangeID).OrderBy(s => s));
            Assert.Equal(new[] { 3600, 3600 }, kpi.GetSessionWorkWindows(StatScene.Store, day).Where(s => s.WindowID == window).Select(s => s.WorkTime));
            Assert.Equal(2, kpi.GetPrintedTickets(StatScene.Store, from, to).Single(s => s.WindowGroupID == scene.GroupID).Count);
            Assert.Equal(2, kpi.GetPresentTickets(StatScene.Store, from, to).Single(s => s.WindowGroupID == scene.GroupID).Count);
            Assert.Equal(120, kpi.GetSessionAvgQueueTime(StatScene.Store, from, to).Single(s => s.WindowGroupID == scene.GroupID).AvgWaiteTime);
            Assert.Equal(60, kpi.GetSessionAvgProcessingTime(StatScene.Store, from, to).Single(s => s.WindowGroupID == scene.GroupID).AvgProcessingTime);
        }
    }
}
