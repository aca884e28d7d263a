/*
 * Drives a window through WindowController and the KernelPlace helper: login, pause and logout,
 * Next, Start, Complete, Refuse, hold-over and call by number. It also checks the window, sector,
 * monitor and speech views built from the resulting tickets. State reads a ticket's StateID and
 * WindowID straight from tic.Ticket, so most tests assert on the stored row after each action
 * rather than only on the returned result. Every test issues tickets and logs windows in first. A
 * ticket is taken by Next or CallTicket before Start, and is started before Complete.
 */
using System.Linq;
using Ralbedor.Kernel.Action.Window;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Model;
using Xunit;

namespace Ralbedor.Tests.Kernel
{
    public class WindowTests
    {
        /// <summary>
        /// Returns 'state|window' with an empty window part when WindowID is null, for example '4|'
        /// for a ticket put back in the queue.
        /// </summary>
        static string State(KernelPlace place, long ticketID)
        {
            return place.Scalar("SELECT CONCAT(t.StateID, '|', COALESCE(t.WindowID, '')) FROM tic.Ticket t WHERE t.ID = " + ticketID).ToString();
        }

        [Fact]
        public void LoginOpensWindowAndLogoutClosesIt()
        {
            var place = new KernelPlace();
            var controller = new WindowController();

            // Login returns the window number as a two-digit string ('02' for Window2), and stores
            // the window's state together with the user.
            var login = controller.Login(new StoreConnectionType(), place.Window2, place.UserID);
            Assert.Equal("02", login.WindowNumber);
            Assert.Equal(WindowShowMode.ShowOnlyExecution, login.ShowMode);
            Assert.Equal("2|" + place.UserID, place.Scalar("SELECT CONCAT(w.StateID, '|', w.UserID) FROM adm.Window w WHERE w.ID = " + place.Window2));

            Assert.True(controller.Pause(new StoreConnectionType(), place.Window2));
            // Pause succeeds only once: a second Pause on a window that is already paused returns
            // false, and Resume then succeeds.
            Assert.False(controller.Pause(new StoreConnectionType(), place.Window2));
            Assert.True(controller.Resume(new StoreConnectionType(), place.Window2));

            controller.Logout(new StoreConnectionType(), place.Window2, place.UserID);
            // After logout the concatenation is only the state, because COALESCE turns the unset
            // UserID into an empty string.
            Assert.Equal("1", place.Scalar("SELECT CONCAT(w.StateID, COALESCE(w.UserID, '')) FROM adm.Window w WHERE w.ID = " + place.Window2));
        }

        [Fact]
        public void NextCallsOldestTicketOfSectorQueueUntilQueueIsEmpty()
        {
            var place = new KernelPlace();
            var first = place.Issue();
            var second = place.Issue();
            place.Login(place.Window1, place.Window2);

            // Two windows on one sector take tickets oldest first: Window1 gets T001 and Window2
            // gets the next one.
            var called = place.Act(place.Window1, null, TicketAction.Next);
            var next = place.Act(place.Window2, null, TicketAction.Next);

            Assert.True(called.IsSuccess, called.Message);
            Assert.Equal(first.TicketID, called.TicketID);
            Assert.Equal("T001", called.Number);
            Assert.Equal("2|" + place.Window1, State(place, first.TicketID));
            Assert.Equal(second.TicketID, next.TicketID);
            // Right after Next, the window's active ticket is in WindowWaiting status.
            Assert.Equal(TicketStatus.WindowWaiting, new WindowController().GetCurrentActiveTicket(new StoreConnectionType(), place.Window1, out _, out _, out _).Status);

            // A second place with no issued tickets shows the empty-queue result. It is IsSuccess
            // false with IsQueueEmpty set, not an exception.
            var empty = new KernelPlace();
            empty.Login(empty.Window1);
            var result = empty.Act(empty.Window1, null, TicketAction.Next);
            Assert.False(result.IsSuccess);
            Assert.True(result.IsQueueEmpty);
        }

        [Fact]
        public void StartBeginsServiceOfCalledTicket()
        {
            var place = new KernelPlace();
            var ticket = place.Issue();
            place.Login(place.Window1);
            place.Act(place.Window1, null, TicketAction.Next);

            var result = place.Act(place.Window1, ticket.TicketID, TicketAction.Start);

            Assert.True(result.IsSuccess, result.Message);
            Assert.Equal("3|" + place.Window1, State(place, ticket.TicketID));
        }

