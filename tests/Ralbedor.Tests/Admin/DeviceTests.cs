using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Xunit;

namespace Ralbedor.Tests.Admin
{
    public class DeviceTests
    {
        /// <summary>
        /// Makes a new monitor type with two attributes, Title (type 1) and Background (type 2).
        /// The test relies on them coming back in that order, by index.
        /// </summary>
        static int MonitorType()
        {
            // The insert and the LAST_INSERT_ID run in one command, so the scalar is the ID of
            // this insert.
            var typeID = Convert.ToInt32(Setup.Exec("INSERT INTO adm.MonitorType (Code, Description) VALUES (@p0, 'Тест'); SELECT LAST_INSERT_ID()", Setup.Unique("view")));
            Setup.Exec("INSERT INTO adm.MonitorTypeAttribute (MonitorTypeID, Name, Type) VALUES (@p0, 'Title', 1), (@p0, 'Background', 2)", typeID);
            return typeID;
        }

        /// <summary>
        /// Save fills type.ID, which callers use afterwards.
        /// </summary>
        static TicketStallType KioskType(params TicketStallService[] services)
        {
            var viewID = Convert.ToInt32(Setup.Exec("INSERT INTO adm.TicketStallView (Name) VALUES (@p0); SELECT LAST_INSERT_ID()", Setup.Unique("Вид ")));
            var type = new TicketStallType { Name = Setup.Unique("Тип "), WindowCloseTimeout = 10, TicketStallViewID = viewID, IdleTimeout = 60, Services = services.ToList() };
            new TicketStallTypeController().Save(new StoreConnectionType(), type, Setup.Login);
            return type;
        }

        [Fact]
        public void MonitorTypeAttributesAreSavedPerPlaceAndOnlyChangesAudited()
        {
            var typeID = MonitorType();
            var placeID = Setup.Place();
            var controller = new MonitorTypeController();
            Assert.Contains(controller.GetViews(new StoreConnectionType()), item => item.ID == typeID);

            // Returns every attribute of the type, with its value at this place, or null where
            // none is stored.
            var attributes = controller.GetAttributes(new StoreConnectionType(), typeID, placeID);
            attributes[0].Value = "Регистратура";
            attributes[1].Value = "#003366";
            controller.SaveAttributes(new StoreConnectionType(), typeID, placeID, attributes, Setup.Login);
            var saved = controller.GetAttributes(new StoreConnectionType(), typeID, placeID);
            // Saving the unchanged list again must not add a history entry.
            controller.SaveAttributes(new StoreConnectionType(), typeID, placeID, saved, Setup.Login);

            Assert.Equal(new[] { "Регистратура", "#003366" }, saved.Select(item => item.Value));
            Assert.Equal(new[] { MonitorTypeAttributeType.String, MonitorTypeAttributeType.Color }, saved.Select(item => item.Type).ToArray());
            // Values stay per place: another place of the same type has none.
            Assert.Empty(controller.GetAttributes(new StoreConnectionType(), typeID, Setup.Place()).Where(item => item.Value != null));
            // The history key is "typeID,placeID", for example "7,12".
            Assert.Single(Setup.History("MonitorTypeAttributes", typeID + "," + placeID));

            // A list without Background clears its stored value, and this counts as a change.
            controller.SaveAttributes(new StoreConnectionType(), typeID, placeID, saved.Take(1).ToList(), Setup.Login);
            Assert.Null(controller.GetAttributes(new StoreConnectionType(), typeID, placeID)[1].Value);
            Assert.Equal(2, Setup.History("MonitorTypeAttributes", typeID + "," + placeID).Length);
        }

        [Fact]
        public void MonitorStatusFollowsLastActivityAndFailingMonitorIsListed()
        {
            var placeID = Setup.Place();
            // QueueModeID 4 is the Sector mode, as the last assertion checks, and its name is
            // shown as "Подразделение".
            var monitor = new Monitor { ID = Setup.Unique("mon"), SectorID = Setup.Sector(placeID).ID.Value, MonitorTypeID = MonitorType(), QueueModeID = 4, IP = "127.0.0.1", Port = 7000, Speak = true, ShowInFailureList = true };
            var controller = new MonitorController();

            controller.Save(new StoreConnectionType(), monitor, Setup.Login);
            // There is no LastActivity yet, so the monitor is Fail and, with ShowInFailureList
            // set, appears in the failure list.
            var listed = Assert.Single(controller.GetList(new StoreConnectionType(), placeID));
            Assert.Equal(new object[] { monitor.ID, MonitorStatus.Fail, "Подразделение", true }, new object[] { listed.ID, listed.Status, listed.QueueModeName, listed.Speak });
            Assert.Contains(controller.GetFailureList(new StoreConnectionType()), item => item.UID == listed.UID && item.PlaceName != null);

            // The monitor row is keyed by the UID assigned on save, not by its ID string.
            Setup.Exec("UPDATE adm.Monitor SET LastActivity = NOW() WHERE UID = @p0", listed.UID);
            Assert.Equal(MonitorStatus.Ok, Assert.Single(controller.GetList(new StoreConnectionType(), placeID)).Status);
            Assert.DoesNotContain(controller.GetFailureList(new StoreConnectionType()), item => item.UID == listed.UID);
            Assert.True(controller.Load(new StoreConnectionType(), listed.UID).ShowInFailureList);

            controller.Delete(new StoreConnectionType(), listed.UID, Setup.Login);
            Assert.Empty(controller.GetList(new StoreConnectionType(), placeID));
            Assert.Contains(controller.GetMonitorQueueModeList(new StoreConnectionType()), item => item.ID == 4 && item.SystemName == "Sector");
        }

