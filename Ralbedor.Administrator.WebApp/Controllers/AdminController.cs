/*
 * An ASP.NET MVC controller for the administration site. It works out the current user through one
 * of three authentication providers: Ralbedor, a stub principal, or the CAS principal. It builds a
 * menu filtered by that user's permissions, and shows and saves settings through the kernel
 * AdministratorController. It also lists devices in a failure state. Each data call opens with a
 * new StoreConnectionType, and no data is kept between requests except the settings controller
 * held for the controller's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Administrator.WebApp.Models;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Controller;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Kernel.Security.Model;
using Action = Ralbedor.Kernel.Security.Model.Action;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    /// <summary> Контроллер администрирования</summary>
    [ErrorHandling]
    public class AdminController : Controller
    {
        /// <summary>
        /// Created in the constructor; every settings read and save in this class goes through it.
        /// </summary>
        private readonly AdministratorController _controller;

        /// <summary>
        /// For the Ralbedor provider this is the identity name from RalbedorAuthenticationModule.
        /// For Stub it is a new StubPrincipal's name, and for any other provider the CAS
        /// principal's name, or null when there is no CAS principal. EditSetting passes it as the
        /// login of the user who made the change.
        /// </summary>
        private string _userLogin
        {
            get 
            {
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                    return RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;

                DotNetCasClient.Security.ICasPrincipal principal = Settings.AuthenticationProvider() == AuthenticationProvider.Stub ? new StubPrincipal() : DotNetCasClient.CasAuthentication.CurrentPrincipal;
                return principal != null ? principal.Assertion.PrincipalName : null;
            }
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        public AdminController()
        {
            _controller = new AdministratorController();
        }

        /// <summary>
        /// Runs after every action, so each rendered view gets a logoff link that matches the
        /// provider: StubLogout for Stub, Logout otherwise.
        /// </summary>
        protected override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Stub)
                ViewBag.LogoffUrl = Url.Action("StubLogout", "Account");
            else
                ViewBag.LogoffUrl = Url.Action("Logout", "Account");
        }

        /// <summary>
        /// Главная страница
        /// </summary>
        /// <returns></returns>
        [Authorize]
        public ActionResult Index()
        {
            // The home page just redirects, so the permission attributes on FailureDevices decide
            // who can open it.
            return RedirectToAction("FailureDevices");
        }

        /// <summary>
        /// Меню
        /// </summary>
        /// <returns>Представление меню</returns>
        public PartialViewResult Menu()
        {
            // The prefix comes from the application virtual path, and a trailing slash is added
            // below. For example, "/admin" becomes "/admin/", while the root "/" is left as it is.
            var model = new MenuModel
            {
                MenuItemsPrefix = System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath,
                MenuItems = new CommonController().GetMenu(new StoreConnectionType())
            };
            if (!model.MenuItemsPrefix.EndsWith("/"))
                model.MenuItemsPrefix += "/";
            // For Stub and Oib, permissions come from the principal's "Permissions" attribute and
            // are not loaded from the store.
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Stub || Settings.AuthenticationProvider() == AuthenticationProvider.Oib)
            {
                DotNetCasClient.Security.ICasPrincipal principal = Settings.AuthenticationProvider() == AuthenticationProvider.Stub ? new StubPrincipal() : DotNetCasClient.CasAuthentication.CurrentPrincipal;
                IList<string> userPermissions = principal.Assertion.Attributes["Permissions"];
                // The loop runs backwards so that RemoveAt does not shift items that have not been
                // checked yet.
                for (int i = model.MenuItems.Count - 1; i >= 0; i--)
                    if (!String.IsNullOrEmpty(model.MenuItems[i].Permissions))
                    {
                        // A menu item's Permissions string may list several codes separated by
                        // commas, semicolons or spaces. For example, "Settings; ProblemList"
                        // yields two codes, and the item is kept only if the user has all of them.
                        var menuItemPermissions = model.MenuItems[i].Permissions.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // Here a user permission matches a code only by starting with the code
                        // plus a colon. "Settings:Edit" satisfies "Settings", but a bare
                        // "Settings" in the attribute does not.
                        if (menuItemPermissions.Any(permission => !userPermissions.Any(item => item.StartsWith(permission + ":"))))
                            model.MenuItems.RemoveAt(i);
                    }
                // The display name is the first value of the EmployeeDisplayName attribute, or
                // null when that list is empty.
                ViewBag.UserName = principal.Assertion.Attributes["EmployeeDisplayName"].FirstOrDefault();
            }
            else
            {
                // Every provider other than Stub and Oib reaches this branch and loads the user
                // record by the request identity's login.
                User user = new UserController().LoadByLogin(new StoreConnectionType(), User.Identity.Name);
                var userPermissions = new List<string>();
                var moduleController = new ModuleController();
                //Загрузка полномочий
                foreach (Role role in user.Roles)
                {
                    // For each role, its module is loaded, and the module's actions assigned to
                    // that role become "SecurityItemCode:ActionCode" strings. For example,
                    // security item "Settings" with action "Edit" gives "Settings:Edit". Roles
                    // whose module is not found add nothing.
                    Module module = moduleController.Load(new StoreConnectionType(), role.ModuleId);
                    if (module != null)
                        userPermissions.AddRange(module.Actions.Where(item => item.Roles.Any(actionRole => actionRole.Id == role.Id)).Select(action => new { action, securityItem = module.SecurityItems.Find(item => item.Id == action.SecurityItemId) }).Select(a => a.securityItem.Code + ":" + a.action.Code));
                }
                //Сверка полномочий и меню
                for (int i = model.MenuItems.Count - 1; i >= 0; i--)
                    if (!String.IsNullOrEmpty(model.MenuItems[i].Permissions))
                    {
                        var menuItemPermissions = model.MenuItems[i].Permissions.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // Unlike the CAS branch, an exact match also counts here. An item is
                        // removed if any required code has no user permission that is equal to it
                        // or starts with it plus a colon.
                        if (menuItemPermissions.Any(permission => userPermissions.All(item => item != permission && !item.StartsWith(permission + ":"))))
                            model.MenuItems.RemoveAt(i);
                    }
                // The name is joined as last, first and middle name with single spaces, so a
                // missing part leaves a doubled or trailing space.
                ViewBag.UserName = user.LastName + " " + user.FirstName + " " + user.MiddleName;
            }
            return PartialView(model);
        }

        /// <summary>Показать настройки</summary>
        /// <returns></returns>
        [CasAuthorize(Permissions = "Settings:Edit")]
        [RalbedorAuthorize(Permissions = "Settings:Edit")]
        public ActionResult CommonSettings()
        {
            // Renders the Index view with the full list of settings as its model.
            var settings = _controller.GetSettings(new StoreConnectionType());

            return View("Index", settings);
        }

        /// <summary>
        /// Асинхронный доступ. 
        /// Получить список настроек
        /// </summary>
        /// <returns></returns>
        [CasAuthorize(Permissions = "Settings:Edit")]
        [RalbedorAuthorize(Permissions = "Settings:Edit")]
        public JsonResult GetCommonSettings()
        {
            var settings = _controller.GetSettings(new StoreConnectionType());

            return new JsonResult { Data = settings, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        public ActionResult ActionSettings()
        {
            // Renders the default view with no model.
            return View();
        }

        [CasAuthorize(Permissions = "Settings:Edit")]
        [RalbedorAuthorize(Permissions = "Settings:Edit")]
        public ActionResult EditSetting(string name)
        {
            // Looks up the setting by exact, case-sensitive name and returns 404 when none
            // matches.
            var setting = _controller.GetSettings(new StoreConnectionType()).Find(item => item.Name == name);
            if (setting == null)
                return HttpNotFound();

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Stores the JSON of the setting as it was loaded in OldState. Serialization happens
            // before the assignment, so the snapshot holds OldState's earlier value.
            setting.OldState = serializer.Serialize(setting);

            return View(setting);
        }

        /// <summary> Изменить настройку </summary>
        /// <param name="setting"> The setting. </param>
        [CasAuthorize(Permissions = "Settings:Edit")]
        [RalbedorAuthorize(Permissions = "Settings:Edit")]
        [HttpPost]
        public ActionResult EditSetting(Setting setting)
        {
            try
            {
                // Only the posted Name and Value, plus the current login, reach the save. Other
                // posted fields of the setting are not passed on.
                _controller.SaveSetting(new StoreConnectionType(), setting.Name, setting.Value, _userLogin);
            }
            catch (Exception exception)
            {
                // Logs under the "Admin.EditSetting" tag, then rethrows with the original stack.
                // The exception therefore still propagates out of the action, and no redirect
                // happens.
                Logger.Error("Admin.EditSetting", exception);
                throw;
            }
            return RedirectToAction("CommonSettings");
        }

        /// <summary>
        /// Получить значение настройки
        /// </summary>
        /// <returns></returns>
        [CasAuthorize(Permissions = "Settings:Edit")]
        [RalbedorAuthorize(Permissions = "Settings:Edit")]
        public JsonResult GetSettingValue(string name)
        {
            var setting = _controller.GetSettings(new StoreConnectionType()).Find(item => item.Name == name);

            // Unlike EditSetting, an unknown name gives a JSON null rather than a 404.
            return new JsonResult {Data = setting != null ? setting.Value : null, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        /// <summary>
        /// Список отказавших устройств
        /// </summary>
        /// <returns></returns>
        [RalbedorAuthorize(Permissions = "ProblemList:View")]
        [CasAuthorize(Permissions = "ProblemList:View")]
        public ActionResult FailureDevices()
        {
            // Failure lists for ticket stalls and monitors are always loaded. Turnstile and
            // infomat lists are loaded only when CheckEntitiesPresence reports that such devices
            // exist. Otherwise those properties keep their defaults and the matching Show flags
            // are false.
            var model = new FailureDevicesModel();
            model.TicketStalls = new Kernel.Admin.Controller.TicketStallController().GetFailureList(new StoreConnectionType());
            model.Monitors = new Kernel.Admin.Controller.MonitorController().GetFailureList(new StoreConnectionType());
            CheckEntitiesPresenceResult result = new CommonController().CheckEntitiesPresence(new StoreConnectionType());
            model.ShowTurnistles = result.TurnstileExist;
            model.ShowInfomats = result.InfomatExist;
            if (result.TurnstileExist)
                model.Turnstiles = new Kernel.Admin.Controller.TurnstileController().GetFailureList(new StoreConnectionType());
            if (result.InfomatExist)
                model.Infomats = new Kernel.Admin.Controller.InfomatController().GetFailureList(new StoreConnectionType());
            return View(model);
        }

        /// <summary>
        /// Получить список устройств в состоянии отказа
        /// </summary>
        /// <returns></returns>
        public JsonResult GetFailureDevices()
        {
            // Builds the same model as FailureDevices but returns it as JSON, allowed over GET,
            // for asynchronous refresh.
            var model = new FailureDevicesModel();
            model.TicketStalls = new Kernel.Admin.Controller.TicketStallController().GetFailureList(new StoreConnectionType());
            model.Monitors = new Kernel.Admin.Controller.MonitorController().GetFailureList(new StoreConnectionType());
            CheckEntitiesPresenceResult result = new CommonController().CheckEntitiesPresence(new StoreConnectionType());
            model.ShowTurnistles = result.TurnstileExist;
            model.ShowInfomats = result.InfomatExist;
            if (result.TurnstileExist)
                model.Turnstiles = new Kernel.Admin.Controller.TurnstileController().GetFailureList(new StoreConnectionType());
            if (result.InfomatExist)
                model.Infomats = new Kernel.Admin.Controller.InfomatController().GetFailureList(new StoreConnectionType());

            return new JsonResult { Data = model, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }
    }
}
