/*
 * Exercises the kiosk, queue board and display registration managers against a fresh KernelPlace.
 * A kiosk issues a ticket for its single allowed service. The board reads its settings and the one
 * issued ticket. A display device registers and is logged.
 */
using System.Linq;
using Ralbedor.Kernel.BusinessLogic;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.BusinessLogic
{
    public class ConsumerTests
    {
        [Fact]
        public void KioskManagerIssuesTicketToPrint()
        {
            var place = new KernelPlace();
            var manager = new TicketStallManager();

            // A known kiosk reports its state as Working when it updates its last activity.
            Assert.Equal("Working", manager.UpdateLastActivity(place.TicketStallID));
            Assert.Equal(place.ServiceID, manager.GetSettings(place.TicketStallID).AllowedActions.Single().ID);
            var result = manager.Execute(place.TicketStallID, place.ServiceID);

            Assert.True(result.IsSuccess, result.Message);
            Assert.True(result.NeedPrintTicket);
            // The place's first ticket is numbered T001.
            Assert.Equal("T001", result.Number);
            Assert.Equal("v" + place.Tag, result.ServiceName);
            // The new ticket row is checked directly in the database: state 1 and the chosen
            // service.
            Assert.Equal("1|" + place.ServiceID, place.Scalar("SELECT CONCAT(t.StateID, '|', t.ServiceID) FROM tic.Ticket t WHERE t.ID = " + result.TicketID));
        }

        [Fact]
        public void QueueBoardGetsItsSettingsAndTickets()
        {
            var place = new KernelPlace();
            place.Issue();
            var manager = new QueueManager();

            var settings = manager.GetMonitorSettings(place.MonitorID);
            var tickets = manager.GetList(place.MonitorID);

            Assert.Equal("s" + place.Tag, settings.SectorFullName);
            Assert.Equal("p" + place.Tag, settings.PlaceName);
            Assert.NotNull(settings.Attributes);
            Assert.Equal("T001", tickets.Single().Number);
            // A ticket that no window has called in this test is listed as Walking.
            Assert.Equal(TicketStatus.Walking, tickets.Single().Status);
        }

        [Fact]
        public void DisplayDeviceRegistersAndGetsItsRedirectUrl()
        {
            var place = new KernelPlace();

            var result = new RegisterDeviceManager().Register(place.MonitorID, "127.0.0.1", 5000);

            // The redirect URL ends with the monitor's ID, and registration writes exactly one
            // device log row.
            Assert.Equal("/QueueTable/Index/" + place.MonitorID, result.RedirectUrl);
            Assert.Equal("1", place.Scalar("SELECT COUNT(*) FROM log.DeviceLog d WHERE d.DeviceID = 'm{0}'").ToString());
        }
    }
}