        [Fact]
        public void KioskTypeKeepsItsServicesAndIsDeleted()
        {
            var placeID = Setup.Place();
            var groupID = Setup.WindowGroup(placeID).ID;
            var first = Setup.Service(placeID, groupID);
            var second = Setup.Service(placeID, groupID);
            // The Order values run opposite to the argument order. Removing the first service
            // below leaves the one with Order 1.
            var type = KioskType(new TicketStallService { ServiceID = first.ID, Order = 2 }, new TicketStallService { ServiceID = second.ID, Order = 1 });
            var controller = new TicketStallTypeController();

            type.Services.RemoveAt(0);
            // Saving replaces the stored service list with the current one.
            controller.Save(new StoreConnectionType(), type, Setup.Login);

            var loaded = controller.Load(new StoreConnectionType(), type.ID);
            var service = Assert.Single(loaded.Services);
            Assert.Equal(new object[] { second.ID, second.ServiceName, 1 }, new object[] { service.ServiceID, service.Name, service.Order });
            Assert.Contains(controller.GetList(new StoreConnectionType()), item => item.ID == type.ID && item.WindowCloseTimeout == 10 && item.TicketStallViewName == loaded.TicketStallViewName);
            Assert.Contains(controller.GetViews(new StoreConnectionType()), item => item.ID == type.TicketStallViewID);

            controller.Delete(new StoreConnectionType(), type.ID, Setup.Login);
            Assert.DoesNotContain(controller.GetList(new StoreConnectionType()), item => item.ID == type.ID);
        }

        [Fact]
        public void KioskStatusFollowsLastActivity()
        {
            var type = KioskType();
            var kiosk = new TicketStall { TicketStallTypeID = type.ID, Description = Setup.Unique("Киоск ") };
            var controller = new TicketStallController();
            var untyped = new TicketStall { TicketStallTypeID = 0, Description = kiosk.Description };
            // A type ID of 0 is refused with a plain Exception carrying this message.
            Assert.Equal("Вы должны указать тип киосков", Assert.Throws<Exception>(() => controller.Save(new StoreConnectionType(), untyped, Setup.Login)).Message);

            controller.Save(new StoreConnectionType(), kiosk, Setup.Login);
            // A kiosk with no activity yet is Inactive and appears in the failure list.
            Assert.Equal(TicketStallStatus.Inactive, Assert.Single(controller.GetList(new StoreConnectionType(), type.ID)).Status);
            Assert.Contains(controller.GetFailureList(new StoreConnectionType()), item => item.ID == kiosk.ID && item.TicketStallTypeName == type.Name);

            Setup.Exec("UPDATE adm.TicketStall SET LastActivity = NOW() WHERE ID = @p0", kiosk.ID);
            Assert.Equal(TicketStallStatus.Available, Assert.Single(controller.GetList(new StoreConnectionType(), type.ID)).Status);
            Assert.DoesNotContain(controller.GetFailureList(new StoreConnectionType()), item => item.ID == kiosk.ID);
            Assert.Equal(kiosk.Description, controller.Load(new StoreConnectionType(), kiosk.ID).Description);

            controller.Delete(new StoreConnectionType(), kiosk.ID, Setup.Login);
            Assert.Empty(controller.GetList(new StoreConnectionType(), type.ID));
            // History is newest first: the delete, then the creation, with nothing between.
            Assert.Equal(new[] { ActionType.Delete, ActionType.Create }, Setup.History("TicketStall", kiosk.ID).Select(item => item.ActionType).ToArray());
        }

        [Fact]
        public void TurnstileGroupIsSavedAndDeleted()
        {
            var group = new TurnstileGroup { Name = Setup.Unique("Проход "), FromPlaceID = Setup.Place(), ToPlaceID = Setup.Place() };
            var controller = new TurnstileGroupController();

            controller.Save(new StoreConnectionType(), group, Setup.Login);
            var loaded = controller.Load(new StoreConnectionType(), group.ID);
            Assert.Equal(new object[] { group.Name, group.ToPlaceID, null }, new object[] { loaded.Name, loaded.ToPlaceID, loaded.WindowGroupID });
            Assert.NotNull(loaded.FromPlaceName);
            Assert.Contains(controller.GetList(new StoreConnectionType()), item => item.ID == group.ID);

            controller.Delete(new StoreConnectionType(), group.ID, Setup.Login);
            // Loading a deleted ID throws instead of returning null.
            Assert.Throws<ArgumentException>(() => controller.Load(new StoreConnectionType(), group.ID));
            Assert.Equal(new[] { ActionType.Delete, ActionType.Create }, Setup.History("TurnstileGroup", group.ID).Select(item => item.ActionType).ToArray());
        }

