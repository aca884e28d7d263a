/*
 * Tests the figures the statistics place controller reports for places, sectors, windows, window
 * details and window history. Each test builds its own scene through StatScene. Some scenes are
 * driven live with kernel actions such as issue, call, complete and pause. Others are filled with
 * raw tickets, history rows, queue times and work periods at chosen moments. Each test then reads
 * one list or detail object and compares counts, averages and idle states. Filtering by the
 * scene's role keeps rows of other places out, and the shared collection keeps these tests from
 * running in parallel with the report tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Common.Window;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Statistics.Controller;
using Ralbedor.Kernel.Statistics.Model;
using Xunit;
using KernelWindowController = Ralbedor.Kernel.Controller.WindowController;

namespace Ralbedor.Tests.Statistics
{
    [Collection("Statistics")]
    public class PlaceControllerTests
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so each test gets its own
        /// controller.
        /// </summary>
        readonly PlaceController _controller = new PlaceController();

        [Fact]
        public void PlaceListShowsPlacesOfManagerRolesWithTheDaysWork()
        {
            var scene = new StatScene();
            // A second scene with its own role makes the Single() below prove that places of other
            // roles are left out.
            new StatScene();
            scene.Login(scene.Window1, scene.Window2);
            long served = scene.Issue().TicketID;
            scene.Issue();
            scene.Issue();
            // The first Next calls the first issued ticket, which is then started and completed.
            // The second Next calls another ticket, leaving one still waiting.
            scene.Act(scene.Window1, null, TicketAction.Next);
            scene.Act(scene.Window1, served, TicketAction.Start);
            Assert.True(scene.Act(scene.Window1, served, TicketAction.Complete).IsSuccess);
            scene.Act(scene.Window1, null, TicketAction.Next);
            // Pausing the second window leaves one active and one paused window of the two.
            Assert.True(new KernelWindowController().Pause(StatScene.Store, scene.Window2));

            // The extra zone built from a fresh Guid is a role no place has, so the list must
            // still hold just this place.
            Place place = _controller.GetList(StatScene.Store, new List<string> { scene.Role, "Zone" + Guid.NewGuid() }).Single();

            Assert.Equal(scene.PlaceID, place.ID);
            Assert.Equal(1, place.SectorCount);
            Assert.Equal(2, place.WindowCount);
            Assert.Equal(1, place.ActiveWindowCount);
            Assert.Equal(1, place.WindowOnPaused);
            Assert.Equal(1, place.Completed);
            Assert.Equal(0, place.Refused);
            Assert.Equal(1, place.Waiting);
            Assert.Equal(1, place.Processing);
            Assert.Equal(2, place.Total);
        }

        [Fact]
        public void SectorListKeepsActiveAndPausedWindowCountsApart()
        {
            var scene = new StatScene();
            // Three windows join the two the scene starts with, giving 5. The Opened and Resume
            // ones count as active (2), and the Paused one as paused (1).
            int window = scene.Window(3, WindowState.Opened);
            scene.Window(4, WindowState.Resume);
            scene.Window(5, WindowState.Paused);
            DateTime now = DateTime.Now;
            // Six tickets of mixed states are tied to the opened window. With done below that
            // makes seven, and the assertions expect 5 in Total, 2 waiting and 2 processing.
            foreach (TicketStatus state in new[] { TicketStatus.Walking, TicketStatus.Walking, TicketStatus.WindowWaiting, TicketStatus.WindowProcessing, TicketStatus.WindowHoldOver, TicketStatus.Archive })
                scene.Ticket(state, now, window);
            long done = scene.Ticket(TicketStatus.Archive, now);
            // The 100 and 200 second completions today average 150 seconds. The 900 second row two
            // days back is outside the day and must not count.
            scene.Action(done, window, TicketAction.Complete, now, processingTime: 100);
            scene.Action(done, window, TicketAction.Complete, now, processingTime: 200);
            scene.Action(done, window, TicketAction.Complete, now.AddDays(-2), processingTime: 900);
            // One Refuse row today gives Refused 1.
            scene.Action(done, window, TicketAction.Refuse, now);
            // Queue times of 30 and 90 seconds average 60.
            scene.QueueTime(done, window, now, 30);
            scene.QueueTime(done, window, now, 90);

            PlaceSector sector = _controller.GetSectorList(StatScene.Store, scene.PlaceID, new List<string> { scene.Role }).Single();

            Assert.Equal("s" + scene.Tag, sector.Name);
            Assert.Equal(5, sector.WindowCount);
            Assert.Equal(2, sector.ActiveWindowCount);
            Assert.Equal(1, sector.WindowOnPaused);
            Assert.Equal(2, sector.Completed);
            Assert.Equal(TimeSpan.FromSeconds(150), sector.ProcessingTimeAverage);
            Assert.Equal(1, sector.Refused);
            Assert.Equal(2, sector.Waiting);
            Assert.Equal(2, sector.Processing);
            Assert.Equal(5, sector.Total);
            Assert.Equal(TimeSpan.FromSeconds(60), sector.WaitingTimeAverage);
            // A role that matches no place sees no sectors.
            Assert.Empty(_controller.GetSectorList(StatScene.Store, scene.PlaceID, new List<string> { "Zone" + Guid.NewGuid() }));
        }

        [Fact]
        public void SectorWindowListShowsOperatorTicketAndIdleStatus()
        {
            var scene = new StatScene();
            long serving = scene.Ticket(TicketStatus.WindowProcessing, DateTime.Now, number: "B123");
            // Last activity 700 seconds ago, against the group's MaxProcessingTime of 600 set by
            // StatScene, gives ExcessProcessing with about 100 seconds over, hence the 99 to 110
            // range below.
            int overdue = scene.Window(7, WindowState.Opened, true, serving, lastActivitySeconds: 700);
            // A window holding a waiting ticket is expected to show Waiting, and the paused window
            // without a ticket to show Idle.
            int waiting = scene.Window(8, WindowState.Opened, ticketID: scene.Ticket(TicketStatus.WindowWaiting, DateTime.Now), lastActivitySeconds: 10);
            int idle = scene.Window(9, WindowState.Paused, lastActivitySeconds: 10);
            scene.Action(serving, overdue, TicketAction.Complete, DateTime.Now, processingTime: 40);
            scene.Action(serving, overdue, TicketAction.HoldOver, DateTime.Now);
            // Thirty minutes of work time gives a WorkingTime between 29 and 31 minutes.
            scene.WorkTime(overdue, DateTime.Now.AddMinutes(-30), DateTime.Now);

            Dictionary<int, PlaceWindow> windows = _controller.GetSectorWindowList(StatScene.Store, scene.SectorID, new List<string> { scene.Role }).ToDictionary(w => w.ID);

            PlaceWindow first = windows[overdue];
            Assert.Equal("7", first.Name);
            Assert.Equal("u" + scene.Tag, first.Login);
            Assert.Equal("B123", first.TicketNumber);
            Assert.Equal("v" + scene.Tag, first.TicketService);
            Assert.Equal(PlaceWindowIdleStatus.ExcessProcessing, first.IdleStatus);
            Assert.InRange(first.IdleTime.TotalSeconds, 99, 110);
            Assert.InRange(first.WorkingTime.TotalMinutes, 29, 31);
            Assert.Equal(1, first.Completed);
            Assert.Equal(1, first.HoldOvered);
            Assert.Equal(PlaceWindowIdleStatus.Waiting, windows[waiting].IdleStatus);
            Assert.Equal(PlaceWindowIdleStatus.Idle, windows[idle].IdleStatus);
            // Five windows are listed: the scene's two plus the three added here.
            Assert.Equal(5, windows.Count);
        }

        [Fact]
        public void StatisticHeaderNamesPlaceAndSectorOrRefusesUnknownOnes()
        {
            var scene = new StatScene();

            Assert.Equal(new[] { "p" + scene.Tag }, _controller.GetStatisticHeader(StatScene.Store, scene.PlaceID, null));
            Assert.Equal(new[] { "p" + scene.Tag, "s" + scene.Tag }, _controller.GetStatisticHeader(StatScene.Store, scene.PlaceID, scene.SectorID));
            // An unknown id of -1 must throw an exception that carries that id.
            Assert.Equal(-1, Assert.Throws<PlaceNotFoundException>(() => _controller.GetStatisticHeader(StatScene.Store, -1, null)).PlaceID);
            Assert.Equal(-1, Assert.Throws<SectorNotFoundException>(() => _controller.GetStatisticHeader(StatScene.Store, scene.PlaceID, -1)).SectorID);
        }

        [Fact]
        public void WindowHistoryListsWindowAndTicketActionsOfTheDayInOrder()
        {
            var scene = new StatScene();
            int window = scene.Window1;
            // A random past day at 10:00, so no other test's rows share the day.
            DateTime day = StatScene.PastDay().AddHours(10);
            long ticket = scene.Ticket(TicketStatus.Refused, day, number: "C777");
            scene.WindowAction(window, WindowState.Opened, day);
            scene.Action(ticket, window, TicketAction.Complete, day.AddMinutes(1), idleTime: 15);
            scene.Action(ticket, window, TicketAction.Refuse, day.AddMinutes(2), withReason: true);
            scene.WindowAction(window, WindowState.Paused, day.AddMinutes(3));
            // The Closed row falls on the next day, so it is left out of the four items.
            scene.WindowAction(window, WindowState.Closed, day.AddDays(1));

            List<PlaceWindowHistoryItem> history = _controller.GetWindowHistory(StatScene.Store, window, day.Date);

            Assert.Equal(new[] { PlaceWindowAction.Open, PlaceWindowAction.Complete, PlaceWindowAction.Refuse, PlaceWindowAction.Paused }, history.Select(h => h.Action).ToArray());
            // Window rows have IsTicketAction false, and ticket rows have it true.
            Assert.Equal(new[] { false, true, true, false }, history.Select(h => h.IsTicketAction));
            Assert.Equal("u" + scene.Tag, history[0].Login);
            Assert.Equal("C777", history[1].TicketNumber);
            Assert.Equal(TimeSpan.FromSeconds(15), history[1].IdleTime);
            Assert.Equal("r" + scene.Tag, history[2].RefuseActionReason);
        }

        [Fact]
        public void WindowDetailsReadCurrentTicketAndTodaysFiguresOrRefuseUnknownWindow()
        {
            var scene = new StatScene();
            long ticket = scene.Ticket(TicketStatus.WindowProcessing, DateTime.Now, number: "D010");
            int window = scene.Window(12, WindowState.Opened, true, ticket, lastActivitySeconds: 5);
            // The ticket gets its window only after the window exists, because the window needs
            // the ticket id first.
            scene.Exec("UPDATE tic.Ticket SET WindowID = " + window + " WHERE ID = " + ticket);
            scene.Action(ticket, window, TicketAction.Complete, DateTime.Now, processingTime: 70);
            // A ManagerRefuse row is expected to count in Refused as well.
            scene.Action(ticket, window, TicketAction.ManagerRefuse, DateTime.Now);
            scene.QueueTime(ticket, window, DateTime.Now, 45);

            PlaceWindowDetails details = _controller.GetWindowDetails(StatScene.Store, window);

            Assert.Equal(12, details.Number);
            Assert.Equal("p" + scene.Tag, details.PlaceName);
            Assert.Equal("s" + scene.Tag, details.FullSectorName);
            Assert.Equal("Оператор " + scene.Tag, details.OperatorName);
            Assert.Equal(ticket, details.TicketID);
            Assert.Equal("D010", details.TicketNumber);
            Assert.Equal("v" + scene.Tag, details.TicketCurrentServiceName);
            Assert.Equal(new[] { "v" + scene.Tag }, details.AllowServices.Select(s => s.Name));
            Assert.Equal(PlaceWindowIdleStatus.Processing, details.IdleStatus);
            Assert.Equal(1, details.Completed);
            Assert.Equal(TimeSpan.FromSeconds(70), details.ProcessingTimeAverage);
            Assert.Equal(1, details.Refused);
            Assert.Equal(1, details.Processing);
            Assert.Equal(TimeSpan.FromSeconds(45), details.WaitingTimeAverage);
            // An unknown window id must throw an exception carrying that id.
            Assert.Equal(-1, Assert.Throws<WindowNotRegisteredException>(() => _controller.GetWindowDetails(StatScene.Store, -1)).WindowID);
        }
    }
}
