/*
 * Checks the kiosk side of the kernel against a fresh KernelPlace, whose Issue call draws a ticket
 * through the kiosk for the place's service. The first test reads the kiosk settings and activity
 * reply, then issues two tickets to check numbering, the routing message and the stored ticket and
 * history rows. The second test attaches a one-stage service flow to the place's sector and logs a
 * window in before issuing, then checks the route the ticket is given.
 */
using System;
using System.Linq;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Xunit;

namespace Ralbedor.Tests.Kernel
{
    public class TicketStallTests
    {
        [Fact]
        public void KioskIssuesNumberedTicketIntoSectorQueueAndWritesHistory()
        {
            var place = new KernelPlace();

            // Single throws unless the settings list exactly one allowed action, and that action
            // must be the place's service.
            var settings = new TicketStallController().GetSettings(new StoreConnectionType(), place.TicketStallID);
            var first = place.Issue();
            var second = place.Issue();

            Assert.Equal(place.ServiceID, settings.AllowedActions.Single().ID);
            Assert.Equal("Working", new TicketStallController().UpdateLastActivity(new StoreConnectionType(), place.TicketStallID));
            Assert.True(first.IsSuccess, first.ResultMessage);
            // Numbering runs on within the place, so the second Issue gets T002 after T001.
            Assert.Equal("T001", first.TicketNumber);
            Assert.Equal("T002", second.TicketNumber);
            Assert.Equal("пройдите в s" + place.Tag, first.ResultMessage);
            // Reads the ticket's state and sector together with the action stored in its history.
            // The result is expected as state|sector|action: 1, the place's sector and 11.
            Assert.Equal("1|" + place.SectorID + "|11", place.Scalar(
                "SELECT CONCAT(t.StateID, '|', t.SectorID, '|', h.ActionID) FROM tic.Ticket t JOIN tic.TicketHistory h ON h.TicketID = t.ID WHERE t.ID = " + first.TicketID));
        }

        [Fact]
        public void StageServedAtWindowSendsVisitorToTheWindowsSector()
        {
            var place = new KernelPlace(action: "25f96199-7eb6-4fd9-bdc3-65a2d267cc35");
            // The stage is bound to the place's sector through ServiceStageSector, so the route
            // the ticket gets names that sector, 's' plus the tag.
            var stage = place.Insert("INSERT INTO adm.ServiceStage (ServiceID, Name, \"Order\", CompletationTypeID, DestinationTypeID) VALUES (" + place.ServiceID + ", 'a{0}', 1, 3, 2)");
            place.Exec("INSERT INTO adm.ServiceStageSector (ServiceStageID, SectorID) VALUES (" + stage + ", " + place.SectorID + ")");
            place.Login(place.Window1);

            var ticket = place.Issue();

            Assert.True(ticket.IsSuccess, ticket.ResultMessage);
            Assert.Equal("пройдите в s" + place.Tag, ticket.ResultMessage);
            Assert.Equal("s" + place.Tag, ticket.Routes[0].SectorFullName);
        }
    }
}
