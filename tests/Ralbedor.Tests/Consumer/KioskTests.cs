/*
 * Drives the kiosk controller over a KernelPlace with one service on its ticket stall. The tests
 * cover the service list, ticket issue rendered through App's stub partial view, and next-step
 * messages for existing tickets. They also check that a secondary service ordered with an existing
 * ticket moves that ticket rather than issuing a new one, and that Daltelix_pmnt decides whether a
 * ticket is sent to the bank.
 */
using System.Linq;
using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Controllers;
using Ralbedor.Consumer.WebApp.Models;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Tests.Admin;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.Consumer
{
    public class KioskTests
    {
        [Fact]
        public void KioskPageListsItsServicesIssuesTicketAndTellsWhereTicketGoes()
        {
            var place = new KernelPlace();
            var kiosk = App.Controller<KioskController>();

            var page = Assert.IsType<ViewResult>(kiosk.Kiosk(place.TicketStallID));
            var service = Assert.Single((KioskDynamicServiceModel[])page.Model);
            Assert.Equal("Kiosk", page.ViewName);
            // KernelPlace names its service "v" plus its tag and its sector "s" plus its tag.
            Assert.Equal(new object[] { place.ServiceID, "v" + place.Tag }, new object[] { service.ServiceId, service.Name });
            // The URL is built through UrlHelper over App's private routes.
            Assert.Equal("/Kiosk/GetTicketInfo?DeviceId=" + place.TicketStallID, kiosk.ViewBag.TicketInfoUrl);
            Assert.Equal("Working", App.Json(kiosk.QueryKioskInfo(place.TicketStallID))["History"]);

            var ticket = App.Json(kiosk.NewTicket(place.TicketStallID, place.ServiceID, null));
            Assert.Equal(true, ticket["newTicket"]);
            Assert.Equal(true, ticket["needPrintTicket"]);
            // The body is App's stub partial: view name "_Ticket", the first ticket number of the
            // place, T001, and the message.
            Assert.Equal("_Ticket: T001, пройдите в s" + place.Tag, ticket["body"]);

            var info = App.Json(kiosk.GetTicketInfo(place.TicketStallID, External.Ext.Ticket(Place.SingleWindow, windowGroupID: 1)));
            Assert.Contains("Регистрация", (string)info["InfomatLocationMessage"]);
            Assert.StartsWith("Пройдите в ", (string)info["NextAction"]);
            // long.MaxValue serves as an ID that no ticket has.
            Assert.Equal("Талон не найден: " + long.MaxValue, App.Json(kiosk.GetTicketInfo(place.TicketStallID, long.MaxValue))["message"]);
        }

        [Fact]
        public void AdditionalServiceOrderedWithTicketMovesThatTicket()
        {
            var place = new KernelPlace();
            // Adding this service code makes a service that the kiosk lists as secondary, as
            // asserted below.
            int serviceID = place.AddService("57dca25d-62ef-480d-bba3-0417541b2eee", 1, null);
            long ticketID = External.Ext.Ticket(Place.Bank, stateID: 3);
            var kiosk = App.Controller<KioskController>();
            Assert.True(((KioskDynamicServiceModel[])((ViewResult)kiosk.Kiosk(place.TicketStallID)).Model).Single(item => item.ServiceId == serviceID).IsSecondary);

            // The third argument names an existing ticket, so the service is applied to that
            // ticket.
            Assert.Equal(true, App.Json(kiosk.NewTicket(place.TicketStallID, serviceID, ticketID.ToString()))["newTicket"]);

            // The ordered service has moved the existing ticket to the place's sector.
            Assert.Equal(place.SectorID, Setup.Exec("SELECT SectorID FROM tic.Ticket WHERE ID = @p0", ticketID));
        }

        [Fact]
        public void TicketWithWaitingPaymentIsSentToBankAndPaidOneIsNot()
        {
            // Shared by both tickets so that only Daltelix_pmnt differs between them, 3 versus 4.
            const string passed = ", Dactylography_pass = 2, Test_pmnt = 5, Medicine_pmnt = 5";
            var kiosk = App.Controller<KioskController>();

            var waiting = App.Json(kiosk.GetTicketInfo(1, External.Ext.Ticket(Place.SingleWindow, "Daltelix_pmnt = 3" + passed)));
            var paid = App.Json(kiosk.GetTicketInfo(1, External.Ext.Ticket(Place.SingleWindow, "Daltelix_pmnt = 4" + passed)));

            Assert.Equal(new[] { "Пройдите через турникет в зону Б - Банк.", "Обслуживание завершено." }, new[] { waiting["NextAction"], paid["NextAction"] });
        }
    }
}
