/*
 * Kernel tests built on KernelPlace. They cover manager actions on a called ticket, ticket routes,
 * monitor registration and settings, settings by key, and failed tickets. Each test makes its own
 * KernelPlace and checks results against rows read back with Scalar using that place's Tag. The
 * ManagerController actions share one connection inside a using block, while the list and history
 * queries open their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Model;
using Xunit;

namespace Ralbedor.Tests.Kernel
{
    public class ManagerAndRouteTests
    {
        [Fact]
        public void ManagerReturnsCalledTicketToQueueThenRefusesItAndSeesItsHistory()
        {
            // Issuing a ticket, logging in and calling Next leave the ticket called at Window1,
            // the state the manager actions need.
            var place = new KernelPlace();
            var ticket = place.Issue();
            place.Login(place.Window1);
            place.Act(place.Window1, null, TicketAction.Next);
            var controller = new ManagerController();

            using (var connection = new StoreConnectionType().CreateConnection())
            {
                Assert.True(controller.ExecuteAction(connection, place.UserID, ticket.TicketID, TicketAction.ManagerHoldOverToQueue));
                // Returning the ticket to the queue puts it back in state 1 with no window, which
                // prints as "1|".
                Assert.Equal("1|", place.Scalar("SELECT CONCAT(t.StateID, '|', COALESCE(t.WindowID, '')) FROM tic.Ticket t WHERE t.ID = " + ticket.TicketID));
                Assert.True(controller.ExecuteAction(connection, place.UserID, ticket.TicketID, TicketAction.ManagerRefuse));
                // A second refusal of the same ticket returns false.
                Assert.False(controller.ExecuteAction(connection, place.UserID, ticket.TicketID, TicketAction.ManagerRefuse));
            }

            // Every KernelPlace queue uses prefix T and its sequence cycles, so ticket numbers can
            // repeat and the list is narrowed by ID.
            var summary = controller.GetTicketsList(new StoreConnectionType(), DateTime.Today, ticket.TicketNumber).Single(n => n.ID == ticket.TicketID);
            var history = controller.GetTicketHistory(new StoreConnectionType(), ticket.TicketID);

            Assert.Equal("Отказ в обслуживании", summary.StateName);
            Assert.False(history.IsActive);
            // The history lists every action in order, starting with the kiosk's assignment to a
            // window group.
            Assert.Equal(new[] { "Группа окон из киоска", "Вызвать следующий", "Вернуть в очередь (менеджер)", "Отказ (менеджер)" },
                history.HistoryItems.Select(n => n.ActionName).ToArray());
            // After the refusal, Window1 has no active ticket.
            Assert.Null(new WindowController().GetCurrentActiveTicket(new StoreConnectionType(), place.Window1, out _, out _, out _));
        }

        [Fact]
        public void RouteOfTicketIsWrittenAndItsSectorWindowAndModeChanged()
        {
            var place = new KernelPlace();
            // A second group with window number 7 is the route's destination.
            var nextGroup = place.AddGroup(1);
            var window = place.AddWindow(nextGroup, 7);
            var ticket = place.Issue();
            var controller = new TicketRouteController();
            // route prints ToSectorID|ToWindowID|CompleteModeID, with nulls as empty text, for the
            // ticket's only route row.
            Func<object> route = () => place.Scalar("SELECT CONCAT(COALESCE(r.ToSectorID, ''), '|', COALESCE(r.ToWindowID, ''), '|', r.CompleteModeID) FROM tic.TicketRoute r WHERE r.TicketID = " + ticket.TicketID);

            controller.CreateRoutes(new StoreConnectionType(), ticket.TicketID, new List<TicketRoute> {
                new TicketRoute { FromWindowGroupID = place.GroupID, ToWindowGroupID = nextGroup, CompleteMode = TicketRouteCompleteMode.Next } });
            // A fresh route has no sector or window, and mode Next is stored as 2.
            Assert.Equal("||2", route());

            // SetRouteSector returns the sector's FullName and SetRouteWindow returns the window
            // number, both as text.
            Assert.Equal("s" + place.Tag, controller.SetRouteSector(new StoreConnectionType(), ticket.TicketID, place.GroupID, nextGroup, place.SectorID));
            Assert.Equal("7", controller.SetRouteWindow(new StoreConnectionType(), ticket.TicketID, place.GroupID, nextGroup, window));
            controller.UpdateRouteCompleteMode(new StoreConnectionType(), ticket.TicketID, nextGroup, TicketRouteCompleteMode.WaitEvent);
            // WaitEvent is stored as 4.
            Assert.Equal(place.SectorID + "|" + window + "|4", route());

            controller.ClearWindowAndSector(new StoreConnectionType(), ticket.TicketID, place.GroupID, nextGroup);
            // ClearWindowAndSector empties both ids but leaves the complete mode as it was.
            Assert.Equal("||4", route());
        }

        [Fact]
        public void DisplayRegistersAndIsRedirectedToItsQueueBoard()
        {
            var place = new KernelPlace();
            var controller = new RegisterDeviceController();

            // Registration goes through StoreLogConnectionType and adds one log.DeviceLog row,
            // which is counted below.
            controller.Register(new StoreLogConnectionType(), place.MonitorID, "127.0.0.1", 5000);

            Assert.Equal("/QueueTable/Index/" + place.MonitorID, controller.Find(new StoreConnectionType(), place.MonitorID, "127.0.0.1", 5000).RedirectUrl);
            // An unknown device yields a null RedirectUrl rather than an exception.
            Assert.Null(controller.Find(new StoreConnectionType(), "x" + place.Tag, null, null).RedirectUrl);
            Assert.Equal("1", place.Scalar("SELECT COUNT(*) FROM log.DeviceLog d WHERE d.DeviceID = 'm{0}'").ToString());
        }

        [Fact]
        public void QueueBoardGetsItsSettingsAndPlaceAttributes()
        {
            var place = new KernelPlace();
            // Attribute values are keyed by monitor type and place, so the type is read from the
            // monitor row.
            var typeID = Convert.ToInt32(place.Scalar("SELECT m.MonitorTypeID FROM adm.Monitor m WHERE m.ID = 'm{0}'"));
            place.Exec("INSERT INTO adm.MonitorAttributeValue (MonitorTypeID, PlaceID, Name, Value) VALUES (" + typeID + ", " + place.PlaceID + ", 'Color', 'ff0000')");

            using (var connection = new StoreConnectionType().CreateConnection())
            {
                var controller = new WindowQueueController();
                var settings = controller.GetMonitorSettings(connection, place.MonitorID);

                // The monitor row carries a SectorID, and its settings report DisplayType Sector,
                // with the sector and place names from this instance.
                Assert.Equal(WindowGroupMonitorType.Sector, settings.DisplayType);
                Assert.Equal("Index|s" + place.Tag + "|p" + place.Tag, settings.Code + "|" + settings.SectorFullName + "|" + settings.PlaceName);
                Assert.Equal("Color=ff0000", controller.GetMonitorAttributes(connection, settings.MonitorTypeID, settings.PlaceID).Select(n => n.Name + "=" + n.Value).Single());
                // Unlike RegisterDeviceController.Find, GetMonitorSettings throws for an unknown
                // monitor.
                Assert.Throws<Ralbedor.Kernel.Exceptions.MonitorNotRegisteredException>(() => controller.GetMonitorSettings(connection, "x" + place.Tag));
            }
        }

        [Fact]
        public void SettingsAndFailedTicketsAreKeptByKey()
        {
            var place = new KernelPlace();
            // Adds one numeric and one text setting, both with keys made unique by Tag.
            place.Exec("INSERT INTO adm.Setting (\"Key\", Type, Value) VALUES ('n{0}', 1, '3'), ('s{0}', 2, 'http://127.0.0.1/{0}')");

            // RegisterTicket is called with ticket id -1 and a failure type unique to this test,
            // and the row is counted below.
            new FailedTicketController().RegisterTicket(new StoreLogConnectionType(), -1, "f" + place.Tag);

            Assert.Equal(3, SettingController.GetIntValueByKey("n" + place.Tag));
            Assert.Equal("http://127.0.0.1/" + place.Tag, SettingController.GetStringValueByKey("s" + place.Tag));
            // A missing key reads as 0.
            Assert.Equal(0, SettingController.GetIntValueByKey("none" + place.Tag));
            Assert.Equal("1", place.Scalar("SELECT COUNT(*) FROM log.FailedTicket f WHERE f.FailedType = 'f{0}'").ToString());
        }
    }
}