        [Fact]
        public void CompleteSendsTicketToArchiveWithoutRouteAndToNextWindowGroupOnRoute()
        {
            // The place is built with the CreateRoute action and route type 3. The ServiceRoute
            // row then links the place's group to nextGroup for this service.
            var place = new KernelPlace(action: KernelPlace.CreateRoute, routeType: 3);
            var nextGroup = place.AddGroup(1);
            var nextWindow = place.AddWindow(nextGroup, 3);
            place.Exec("INSERT INTO adm.ServiceRoute (ServiceID, FromWindowGroupID, ToWindowGroupID) VALUES (" + place.ServiceID + ", " + place.GroupID + ", " + nextGroup + ")");
            // The second service has no service group and no route, so completing its ticket
            // leaves it at its window in state 200.
            var archived = place.AddService(KernelPlace.AssignmentToSector, 2, null);
            var routed = place.Issue();
            var single = place.Issue(archived);
            place.Login(place.Window1, place.Window2, nextWindow);

            // Both tickets go through the same Next, Start and Complete sequence, each at its own
            // window. Window1 runs first, so its Next takes the older ticket, routed.
            foreach (var pair in new[] { new { Window = place.Window1, Ticket = routed.TicketID }, new { Window = place.Window2, Ticket = single.TicketID } })
            {
                Assert.Equal(pair.Ticket, place.Act(pair.Window, null, TicketAction.Next).TicketID);
                place.Act(pair.Window, pair.Ticket, TicketAction.Start);
                Assert.True(place.Act(pair.Window, pair.Ticket, TicketAction.Complete).IsSuccess);
            }

            Assert.Equal("200|" + place.Window2, State(place, single.TicketID));
            // The routed ticket is back in state 1 and now belongs to nextGroup, where
            // nextWindow's Next picks it up.
            Assert.Equal(nextGroup.ToString(), place.Scalar("SELECT t.WindowGroupID FROM tic.Ticket t WHERE t.StateID = 1 AND t.ID = " + routed.TicketID).ToString());
            Assert.Equal(routed.TicketID, place.Act(nextWindow, null, TicketAction.Next).TicketID);
        }

        [Fact]
        public void CompleteMovesTicketToNextServiceStage()
        {
            var place = new KernelPlace(action: "25f96199-7eb6-4fd9-bdc3-65a2d267cc35");
            place.Exec("UPDATE adm.WindowGroup g SET g.IsNewAlg = 1 WHERE g.ID = " + place.GroupID);
            // Stage 2 is inserted before stage 1, so the move to stage2 after Complete must come
            // from the Order column, not from insert order.
            var stage2 = place.Insert("INSERT INTO adm.ServiceStage (ServiceID, Name, \"Order\", CompletationTypeID, DestinationTypeID) VALUES (" + place.ServiceID + ", 'b{0}', 2, 3, 1)");
            var stage1 = place.Insert("INSERT INTO adm.ServiceStage (ServiceID, Name, \"Order\", CompletationTypeID, DestinationTypeID) VALUES (" + place.ServiceID + ", 'a{0}', 1, 1, 1)");
            // Both stages are served in the place's sector, and the window logs in before the
            // ticket is issued.
            place.Exec("INSERT INTO adm.ServiceStageSector (ServiceStageID, SectorID) VALUES (" + stage1 + ", " + place.SectorID + "), (" + stage2 + ", " + place.SectorID + ")");
            place.Login(place.Window1);
            var ticket = place.Issue();

            Assert.True(ticket.IsSuccess, ticket.ResultMessage);
            Assert.Equal(ticket.TicketID, place.Act(place.Window1, null, TicketAction.Next).TicketID);
            place.Act(place.Window1, ticket.TicketID, TicketAction.Start);
            Assert.True(place.Act(place.Window1, ticket.TicketID, TicketAction.Complete).IsSuccess);

            // Complete does not archive a staged ticket. It returns to state 1 with ServiceStageID
            // set to stage2, and the last history row carries action 12.
            Assert.Equal("1|" + stage2, place.Scalar("SELECT CONCAT(t.StateID, '|', t.ServiceStageID) FROM tic.Ticket t WHERE t.ID = " + ticket.TicketID));
            Assert.Equal("12", place.Scalar("SELECT h.ActionID FROM tic.TicketHistory h WHERE h.TicketID = " + ticket.TicketID + " ORDER BY h.ID DESC LIMIT 1").ToString());
        }

