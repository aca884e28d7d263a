/*
 * Tests for the admin web controllers, run in-process after Web.SignIn, with each controller
 * wrapped by Web.Controller and its actions called directly so their results and models can be
 * inspected. They cover the menu filtered by permissions, the failed-devices dashboard, editing a
 * setting and finding the change in history, and the refusal of setting actions to a user without
 * rights. InvokeByGet goes through the MVC action invoker instead, so action selection and filters
 * apply as they would for a request.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Controllers;
using Ralbedor.Administrator.WebApp.Models;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Tests.Admin;
using Xunit;

namespace Ralbedor.Tests.AdminWeb
{
    public class AdminTests
    {
        [Fact]
        public void MenuShowsPermittedItemsAndDashboardListsFailedDevices()
        {
            // INSERT IGNORE keeps a rerun from failing when menu item 37 already exists; the row
            // is deleted at the end of the test.
            Setup.Exec("INSERT IGNORE INTO adm.Menu (Id, ParentId, Url, Name, \"Order\", Permissions) VALUES (37, 3, 'Admin/ActionSettings', 'Значения настроек', 8, 'Settings')");
            Web.SignIn("admin", "admin");
            // Menu must yield a MenuModel, and FailureDevices must return a ViewResult whose model
            // lists the failed devices.
            var menu = Assert.IsType<MenuModel>(Web.Controller(new AdminController()).Menu().Model);
            var dashboard = Assert.IsType<FailureDevicesModel>(Assert.IsType<ViewResult>(Web.Controller(new AdminController()).FailureDevices()).Model);

            // Menu URLs are relative and are joined to the "/" prefix.
            Assert.Equal("/", menu.MenuItemsPrefix);
            Assert.Contains(menu.MenuItems, item => item.Url == "Admin/CommonSettings");
            Assert.Contains(menu.MenuItems, item => item.Url == "Admin/ActionSettings");
            // Both device lists are filled in as collections, not left null.
            Assert.NotNull(dashboard.TicketStalls);
            Assert.NotNull(dashboard.Monitors);

            // A new user from the sign-in tests has none of the permissions these two menu items
            // need, so neither may appear in that user's menu.
            var user = Security.SignInTests.NewUser("pass");
            Web.SignIn(user.Login, "pass");
            var userMenu = (MenuModel)Web.Controller(new AdminController()).Menu().Model;
            Assert.DoesNotContain(userMenu.MenuItems, item => item.Url == "Admin/CommonSettings" || item.Url == "Admin/ActionSettings");
            Setup.Exec("DELETE FROM adm.Menu WHERE Id = 37");
        }

        [Fact]
        public void SettingIsListedEditedAndItsChangeShownInHistory()
        {
            var key = Setup.Unique("Setting");
            // The setting row is inserted by SQL with value 10, so the edit made through the
            // controller is the change that history must show.
            Setup.Exec("INSERT INTO adm.Setting (\"Key\", Type, Value, Description) VALUES (@p0, 1, '10', 'Тест')", key);
            Web.SignIn("admin", "admin");
            var admin = Web.Controller(new AdminController());

            var list = Assert.IsType<ViewResult>(admin.CommonSettings());
            Assert.Equal("Index", list.ViewName);
            Assert.Contains((List<Setting>)list.Model, item => item.Name == key);
            // The GET overload of EditSetting loads the current value; the POST overload saves it
            // and redirects to the CommonSettings action.
            Assert.Equal("10", ((Setting)((ViewResult)admin.EditSetting(key)).Model).Value);
            Assert.Equal("CommonSettings", Assert.IsType<RedirectToRouteResult>(admin.EditSetting(new Setting { Name = key, Value = "20" })).RouteValues["action"]);
            Assert.Equal("20", admin.GetSettingValue(key).Data);

            var history = Web.Controller(new HistoryController());
            // Days = 1 must take in the change just made.
            var model = (HistoryViewModel)((ViewResult)history.Index(new HistoryViewModel { EntityName = "Setting", Filter = new HistoryFilterModel { Kind = FilterKind.ByDays, Days = 1 } })).Model;
            var change = model.Items.Single(item => item.EntityId == key);
            Assert.Equal("admin", change.Login);
            // The history entry holds the state before the change, with the old value 10;
            // GetNextState returns the state that followed it, with 20.
            Assert.Contains("\"Value\":\"10\"", change.EntityState);
            Assert.Contains("\"Value\":\"20\"", (string)history.GetNextState(change.Id, key, "Setting").Data);
        }

        [Fact]
        public void HistoryByPeriodIncludesItsLastDay()
        {
            var key = Setup.Unique("Setting");
            Setup.Exec("INSERT INTO adm.Setting (\"Key\", Type, Value, Description) VALUES (@p0, 1, '10', 'Тест')", key);
            Web.SignIn("admin", "admin");
            Web.Controller(new AdminController()).EditSetting(new Setting { Name = key, Value = "20" });

            // Start and End are both today's date at midnight; the change made later today must
            // still be found, so the end day counts in full.
            var period = new HistoryFilterModel { Kind = FilterKind.ByPeriod, Start = System.DateTime.Today, End = System.DateTime.Today };
            var model = (HistoryViewModel)((ViewResult)Web.Controller(new HistoryController()).GetHistoryByParam(new HistoryViewModel { EntityName = "Setting", Filter = period })).Model;

            Assert.Contains(model.Items, item => item.EntityId == key);
        }

        [Fact]
        public void UserWithoutSettingsEditIsRefused()
        {
            var user = Security.SignInTests.NewUser("pass");
            Web.SignIn(user.Login, "pass");
            var admin = Web.Controller(new AdminController());

            // InvokeAction returns true because the action was found and run through its filters;
            // the refusal shows only as a 401 status on the response.
            Assert.True(admin.ActionInvoker.InvokeAction(admin.ControllerContext, "CommonSettings"));

            Assert.Equal(401, HttpContext.Current.Response.StatusCode);
            // Each listed action is checked by running its AuthorizeAttribute filters by hand. An
            // action with no such attribute leaves Result null and fails the assertion, so each
            // must carry at least one.
            foreach (var action in new[] { typeof(AdminController).GetMethod("GetCommonSettings"), typeof(AdminController).GetMethod("EditSetting", new[] { typeof(Setting) }) })
            {
                // The descriptors are built by reflection so the filter sees the same action and
                // controller that a real request would give it.
                var context = new AuthorizationContext(admin.ControllerContext, new ReflectedActionDescriptor(action, action.Name, new ReflectedControllerDescriptor(typeof(AdminController))));
                // Passing true also includes attributes inherited from overridden base methods.
                foreach (IAuthorizationFilter filter in action.GetCustomAttributes(typeof(AuthorizeAttribute), true))
                    filter.OnAuthorization(context);
                Assert.IsType<HttpUnauthorizedResult>(context.Result);
            }
        }

        /// <summary>Действие, вызванное запросом GET; false — действия для GET нет</summary>
        internal static bool InvokeByGet(Controller controller, string action)
        {
            return controller.ActionInvoker.InvokeAction(controller.ControllerContext, action);
        }
    }
}
