using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Xunit;

namespace Ralbedor.Tests.Admin
{
    public class PlaceSectorTests
    {
        [Fact]
        public void PlaceIsSavedReorderedAndDeleted()
        {
            var controller = new PlaceController();
            // Setup.Unique names keep rows from colliding with other tests on the shared database.
            var place = new Place { Name = Setup.Unique("Место "), MaxPeople = 40, SecurityRole = "Role" };

            controller.Save(new StoreConnectionType(), place, Setup.Login);
            var loaded = controller.Load(new StoreConnectionType(), place.ID.Value);
            Assert.Equal(place.Name, loaded.Name);
            Assert.Equal(40, loaded.MaxPeople);
            Assert.Contains(controller.GetList(new StoreConnectionType()), item => item.ID == place.ID);

            loaded.Order = 1000;
            // Only the places passed in get their Order written; the change is audited as an
            // Update.
            controller.SaveChangedOrder(new StoreConnectionType(), new List<Place> { loaded }, Setup.Login);
            Assert.Equal(1000, controller.Load(new StoreConnectionType(), place.ID.Value).Order);

            controller.Delete(new StoreConnectionType(), place.ID.Value, Setup.Login);
            // Loading a deleted place throws ArgumentException.
            Assert.Throws<ArgumentException>(() => controller.Load(new StoreConnectionType(), place.ID.Value));
            // History is newest first: delete, order change, creation.
            Assert.Equal(new[] { ActionType.Delete, ActionType.Update, ActionType.Create }, Setup.History("Place", place.ID).Select(item => item.ActionType).ToArray());
        }

        [Fact]
        public void PlaceWithoutNameIsRefusedAndNotSaved()
        {
            var role = Setup.Unique("Role");
            // A place without a name is refused before any row is written. The unique role lets
            // the check below find any stray row.
            var error = Assert.Throws<ApplicationException>(() => new PlaceController().Save(new StoreConnectionType(), new Place { SecurityRole = role }, Setup.Login));

            Assert.Equal("Наименование должно быть заполнено.", error.Message);
            Assert.DoesNotContain(new PlaceController().GetList(new StoreConnectionType()), item => item.SecurityRole == role);
        }

        [Fact]
        public void SectorIsListedByItsPlace()
        {
            var placeID = Setup.Place();
            var sector = Setup.Sector(placeID);

            var loaded = new SectorController().Load(new StoreConnectionType(), sector.ID.Value);

            Assert.Equal(sector.FullName, loaded.FullName);
            Assert.Equal(placeID, loaded.PlaceID);
            Assert.NotNull(loaded.PlaceName);
            // A new place holds only this one sector.
            Assert.Equal(new[] { sector.ID }, new SectorController().GetPlaceSectors(new StoreConnectionType(), placeID).Select(item => item.ID));
            Assert.Contains(new SectorController().GetList(new StoreConnectionType()), item => item.ID == sector.ID);
        }

        [Fact]
        public void SectorSaveAuditsOnlyChangesWithOldState()
        {
            var sector = Setup.Sector(Setup.Place());
            var controller = new SectorController();
            var loaded = controller.Load(new StoreConnectionType(), sector.ID.Value);

            // Saving an unchanged sector adds no entry, so only the entry already there remains.
            controller.Save(new StoreConnectionType(), loaded, Setup.Login);
            Assert.Single(Setup.History("Sector", sector.ID));

            loaded.LastName = "2";
            controller.Save(new StoreConnectionType(), loaded, Setup.Login);
            var update = Setup.History("Sector", sector.ID).First();
            Assert.Equal(ActionType.Update, update.ActionType);
            // The update keeps the old LastName, the "1" given by Setup.Sector.
            Assert.Contains("\"LastName\":\"1\"", update.EntityState);
        }
    }
}