        [Fact]
        public void RefusedTicketLeavesQueueWithItsReason()
        {
            var place = new KernelPlace();
            var ticket = place.Issue();
            place.Login(place.Window1);
            place.Act(place.Window1, null, TicketAction.Next);
            // The refuse reason is looked up through the window's own settings by the name 'r'
            // plus the tag, so the ID passed to Refuse is one the window offers.
            var reasons = new WindowController().GetSettings(new StoreConnectionType(), place.Window1).RefuseReasons;

            var result = place.Act(place.Window1, ticket.TicketID, TicketAction.Refuse,
                new RefuseParameter { TicketRefuseReasonID = reasons.Single(n => n.Name == "r" + place.Tag).ID, Comment = "нет паспорта" });

            Assert.True(result.IsSuccess, result.Message);
            // The refused ticket moves to state 100 but keeps its window. The reason and comment
            // are stored on the history row with action 6.
            Assert.Equal("100|" + place.Window1, State(place, ticket.TicketID));
            Assert.Equal(place.RefuseReasonID + "|нет паспорта", place.Scalar(
                "SELECT CONCAT(h.RefuseReasonID, '|', h.Comment) FROM tic.TicketHistory h WHERE h.ActionID = 6 AND h.TicketID = " + ticket.TicketID));
            // After the refusal the sector list is empty and the window has no active ticket.
            Assert.Empty(new WindowController().GetSectorList(new StoreConnectionType(), place.Window1));
            Assert.Null(new WindowController().GetCurrentActiveTicket(new StoreConnectionType(), place.Window1, out _, out _, out _));
        }

        [Fact]
        public void HeldOverTicketWaitsInWindowListAndIsTakenBack()
        {
            var place = new KernelPlace();
            var ticket = place.Issue();
            place.Login(place.Window1);
            place.Act(place.Window1, null, TicketAction.Next);
            place.Act(place.Window1, ticket.TicketID, TicketAction.Start);

            // HoldOver moves the started ticket into the window's hold-over list with
            // WindowHoldOver status, so Next then finds the queue empty.
            Assert.True(place.Act(place.Window1, ticket.TicketID, TicketAction.HoldOver).IsSuccess);
            var held = new WindowController().GetWindowHoldOverList(new StoreConnectionType(), place.Window1).Single();
            Assert.Equal(TicketStatus.WindowHoldOver, held.Status);
            Assert.True(place.Act(place.Window1, null, TicketAction.Next).IsQueueEmpty);

            // TakeHoldOver brings the ticket back as a called ticket at the same window, giving
            // the same state 2 as after Next.
            Assert.True(place.Act(place.Window1, held.TicketID, TicketAction.TakeHoldOver).IsSuccess);
            Assert.Equal("2|" + place.Window1, State(place, ticket.TicketID));
        }

        [Fact]
        public void TicketFoundByNumberInWindowsPlaceIsCalledToWindow()
        {
            var place = new KernelPlace();
            place.Issue();
            var ticket = place.Issue();
            // A second place issues tickets of its own, and numbering starts at T001 in every
            // fresh place. FindTicketByNumber must therefore look only in Window2's place to
            // return the right ticket.
            var other = new KernelPlace();
            other.Issue();
            other.Issue();
            place.Login(place.Window2);

            var found = new WindowController().FindTicketByNumber(new StoreConnectionType(), place.Window2, ticket.TicketNumber);
            var result = place.Act(place.Window2, found.TicketID, TicketAction.CallTicket);

            Assert.Equal(ticket.TicketID, found.TicketID);
            Assert.True(result.IsSuccess, result.Message);
            Assert.Equal("2|" + place.Window2, State(place, ticket.TicketID));
        }

