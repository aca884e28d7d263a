/*
 * Checks which tickets a window may take. Next must respect the window a ticket was assigned to
 * and the service group a window serves. Direct actions on tickets that do not belong to the
 * window must throw WindowException, and the test fixes its Code for each case. Each test builds
 * its own KernelPlace and logs windows in before acting.
 */
using System;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
using Xunit;

namespace Ralbedor.Tests.Kernel
{
    public class WindowRuleTests
    {
        [Fact]
        public void NextTakesOnlyTicketsOfTheWindowQueueWhenGroupAssignsWindows()
        {
            var place = new KernelPlace(queueType: 2, action: KernelPlace.AssignmentToWindow);
            var ticket = place.Issue();
            // The window that received the ticket is read back from the database rather than
            // assumed; the other window is then expected to find its queue empty.
            var assigned = Convert.ToInt32(place.Scalar("SELECT t.WindowID FROM tic.Ticket t WHERE t.ID = " + ticket.TicketID));
            var other = assigned == place.Window1 ? place.Window2 : place.Window1;
            place.Login(place.Window1, place.Window2);

            Assert.True(place.Act(other, null, TicketAction.Next).IsQueueEmpty);
            Assert.Equal(ticket.TicketID, place.Act(assigned, null, TicketAction.Next).TicketID);
        }

        [Fact]
        public void NextTakesOnlyServicesOfTheWindowServiceGroup()
        {
            var place = new KernelPlace();
            // Ties a new window and a new service to one group id derived from this place's tag,
            // made non-negative with Math.Abs.
            var serviceGroup = Math.Abs(place.Tag.GetHashCode());
            var window = place.AddWindow(place.GroupID, 3, serviceGroup);
            var ofGroup = place.AddService(KernelPlace.AssignmentToSector, 2, serviceGroup);
            var other = place.Issue();
            // other is issued for the place's default service, mine for the service added to the
            // window's group.
            var mine = place.Issue(ofGroup);
            place.Login(window);

            Assert.Equal(mine.TicketID, place.Act(window, null, TicketAction.Next).TicketID);
            // The ticket outside the group is left in state 1, the state issued tickets start in
            // throughout these tests.
            Assert.Equal("1", place.Scalar("SELECT t.StateID FROM tic.Ticket t WHERE t.ID = " + other.TicketID).ToString());
        }

        [Fact]
        public void WindowActionsRefuseTicketsThatAreNotTheirs()
        {
            var place = new KernelPlace();
            var foreignGroup = place.AddGroup(1);
            var foreignWindow = place.AddWindow(foreignGroup, 3);
            var first = place.Issue();
            var second = place.Issue();
            place.Login(place.Window1, foreignWindow);

            // A window of another group calling the place's ticket is refused with code 400.
            Assert.Equal(400, Assert.Throws<WindowException>(() => place.Act(foreignWindow, first.TicketID, TicketAction.CallTicket)).Code);
            // Completing a ticket that no window has taken yet gives code 100.
            Assert.Equal(100, Assert.Throws<WindowException>(() => place.Act(place.Window1, first.TicketID, TicketAction.Complete)).Code);
            place.Act(place.Window1, null, TicketAction.Next);
            // Window1 now holds first from Next, so starting the queued second ticket and calling
            // Next again both give code 200.
            Assert.Equal(200, Assert.Throws<WindowException>(() => place.Act(place.Window1, second.TicketID, TicketAction.Start)).Code);
            Assert.Equal(200, Assert.Throws<WindowException>(() => place.Act(place.Window1, null, TicketAction.Next)).Code);
            // first has only been called, not started, so Complete gives code 700.
            Assert.Equal(700, Assert.Throws<WindowException>(() => place.Act(place.Window1, first.TicketID, TicketAction.Complete)).Code);
            // Window2 was never logged in here, and acting from it gives code 900.
            Assert.Equal(900, Assert.Throws<WindowException>(() => place.Act(place.Window2, first.TicketID, TicketAction.Start)).Code);
        }
    }
}
