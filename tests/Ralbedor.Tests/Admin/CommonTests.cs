using System;
using System.Linq;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Xunit;

namespace Ralbedor.Tests.Admin
{
    public class CommonTests
    {
        [Fact]
        public void SavedSettingIsListedAndItsOldValueAudited()
        {
            var key = Setup.Unique("Setting");
            // Type 1 is written raw; it reads back as SettingType.Int below.
            Setup.Exec("INSERT INTO adm.Setting (\"Key\", Type, Value, Description) VALUES (@p0, 1, '10', 'Тест')", key);
            var controller = new AdministratorController();

            controller.SaveSetting(new StoreConnectionType(), key, "20", Setup.Login);

            var setting = controller.GetSettings(new StoreConnectionType()).Single(item => item.Name == key);
            Assert.Equal("20", setting.Value);
            Assert.Equal(SettingType.Int, setting.SettingType);
            var entry = Setup.History("Setting", key).Single();
            Assert.Equal(ActionType.Update, entry.ActionType);
            Assert.Equal(Setup.Login, entry.Login);
            // The audit entry keeps the state before the change, so it holds the old value 10, not
            // 20.
            Assert.Contains("\"Value\":\"10\"", entry.EntityState);

            // Both saves share one connection and one transaction.
            using (var connection = new StoreConnectionType().CreateConnection())
            {
                connection.BeginTransaction();
                controller.SaveSetting(connection, key, "30", Setup.Login);
                controller.SaveSetting(connection, key, "40", Setup.Login);
                connection.CommitTransaction();
            }
            // The entry for the second save holds 30. That value exists only inside the
            // uncommitted transaction, so the old state must be read through the same connection.
            Assert.Contains(Setup.History("Setting", key), item => item.EntityState.Contains("\"Value\":\"30\""));
        }

        [Fact]
        public void NextStateOfHistoryEntryIsStateRecordedByFollowingChange()
        {
            var place = new Place { Name = Setup.Unique("Место "), SecurityRole = "Role" };
            var controller = new PlaceController();
            controller.Save(new StoreConnectionType(), place, Setup.Login);
            place.Name += " 2";
            controller.Save(new StoreConnectionType(), place, Setup.Login);
            place.Name += " 3";
            controller.Save(new StoreConnectionType(), place, Setup.Login);

            var common = new CommonController();
            // Other tests write Place history too, so the entries are narrowed to this place and
            // put in Id order.
            var entries = common.GetHistoryForPeriod(new StoreConnectionType(), "Place", DateTime.Now.AddHours(-1), null)
                .Where(item => item.EntityId == place.ID.ToString()).OrderBy(item => item.Id).ToList();
            Assert.Equal(new[] { ActionType.Create, ActionType.Update, ActionType.Update }, entries.Select(item => item.ActionType).ToArray());
            // A creation has no prior state.
            Assert.Null(entries[0].EntityState);
            // The next state of the first update is the old state kept by the following update.
            Assert.Equal(entries[2].EntityState, common.GetNextState(new StoreConnectionType(), entries[1].Id));
            // The latest change has no next state.
            Assert.Null(common.GetNextState(new StoreConnectionType(), entries[2].Id));
        }

        [Fact]
        public void SignInAndSignOutAreAudited()
        {
            var login = Setup.Unique("user");
            var controller = new CommonController();

            controller.AccountAction(new StoreConnectionType(), login, false);
            controller.AccountAction(new StoreConnectionType(), login, true);

            // The expected order fixes both the meaning of the flag and the order in which history
            // is returned.
            var actions = controller.GetHistory(new StoreConnectionType(), "Account", 1).Where(item => item.Login == login).Select(item => item.ActionType).ToArray();
            Assert.Equal(new[] { ActionType.Logout, ActionType.Login }, actions);
        }

        [Fact]
        public void MenuCarriesPagesWithTheirPermissions()
        {
            var menu = new CommonController().GetMenu(new StoreConnectionType());

            var users = menu.Single(item => item.Url == "Security/Users");
            Assert.Equal("SystemTools:Open", users.Permissions);
            // The page's parent is a group item without a Url.
            Assert.Contains(menu, item => item.Id == users.ParentId && item.Url == null);
        }
    }
}
