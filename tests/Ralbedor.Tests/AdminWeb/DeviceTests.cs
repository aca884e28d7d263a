/*
 * Admin web tests for device directories: kiosk types with their kiosks, turnstile groups with
 * turnstiles, infomat groups with infomats, and the turnstile test bench. Each CRUD test first
 * posts an incomplete model and expects ViewBag.ErrorMessage. It then posts a valid one, finds it
 * through Index and Edit, and deletes it, checking the success flag in the JSON reply. The result
 * of Web.Post is used as the controller itself, so its ViewBag and further actions serve later
 * steps. Child items are created under their parent and deleted before it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp;
using Ralbedor.Administrator.WebApp.Controllers;
using Ralbedor.ExternalSystems.Service;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Tests.Admin;
using Ralbedor.Tests.External;
using Xunit;

namespace Ralbedor.Tests.AdminWeb
{
    public class DeviceTests
    {
        [Fact]
        public void KioskTypeWithServiceAndItsKioskAreSavedListedAndDeleted()
        {
            Web.SignIn("admin", "admin");
            // A type without a name is refused, but the refused form still puts the service and
            // view lists into ViewBag, and the test takes valid IDs from them.
            var types = Web.Post(new TicketStallTypeController(), new TicketStallType { WindowCloseTimeout = 10, IdleTimeout = 60, TicketStallViewID = 1 }, (c, m) => c.Edit(m));
            Assert.NotEmpty((string)types.ViewBag.ErrorMessage);
            var serviceID = ((List<Service>)types.ViewBag.Services).First().ID;
            var type = new TicketStallType { Name = Setup.Unique("Киоски "), WindowCloseTimeout = 10, IdleTimeout = 60, TicketStallViewID = ((List<TicketStallView>)types.ViewBag.Views).First().ID };
            // The service link is added to the type before the save, with Order 2.
            type.Services.Add(new TicketStallService { ServiceID = serviceID, Order = 2 });
            Web.Post(new TicketStallTypeController(), type, (c, m) => c.Edit(m));
            // Edit returns the type with its linked services loaded: exactly one, the service just
            // added.
            Assert.Equal(serviceID, Assert.Single(((TicketStallType)((ViewResult)types.Edit(type.ID)).Model).Services).ServiceID);

            // A kiosk without a description is refused.
            Assert.NotEmpty((string)Web.Post(new TicketStallController(), new TicketStall { TicketStallTypeID = type.ID }, (c, m) => c.Edit(m)).ViewBag.ErrorMessage);
            Web.Post(new TicketStallController(), new TicketStall { TicketStallTypeID = type.ID, Description = "У входа" }, (c, m) => c.Edit(m));
            var kiosks = Web.Controller(new TicketStallController());
            var list = (ViewResult)kiosks.Index(type.ID);
            var kiosk = Assert.Single((List<TicketStall>)list.Model);
            // Index passes the kiosk page's base URL and the type name to the view through
            // ViewBag.
            Assert.Equal(new object[] { "http://127.0.0.1:8082/Kiosk/Kiosk/", type.Name }, new object[] { list.ViewBag.TicketStallPath, list.ViewBag.TicketStallTypeName });

            // Delete answers with JSON whose Ok member is true; the kiosk is deleted before its
            // type.
            Assert.Equal(true, Web.Json(kiosks.Delete(kiosk.ID), "Ok"));
            Assert.Empty((List<TicketStall>)((ViewResult)kiosks.Index(type.ID)).Model);
            Assert.Equal(true, Web.Json(types.Delete(type.ID), "Ok"));
            Assert.DoesNotContain((List<TicketStallType>)((ViewResult)types.Index()).Model, item => item.ID == type.ID);
        }

        [Fact]
        public void TurnstileGroupAndItsTurnstileAreSavedListedAndDeleted()
        {
            Web.SignIn("admin", "admin");
            var placeID = Setup.Place();
            // A group without a name is refused.
            var groups = Web.Post(new TurnstileGroupController(), new TurnstileGroup { FromPlaceID = placeID, ToPlaceID = placeID }, (c, m) => c.Edit(m));
            Assert.NotEmpty((string)groups.ViewBag.ErrorMessage);
            var group = new TurnstileGroup { Name = Setup.Unique("Турникеты "), FromPlaceID = placeID, ToPlaceID = placeID };
            Web.Post(new TurnstileGroupController(), group, (c, m) => c.Edit(m));
            Assert.Contains((List<TurnstileGroup>)((ViewResult)groups.Index()).Model, item => item.ID == group.ID);

            var id = Setup.Unique("t");
            // A turnstile without a MonitorID is refused.
            Assert.NotEmpty((string)Web.Post(new TurnstileController(), new Turnstile { ID = id, TurnstileGroupID = group.ID }, (c, m) => c.Edit(m)).ViewBag.ErrorMessage);
            Web.Post(new TurnstileController(), new Turnstile { ID = id, TurnstileGroupID = group.ID, MonitorID = id + "m", ShowInFailureList = true }, (c, m) => c.Edit(m));
            var turnstiles = Web.Controller(new TurnstileController());
            var list = (ViewResult)turnstiles.Index(group.ID);
            var turnstile = Assert.Single((List<Turnstile>)list.Model);
            Assert.Equal(new object[] { id + "m", group.Name, "http://127.0.0.1:8082/Turnstiles/Display/" }, new object[] { turnstile.MonitorID, list.ViewBag.GroupName, list.ViewBag.MonitorPath });
            // Edit and Delete find turnstiles by Uid, not by the ID the test chose;
            // ShowInFailureList must survive the save.
            Assert.True(((Turnstile)((ViewResult)turnstiles.Edit(turnstile.Uid, group.ID)).Model).ShowInFailureList);
            // Reload has no action for GET, so invoking it that way matches nothing and returns
            // false.
            Assert.False(AdminTests.InvokeByGet(turnstiles, "Reload"));

            // Each controller names its success flag differently: success for turnstiles,
            // isSuccess for their groups.
            Assert.Equal(true, Web.Json(turnstiles.Delete(turnstile.Uid), "success"));
            Assert.Empty((List<Turnstile>)((ViewResult)turnstiles.Index(group.ID)).Model);
            Assert.Equal(true, Web.Json(groups.Delete(group.ID), "isSuccess"));
        }

        [Fact]
        public void InfomatGroupAndItsInfomatAreSavedListedAndDeleted()
        {
            Web.SignIn("admin", "admin");
            var placeID = Setup.Place();
            var groups = Web.Post(new InfomatGroupController(), new InfomatGroup { PlaceID = placeID }, (c, m) => c.Edit(m));
            Assert.NotEmpty((string)groups.ViewBag.ErrorMessage);
            var group = new InfomatGroup { Name = Setup.Unique("Инфоматы "), PlaceID = placeID };
            Web.Post(new InfomatGroupController(), group, (c, m) => c.Edit(m));
            Assert.Contains((List<InfomatGroup>)((ViewResult)groups.Index()).Model, item => item.ID == group.ID);

            // An infomat without a group is refused.
            Assert.NotEmpty((string)Web.Post(new InfomatController(), new Infomat { Name = "Инфомат" }, (c, m) => c.Edit(m)).ViewBag.ErrorMessage);
            Web.Post(new InfomatController(), new Infomat { Name = "Инфомат", InfomatGroupID = group.ID, Floor = 2 }, (c, m) => c.Edit(m));
            var infomats = Web.Controller(new InfomatController());
            var list = (ViewResult)infomats.Index(group.ID);
            var infomat = Assert.Single((List<Infomat>)list.Model);
            Assert.Equal(new object[] { 2, group.Name }, new object[] { infomat.Floor, list.ViewBag.InfomatGroupName });

            // Infomats and infomat groups both report the flag as Success.
            Assert.Equal(true, Web.Json(infomats.Delete(infomat.ID), "Success"));
            Assert.Empty((List<Infomat>)((ViewResult)infomats.Index(group.ID)).Model);
            Assert.Equal(true, Web.Json(groups.Delete(group.ID), "Success"));
        }

        [Fact]
        public void TestBenchSendsDaltelixAttributesOfActiveTicket()
        {
            Web.SignIn("admin", "admin");
            // The bench's Tickets JSON must include the ticket made by Ext.Ticket.
            long ticketID = Ext.Ticket(Ralbedor.ExternalSystems.Model.Place.SingleWindow);
            var bench = Web.Controller(new TurnstileTestController());
            Assert.Contains((List<TurnstileTicket>)bench.Tickets().Data, item => item.ID == ticketID);

            var attributes = new[] { new eventFiredNotificationEvent { code = "Test_pmnt", @params = "status=paid" }, new eventFiredNotificationEvent { code = "Med_pmnt", @params = "status=-" } };
            // Two events are sent. The stored row with EventType 1 holds only the first event,
            // written as code=params followed by "; ", and the second event does not appear in it.
            Assert.IsType<SuccessResult>(bench.SetAttributes(ticketID, true, attributes).Data);
            Assert.Equal("Test_pmnt=status=paid; ", Setup.Exec("SELECT Message FROM ext.DaltelixEvent WHERE TicketID = @p0 AND EventType = 1", ticketID));
            // UpdateAnalysis returns a SuccessResult<string> whose Data is the expected message.
            Assert.Equal("Анализы успешно сданы", ((SuccessResult<string>)bench.UpdateAnalysis(ticketID).Data).Data);
        }
    }
}
