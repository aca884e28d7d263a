/*
 * Integration tests for the queue, service and window-group controllers, run against the live
 * database through Setup. The queue tests read the database sequence that a queue owns in two
 * ways: through information_schema, and by drawing numbers from it. This checks the sequence's
 * name and start value as well as the queue row. The service and window-group tests build rows
 * with Setup helpers, save them through the controller, then reload and compare each field,
 * including names joined from reference tables. Every name comes from Setup.Unique, so the tests
 * can run again and again on the same database without clashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Xunit;

namespace Ralbedor.Tests.Admin
{
    public class QueueServiceTests
    {
        /// <summary>
        /// True only when exactly one sequence with this name exists in the tic schema; a missing
        /// sequence gives a count of 0 and so false.
        /// </summary>
        static bool SequenceExists(string name)
        {
            return Convert.ToInt32(Setup.Exec("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'tic' AND TABLE_NAME = @p0 AND TABLE_TYPE = 'SEQUENCE'", name)) == 1;
        }

        /// <summary>
        /// Drawing a value also advances the sequence, so a second call on the same queue returns
        /// the following number rather than the start value.
        /// </summary>
        static long NextNumber(string name)
        {
            return Convert.ToInt64(Setup.Exec("SELECT NEXT VALUE FOR tic.[" + name + "]"));
        }

        [Fact]
        public void QueueSequenceFollowsQueueThroughRenameAndDelete()
        {
            var controller = new QueueController();
            // StartValue 5 is what the first draw from the new sequence must return.
            var queue = new Queue { QueueName = Setup.Unique("q"), StartValue = 5, EndValue = 50, NextResetTime = DateTime.Today.AddDays(1) };

            controller.Save(new StoreConnectionType(), queue, Setup.Login);
            Assert.Equal(5, NextNumber(queue.QueueName));
            // A queue that no service refers to is reported as removable; the route test further
            // down checks the opposite case.
            Assert.Contains(controller.GetList(new StoreConnectionType()), item => item.ID == queue.ID && item.CanRemove);

            var oldName = queue.QueueName;
            // Renaming with a new start value must drop the sequence under the old name and create
            // one under the new name that starts at 10, not carry on from the old sequence.
            queue.QueueName = Setup.Unique("q");
            queue.StartValue = 10;
            controller.Save(new StoreConnectionType(), queue, Setup.Login);
            Assert.False(SequenceExists(oldName));
            Assert.Equal(10, NextNumber(queue.QueueName));
            Assert.Equal(queue.QueueName, controller.Load(new StoreConnectionType(), queue.ID.Value).QueueName);

            // Deleting removes both the sequence and the row; afterwards Load of that ID throws
            // ArgumentException rather than returning null.
            controller.Delete(new StoreConnectionType(), queue.ID.Value, Setup.Login);
            Assert.False(SequenceExists(queue.QueueName));
            Assert.Throws<ArgumentException>(() => controller.Load(new StoreConnectionType(), queue.ID.Value));
        }

        [Fact]
        public void QueueWithStartAboveEndIsRefusedAndNoSequenceMade()
        {
            // StartValue 9 above EndValue 1 must be rejected before any sequence with this name is
            // created.
            var queue = new Queue { QueueName = Setup.Unique("q"), StartValue = 9, EndValue = 1 };

            Assert.Throws<ArgumentException>(() => new QueueController().Save(new StoreConnectionType(), queue, Setup.Login));
            Assert.False(SequenceExists(queue.QueueName));
        }

        [Fact]
        public void ServiceIsSavedWithItsRouteAndRouteIsReplacedOnEdit()
        {
            var placeID = Setup.Place();
            var from = Setup.WindowGroup(placeID);
            var to = Setup.WindowGroup(placeID);
            var service = Setup.Service(placeID, from.ID);
            var controller = new ServiceController();
            // A service saved without a route loads with an empty route list.
            Assert.Empty(controller.Load(new StoreConnectionType(), service.ID).Route);

            service.ServiceRouteTypeId = 3;
            service.Route = new List<ServiceRouteItem> { new ServiceRouteItem { FromWindowGroupId = from.ID, ToWindowGroupId = to.ID } };
            controller.Save(new StoreConnectionType(), service, Setup.Login);
            // The second save sends only the reversed step, and the single step asserted after the
            // reload shows that saving replaces the stored route instead of appending to it.
            service.Route = new List<ServiceRouteItem> { new ServiceRouteItem { FromWindowGroupId = to.ID, ToWindowGroupId = from.ID } };
            controller.Save(new StoreConnectionType(), service, Setup.Login);

            var loaded = controller.Load(new StoreConnectionType(), service.ID);
            Assert.Equal(service.ServiceName, loaded.ServiceName);
            Assert.Equal(service.TicketStallActionID, loaded.TicketStallActionID);
            // WindowGroupName comes from the group the service was created with in Setup.Service,
            // here from.
            Assert.Equal(from.Name, loaded.WindowGroupName);
            Assert.Equal(3, loaded.ServiceRouteTypeId);
            // The route type name is read from its reference table, so the expected string must
            // match the seeded name for type 3.
            Assert.Equal("Маршрут по общим секторам", loaded.ServiceRouteTypeName);
            var step = Assert.Single(loaded.Route);
            // Load fills in each step's group names; comparing two arrays checks all four values
            // at once and shows them together on failure.
            Assert.Equal(new object[] { to.ID, to.Name, from.ID, from.Name }, new object[] { step.FromWindowGroupId, step.FromWindowGroupName, step.ToWindowGroupId, step.ToWindowGroupName });
            Assert.Contains(controller.GetList(new StoreConnectionType()), item => item.ID == service.ID && item.QueueID == service.QueueID);
            // Once a service refers to its queue, the queue list marks that queue as not
            // removable.
            Assert.False(new QueueController().GetList(new StoreConnectionType()).Single(item => item.ID == service.QueueID).CanRemove);
        }

        [Fact]
        public void ReferenceListsForServicePage()
        {
            var actionID = Guid.NewGuid();
            Setup.Exec("INSERT INTO adm.TicketStallAction (SystemID, Name) VALUES (@p0, @p1)", actionID.ToString(), Setup.Unique("Действие "));
            var sessionName = Setup.Unique("Смена ");
            // The session's times are inserted as SQL time strings and must come back as TimeSpan
            // values of 8:30 and 10 minutes.
            Setup.Exec("INSERT INTO adm.Session (Name, RequireWorkTime, TimeDelta) VALUES (@p0, '08:30:00', '00:10:00')", sessionName);

            // The route types must be exactly IDs 1 to 5, in that order.
            Assert.Equal(Enumerable.Range(1, 5), new ServiceController().GetRouteTypes(new StoreConnectionType()).Select(item => item.Id));
            Assert.Contains(new TicketStallActionController().GetList(new StoreConnectionType()), item => item.SystemID == actionID);
            var session = new SessionController().GetList(new StoreConnectionType()).Single(item => item.Name == sessionName);
            Assert.Equal(new TimeSpan(8, 30, 0), session.RequireWorkTime);
            Assert.Equal(TimeSpan.FromMinutes(10), session.TimeDelta);
        }

        [Fact]
        public void WindowGroupAndItsWindowsAreSavedAndListed()
        {
            var placeID = Setup.Place();
            var group = Setup.WindowGroup(placeID);
            var sector = Setup.Sector(placeID);
            var controller = new WindowGroupController();
            // Window number 7 is placed in a new sector of the same place; WindowShowModeID 2 must
            // map to the seeded display name checked after the save.
            var window = new Window { WindowGroupID = group.ID, Number = 7, SectorID = sector.ID.Value, IP = "127.0.0.1", Port = 5000, WindowShowModeID = 2 };

            controller.SaveWindow(new StoreConnectionType(), window, Setup.Login);

            var loadedGroup = controller.Load(new StoreConnectionType(), group.ID);
            // QueueType and HoldOverCount are the values Setup.WindowGroup set, read back from the
            // stored row.
            Assert.Equal(new object[] { group.Name, WindowGroupQueueType.Sector, 2 }, new object[] { loadedGroup.Name, loadedGroup.QueueType, loadedGroup.HoldOverCount });
            // SessionName is not null because Setup.WindowGroup always gives the group a session.
            Assert.Contains(controller.GetList(new StoreConnectionType()), item => item.ID == group.ID && item.SessionName != null);
            var loadedWindow = Assert.Single(controller.GetWindowList(new StoreConnectionType(), group.ID));
            Assert.Equal(new object[] { 7, sector.FullName, "Всегда показывать номер окна" }, new object[] { loadedWindow.Number, loadedWindow.SectorFullName, loadedWindow.WindowShowModeName });
            // The serialized state of the loaded window must not contain a "State" key.
            Assert.DoesNotContain("\"State\"", WindowGroupController.GetWindowState(controller.LoadWindow(new StoreConnectionType(), window.ID)));
        }
    }
}