        [Fact]
        public void HoldOverToQueueReturnsTicketToQueueUntilHoldOverLimitRefusesIt()
        {
            var place = new KernelPlace();
            var ticket = place.Issue();
            place.Login(place.Window1, place.Window2);
            place.Act(place.Window1, null, TicketAction.Next);

            // HoldOverToQueue on a ticket that was only called puts it back without a window in
            // state 4, and another window's Next then takes it.
            Assert.True(place.Act(place.Window1, ticket.TicketID, TicketAction.HoldOverToQueue).IsSuccess);
            Assert.Equal("4|", State(place, ticket.TicketID));
            Assert.Equal(ticket.TicketID, place.Act(place.Window2, null, TicketAction.Next).TicketID);

            // A second HoldOverToQueue on the same ticket refuses it instead. The message names
            // the ticket's number, the ticket ends in state 100 without a window, and the last
            // history action is 14.
            var refused = place.Act(place.Window2, ticket.TicketID, TicketAction.HoldOverToQueue);
            Assert.Equal("Талону № T001 отказано в обслуживании", refused.Message);
            Assert.Equal("100|", State(place, ticket.TicketID));
            Assert.Equal("14", place.Scalar("SELECT h.ActionID FROM tic.TicketHistory h WHERE h.TicketID = " + ticket.TicketID + " ORDER BY h.ID DESC LIMIT 1").ToString());
        }

        [Fact]
        public void WindowSectorAndMonitorListsShowTicketsInTheirStates()
        {
            var place = new KernelPlace();
            var called = place.Issue();
            var waiting = place.Issue();
            place.Login(place.Window1);
            place.Act(place.Window1, null, TicketAction.Next);
            var controller = new WindowController();

            // The window list shows the ticket called at Window1 with window number 1. The sector
            // list holds both tickets in issue order.
            var window = controller.GetWindowList(new StoreConnectionType(), place.Window1).Single();
            var sector = controller.GetSectorList(new StoreConnectionType(), place.Window1);
            // In its default mode the monitor lists both tickets with window number and status.
            // T002 has no window yet, which leaves the middle field empty.
            var monitor = new WindowQueueController().GetList(new StoreConnectionType(), place.MonitorID);

            Assert.Equal(called.TicketID, window.TicketID);
            Assert.Equal(1, window.WindowNumber);
            Assert.Equal(new[] { TicketStatus.WindowWaiting, TicketStatus.Walking }, sector.Select(n => n.Status).ToArray());
            Assert.Equal(waiting.TicketNumber, sector[1].Number);
            Assert.Equal(new[] { "T001|1|WindowWaiting", "T002||Walking" }, monitor.Select(n => n.Number + "|" + n.WindowNumber + "|" + n.Status));

            // Switching the monitor to mode 2, bound to Window1, narrows the list to that window's
            // ticket.
            place.Exec("UPDATE adm.Monitor m SET m.MonitorQueueModeID = 2, m.WindowID = " + place.Window1 + " WHERE m.ID = 'm{0}'");
            Assert.Equal("T001|WindowWaiting", new WindowQueueController().GetList(new StoreConnectionType(), place.MonitorID).Select(n => n.Number + "|" + n.Status).Single());
            place.Exec("UPDATE adm.Monitor m SET m.MonitorQueueModeID = 1 WHERE m.ID = 'm{0}'");
            // In mode 1 the list carries ExtNumber: 1 for the called ticket and 0 for the waiting
            // one.
            Assert.Equal(new[] { "T001|1", "T002|0" }, new WindowQueueController().GetList(new StoreConnectionType(), place.MonitorID).Select(n => n.Number + "|" + n.ExtNumber));
        }

        [Fact]
        public void SpeakingSettingsNameCalledTicketWindowAndVoiceBoxes()
        {
            var place = new KernelPlace();
            var ticket = place.Issue();
            place.Login(place.Window2);
            place.Act(place.Window2, null, TicketAction.Next);

            // The voice message comes back as a template with {0} and {1} left in it. The window
            // number comes as '2', not the padded '02' that Login returns.
            var settings = new WindowController().GetSpeakingSettings(new StoreConnectionType(), ticket.TicketID, place.Window2);

            Assert.Equal("T001", settings.TicketNumber);
            Assert.Equal("2", settings.WindowNumber);
            Assert.Equal("Талон {0} к окну {1}", settings.VoiceMessage);
            // Exactly one speaking monitor is expected, given as IPAdress and Port joined with a
            // colon.
            Assert.Equal("127.0.0.1:5000", settings.SpeakingMonitors.Select(n => n.IPAdress + ":" + n.Port).Single());
        }
    }
}