        [Fact]
        public void TurnstileStatusFollowsItsMonitorAndDeviceIDIsUnique()
        {
            var group = new TurnstileGroup { Name = Setup.Unique("Проход "), FromPlaceID = Setup.Place(), ToPlaceID = Setup.Place() };
            new TurnstileGroupController().Save(new StoreConnectionType(), group, Setup.Login);
            // ID is the device identifier. Uid is the row key, and Load, Delete and the update
            // below use it.
            var turnstile = new Turnstile { ID = Setup.Unique("T"), Name = "Вход", TurnstileGroupID = group.ID, MonitorID = Setup.Unique("M"), ShowInFailureList = true };
            var controller = new TurnstileController();

            controller.Save(new StoreConnectionType(), turnstile, Setup.Login);
            var listed = Assert.Single(controller.GetList(new StoreConnectionType(), group.ID));
            // Only the monitor status depends on LastActivityMonitor; the device status values are
            // checked as saved.
            Assert.Equal(new object[] { TunrstileMonitorStatus.Inactive, 3, "Работает в штатном режиме" }, new object[] { listed.MonitorStatus, listed.StatusId, listed.Status });
            Assert.Contains(controller.GetFailureList(new StoreConnectionType()), item => item.ID == turnstile.ID);
            Assert.True(new CommonController().CheckEntitiesPresence(new StoreConnectionType()).TurnstileExist);

            Setup.Exec("UPDATE adm.Turnstile SET LastActivityMonitor = NOW() WHERE UID = @p0", turnstile.Uid);
            Assert.Equal(TunrstileMonitorStatus.Available, Assert.Single(controller.GetList(new StoreConnectionType(), group.ID)).MonitorStatus);
            Assert.DoesNotContain(controller.GetFailureList(new StoreConnectionType()), item => item.ID == turnstile.ID);

            var copy = new Turnstile { ID = turnstile.ID, TurnstileGroupID = group.ID, MonitorID = Setup.Unique("M") };
            // A second turnstile with an existing device ID is refused, and nothing is added.
            Assert.Throws<ArgumentException>(() => controller.Save(new StoreConnectionType(), copy, Setup.Login));
            Assert.Single(controller.GetList(new StoreConnectionType(), group.ID));

            Assert.True(controller.Load(new StoreConnectionType(), turnstile.Uid).ShowInFailureList);
            controller.Delete(new StoreConnectionType(), turnstile.Uid, Setup.Login);
            Assert.Empty(controller.GetList(new StoreConnectionType(), group.ID));
        }

        [Fact]
        public void InfomatGroupAndInfomatStatusFollowLastActivity()
        {
            var group = new InfomatGroup { Name = Setup.Unique("Инфоматы "), PlaceID = Setup.Place() };
            var groups = new InfomatGroupController();
            groups.Save(new StoreConnectionType(), group, Setup.Login);
            Assert.Contains(groups.GetList(new StoreConnectionType()), item => item.ID == group.ID && item.PlaceName != null);
            var infomat = new Infomat { Name = Setup.Unique("Инфомат "), InfomatGroupID = group.ID, Floor = 2 };
            var controller = new InfomatController();

            controller.Save(new StoreConnectionType(), infomat, Setup.Login);
            // An infomat with no activity yet is Failure.
            Assert.Equal(InfomatStatus.Failure, Assert.Single(controller.GetList(new StoreConnectionType(), group.ID)).Status);
            Assert.Contains(controller.GetFailureList(new StoreConnectionType()), item => item.ID == infomat.ID);
            Assert.True(new CommonController().CheckEntitiesPresence(new StoreConnectionType()).InfomatExist);

            Setup.Exec("UPDATE adm.Infomat SET LastActivity = NOW() WHERE ID = @p0", infomat.ID);
            Assert.Equal(InfomatStatus.Ok, Assert.Single(controller.GetList(new StoreConnectionType(), group.ID)).Status);
            var loaded = controller.Load(new StoreConnectionType(), infomat.ID);
            Assert.Equal(new object[] { infomat.Name, group.Name, 2 }, new object[] { loaded.Name, loaded.InfomatGroupName, loaded.Floor });

            controller.Delete(new StoreConnectionType(), infomat.ID, Setup.Login);
            // The infomat goes first, so the group is deleted with no infomats in it.
            groups.Delete(new StoreConnectionType(), group.ID, Setup.Login);
            Assert.Empty(controller.GetList(new StoreConnectionType(), group.ID));
            Assert.DoesNotContain(groups.GetList(new StoreConnectionType()), item => item.ID == group.ID);
        }
    }
}
