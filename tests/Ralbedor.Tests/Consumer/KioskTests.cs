using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Controllers;
using Ralbedor.Consumer.WebApp.Models;
using Ralbedor.ExternalSystems.Model;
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
            Assert.Equal(new object[] { place.ServiceID, "v" + place.Tag }, new object[] { service.ServiceId, service.Name });
            Assert.Equal("/Kiosk/GetTicketInfo?DeviceId=" + place.TicketStallID, kiosk.ViewBag.TicketInfoUrl);
            Assert.Equal("Working", App.Json(kiosk.QueryKioskInfo(place.TicketStallID))["History"]);

            var ticket = App.Json(kiosk.NewTicket(place.TicketStallID, place.ServiceID, null));
            Assert.Equal(true, ticket["newTicket"]);
            Assert.Equal(true, ticket["needPrintTicket"]);
            Assert.Equal("_Ticket: T001, пройдите в s" + place.Tag, ticket["body"]);

            var info = App.Json(kiosk.GetTicketInfo(place.TicketStallID, External.Ext.Ticket(Place.SingleWindow, windowGroupID: 1)));
            Assert.Contains("Регистрация", (string)info["InfomatLocationMessage"]);
            Assert.StartsWith("Пройдите в ", (string)info["NextAction"]);
        }
    }
}
