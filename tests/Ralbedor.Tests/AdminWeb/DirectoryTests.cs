/*
 * Admin web tests for reference directories: places with sectors, queues with services and routes,
 * and monitors with their types. Each test posts an incomplete model to get ViewBag.ErrorMessage,
 * then saves valid models and checks lists, edits and deletes through the controllers. The monitor
 * test also listens on a local UDP socket to catch the packets the controller sends to the
 * monitor's address. The last test checks that an attribute saved for a monitor type reaches the
 * consumer board's style script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Controllers;
using Ralbedor.Administrator.WebApp.Models;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Tests.Admin;
using Xunit;

namespace Ralbedor.Tests.AdminWeb
{
    public class DirectoryTests
    {
        [Fact]
        public void PlaceIsSavedReorderedAndDeletedUnlessItHasSectors()
        {
            Web.SignIn("admin", "admin");
            // A place without a name is refused.
            Assert.NotNull(Web.Post(new PlaceController(), new Place { SecurityRole = "R" }, (c, m) => c.Edit(m)).ViewBag.ErrorMessage);
            var place = new Place { Name = Setup.Unique("Место "), SecurityRole = "R" };
            var other = new Place { Name = Setup.Unique("Место "), SecurityRole = "R" };
            Web.Post(new PlaceController(), place, (c, m) => c.Edit(m));
            Web.Post(new PlaceController(), other, (c, m) => c.Edit(m));
            var places = Web.Controller(new PlaceController());
            // Only the second place's order is sent, and GetItem must then return Order 1 for it.
            places.SaveChangedOrder(new List<Place> { new Place { ID = other.ID, Order = 1 } });
            Assert.Equal(1, ((Place)places.GetItem(other.ID.Value).Data).Order);

            // A sector without a place is refused.
            var sectors = Web.Post(new SectorController(), new Sector { FullName = Setup.Unique("Сектор ") }, (c, m) => c.Edit(m));
            Assert.NotNull(sectors.ViewBag.ErrorMessage);
            var sector = new Sector { FullName = Setup.Unique("Сектор "), PlaceID = place.ID.Value };
            Web.Post(new SectorController(), sector, (c, m) => c.Edit(m));
            // The sector list joins in the name of the sector's place.
            Assert.Contains((List<Sector>)((ViewResult)sectors.Index()).Model, item => item.ID == sector.ID && item.PlaceName == place.Name);

            // A place that still has a sector is not deleted and answers with an Error member; a
            // place without sectors returns true directly as Data.
            Assert.NotNull(Web.Json(places.Delete(place.ID.Value), "Error"));
            Assert.Equal(true, places.Delete(other.ID.Value).Data);
            Assert.DoesNotContain((List<Place>)((ViewResult)places.Index()).Model, item => item.ID == other.ID);
        }

        [Fact]
        public void QueueAndServiceWithRouteAreSavedAndQueueDeleted()
        {
            Web.SignIn("admin", "admin");
            // A queue with only a reset time is refused.
            var queues = Web.Post(new QueueController(), new Queue { NextResetTime = DateTime.Now.AddDays(1) }, (c, m) => c.Edit(m));
            Assert.NotEmpty((string)queues.ViewBag.ErrorMessage);
            var queue = new Queue { QueueName = Setup.Unique("q"), QueuePrefix = "Б", StartValue = 1, EndValue = 99, NextResetTime = DateTime.Now.AddDays(1) };
            Web.Post(new QueueController(), queue, (c, m) => c.Edit(m));
            Assert.Contains((List<Queue>)((ViewResult)queues.Index()).Model, item => item.ID == queue.ID);

            var placeID = Setup.Place();
            var group = Setup.WindowGroup(placeID);
            var services = Web.Controller(new ServiceController());
            // The cast selects the nullable overload, which opens an empty form and loads the
            // route types into ViewBag.
            services.Edit((int?)null);
            Assert.NotEmpty((List<ServiceRouteType>)services.ViewBag.RouteTypes);
            var service = new Service
            {
                ServiceName = Setup.Unique("Услуга "), TicketStallActionID = Guid.NewGuid(), PlaceID = placeID, WindowGroupID = group.ID, QueueID = queue.ID.Value,
                ServiceRouteTypeId = 1, TravelTime = 5, Route = new List<ServiceRouteItem> { new ServiceRouteItem { FromWindowGroupId = group.ID, ToWindowGroupId = group.ID } }
            };
            Web.Post(new ServiceController(), service, (c, m) => c.Edit(m));
            // Edit loads the saved route with its one step.
            Assert.Single(((Service)((ViewResult)services.Edit(service.ID)).Model).Route);
            // A service without a name is refused.
            var unnamed = Web.Post(new ServiceController(), new Service { PlaceID = placeID, QueueID = queue.ID.Value }, (c, m) => c.Edit(m));
            Assert.NotEmpty((string)unnamed.ViewBag.ErrorMessage);
            // The queue is new, so exactly one service in the list uses it.
            Assert.Single((List<Service>)((ViewResult)services.Index()).Model, item => item.QueueID == queue.ID);

            // Setup.Queue makes a queue that no service refers to, so it can be deleted.
            var unused = Setup.Queue();
            // The id route value gives a GET invocation of Delete an ID to act on. It must still
            // find no GET action, and the queue stays listed.
            queues.RouteData.Values["id"] = unused.ID.Value;
            Assert.False(AdminTests.InvokeByGet(queues, "Delete"));
            Assert.Contains((List<Queue>)((ViewResult)queues.Index()).Model, item => item.ID == unused.ID);
            // Calling the method directly, as a POST would, deletes the queue.
            queues.Delete(unused.ID.Value);
            Assert.DoesNotContain((List<Queue>)((ViewResult)queues.Index()).Model, item => item.ID == unused.ID);
        }

        [Fact]
        public void MonitorIsSavedListedSentPacketsAndDeletedAndItsTypeAttributesSavedForPlace()
        {
            Web.SignIn("admin", "admin");
            var placeID = Setup.Place();
            var sectorID = Setup.Sector(placeID).ID.Value;
            var typeID = Convert.ToInt32(Setup.Exec("INSERT INTO adm.MonitorType (Code, Description) VALUES (@p0, 'Тест'); SELECT LAST_INSERT_ID()", Setup.Unique("view")));
            Setup.Exec("INSERT INTO adm.MonitorTypeAttribute (MonitorTypeID, Name, Type) VALUES (@p0, 'Title', 1)", typeID);

            // A monitor without an ID is refused; Edit also takes the place ID.
            Assert.NotEmpty((string)Web.Post(new MonitorController(), new Monitor { SectorID = sectorID, MonitorTypeID = typeID }, (c, m) => c.Edit(m, placeID)).ViewBag.ErrorMessage);
            // Port 0 lets the system pick a free loopback port. The monitor is saved with that
            // port, so the packets the controller sends to it arrive at this socket.
            var box = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var monitor = new Monitor { ID = Setup.Unique("monitor"), SectorID = sectorID, MonitorTypeID = typeID, QueueModeID = 4, IP = "127.0.0.1", Port = ((IPEndPoint)box.Client.LocalEndPoint).Port, ShowInFailureList = true };
            Web.Post(new MonitorController(), monitor, (c, m) => c.Edit(m, placeID));
            var monitors = Web.Controller(new MonitorController());
            var list = (ViewResult)monitors.Monitors(placeID);
            var saved = Assert.Single((List<Monitor>)list.Model);
            Assert.Equal("http://127.0.0.1:8082/QueueTable/Index/", list.ViewBag.MonitorPath);
            // Edit finds the monitor by UID, and ShowInFailureList must survive the save.
            Assert.True(((Monitor)((ViewResult)monitors.Edit(saved.UID, placeID)).Model).ShowInFailureList);
            // EditGroup redirects with a mainPageUrl route value.
            Assert.True(((RedirectToRouteResult)monitors.EditGroup(placeID)).RouteValues.ContainsKey("mainPageUrl"));
            using (box)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                // Receive waits at most 5000 ms, so a packet that never comes fails the test with
                // a socket exception instead of hanging it.
                box.Client.ReceiveTimeout = 5000;
                monitors.Reload(saved.UID);
                // Reload must send exactly these three bytes.
                Assert.Equal(new byte[] { 0xAF, 0x02, 0x00 }, box.Receive(ref from));
                monitors.TestVoice(saved.UID, "Талон");
                // The voice packet carries the text as UTF-8 after its first three bytes.
                Assert.Equal("Талон", System.Text.Encoding.UTF8.GetString(box.Receive(ref from).Skip(3).ToArray()));
            }
            // Delete takes the place ID along with the monitor UID.
            monitors.Delete(placeID, saved.UID);
            Assert.Empty((List<Monitor>)((ViewResult)monitors.Monitors(placeID)).Model);

            var types = Web.Controller(new MonitorTypeController());
            var attributes = new List<MonitorTypeAttribute> { new MonitorTypeAttribute { Name = "Title", Value = "Зал" } };
            // SaveAttributes stores the values for the pair of monitor type and place and returns
            // true as Data; GetAttributes reads them back for the same pair.
            Assert.Equal(true, types.SaveAttributes(new MonitorTypeViewModel { MonitorTypeId = typeID, PlaceId = placeID, Attributes = attributes }).Data);
            Assert.Equal("Зал", Assert.Single(((MonitorTypeViewModel)((ViewResult)types.GetAttributes(placeID, typeID)).Model).Attributes).Value);
        }

        [Fact]
        public void SeededMonitorTypeHasBoardAttributesAndSavedColourShowsOnBoard()
        {
            Web.SignIn("admin", "admin");
            var types = Web.Controller(new MonitorTypeController());
            // Place 1 with type 1 is the seeded pair, and its attributes must be exactly these two
            // names, in this order.
            var seeded = ((MonitorTypeViewModel)((ViewResult)types.GetAttributes(1, 1)).Model).Attributes;
            Assert.Equal(new[] { "SectorColor", "MaxZoneTime" }, seeded.Select(item => item.Name).ToArray());

            var place = new Kernel.KernelPlace();
            // The statement is run through KernelPlace with its {0} template and sets the
            // monitor's type to 1, so the colour saved for type 1 reaches that monitor's board.
            place.Exec("UPDATE adm.Monitor SET MonitorTypeID = 1 WHERE ID = 'm{0}'");
            var attributes = new List<MonitorTypeAttribute> { new MonitorTypeAttribute { Name = "SectorColor", Value = "#ff0000" } };
            types.SaveAttributes(new MonitorTypeViewModel { MonitorTypeId = 1, PlaceId = place.PlaceID, Attributes = attributes });
            var board = Consumer.App.Controller<Ralbedor.Consumer.WebApp.Controllers.QueueTableController>();
            board.Index(place.MonitorID);

            // The saved colour #ff0000 must appear in the style script without its leading #.
            Assert.Contains("Color=ff0000", (string)board.ViewBag.StyleScript);
        }
    }
}
