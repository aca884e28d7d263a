/*
 * Serves the security administration pages: listing and editing modules, and listing, creating,
 * editing, password-changing, deactivating, reactivating and deleting users. Each action builds a
 * new StoreConnectionType(null) and hands it to the kernel ModuleController, UserController or
 * RoleController, which do the persistence. Form posts re-render the same view with the submitted
 * model, and failures are reported through ModelState and ViewBag.ErrorMessage. JSON actions
 * report outcomes as SuccessResult or FailureResult objects. Most writes are stamped with the
 * current login from _userLogin; DeleteUser is the exception and passes none.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Kernel.Security.Model;
using Ralbedor.Kernel.Security.Controller;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Kernel.Common;

using DotNetCasClient;
using DotNetCasClient.Security;

using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    /// <summary>
    /// The class carries both the Ralbedor and the CAS authorize filters with the same permission,
    /// so a request must pass each of them before any action runs.
    /// </summary>
    [RalbedorAuthorize(Permissions = "SystemTools:Open")]
    [CasAuthorize(Permissions = "SystemTools:Open")]
    [Ralbedor.Kernel.Common.Trace.ErrorHandling]
    public class SecurityController : Controller
    {
        private Ralbedor.Kernel.Security.Controller.ModuleController _moduleController;
        private Ralbedor.Kernel.Security.Controller.UserController _userController;

        public SecurityController()
        {
            _moduleController = new Ralbedor.Kernel.Security.Controller.ModuleController();
            _userController = new Ralbedor.Kernel.Security.Controller.UserController();
        }

        /// <summary>
        /// Resolves who is acting. Under the Ralbedor provider it reads the Ralbedor principal's
        /// identity name. Under Stub it uses a StubPrincipal, and otherwise the CAS current
        /// principal. It yields null when there is no CAS principal.
        /// </summary>
        private string _userLogin
        {
            get
            {
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                {
                    return Ralbedor.Kernel.Security.RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
                }
                else
                {
                    ICasPrincipal principal = Settings.AuthenticationProvider() == AuthenticationProvider.Stub ? new StubPrincipal() : CasAuthentication.CurrentPrincipal;

                    return principal != null ? principal.Assertion.PrincipalName : null;
                }   
            }
        }

        public ActionResult Modules()
        {
            List<Module> list = _moduleController.GetList(new StoreConnectionType(null));

            return View(list);
        }

        /// <summary>
        /// AllowGet is set because a plain JsonResult rejects GET requests by default, and this
        /// list is fetched with GET.
        /// </summary>
        public JsonResult GetModuleList()
        {
            List<Module> list = _moduleController.GetList(new StoreConnectionType(null));

            return new JsonResult { Data = list, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        public ActionResult EditModule(int id)
        {
            Module module = _moduleController.Load(new StoreConnectionType(null), id);

            return View(module);
        }

        [HttpPost]
        public ActionResult EditModule(Module module)
        {
            if (ModelState.IsValid)
            {
                _moduleController.Save(new StoreConnectionType(null), module, _userLogin);
            }
            else
            {
                ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
            }

            return View(module);
        }

        public ActionResult Users()
        {
            List<User> list = _userController.GetList(new StoreConnectionType(null));

            // The view receives the login only under the Ralbedor provider and an empty string for
            // every other provider.
            ViewBag.RalbedorUser = Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor ? _userLogin : string.Empty;
            
            return View(list);
        }

        public JsonResult GetUserList()
        {
            List<User> list = _userController.GetList(new StoreConnectionType(null));

            return new JsonResult { Data = list, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        public ActionResult EditUser(int? id)
        {
            // A missing id means a new user; Roles starts as an empty list so the view can iterate
            // it without a null check.
            User user = id.HasValue ? _userController.Load(new StoreConnectionType(null), id.Value) : new User { Roles = new List<Role>()};

            // Loaded on every render, including after a post, because the view needs the role list
            // each time it is drawn.
            ViewBag.Roles = new RoleController().GetListWithActions(new StoreConnectionType(null));

            return View(user);
        }

        [HttpPost]
        public ActionResult EditUser(User user)
        {
            // A password is required only when creating (Id is 0); an existing user may post an
            // empty password. The error is added only if the model was otherwise valid, and the
            // check below then turns false.
            if (ModelState.IsValid && user.Id == 0 && string.IsNullOrEmpty(user.Password))
            {
                ModelState.AddModelError("Password", Ralbedor.Administrator.WebApp.Resources.SecurityTexts.PasswordCannotBeEmpty);
            }            
            
            if (ModelState.IsValid)
            {
                _userController.Save(new StoreConnectionType(null), user, _userLogin);
            }
            else
            {
                ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
            }

            ViewBag.Roles = new RoleController().GetListWithActions(new StoreConnectionType(null));

            return View(user);
        }

        public ActionResult ChangePassword(int id)
        {
            User user = _userController.Load(new StoreConnectionType(null), id);

            return View(user);
        }

        [HttpPost]
        public ActionResult ChangePassword(User model)
        {
            // Unlike EditUser, an empty password is rejected here for every user. On failure only
            // ModelState errors reach the view, with no ViewBag message.
            if (string.IsNullOrEmpty(model.Password))
            {
                ModelState.AddModelError("Password", Ralbedor.Administrator.WebApp.Resources.SecurityTexts.PasswordCannotBeEmpty);
            }
            
            if (ModelState.IsValid)
            {
                _userController.ChangePassword(new StoreConnectionType(null), model.Id, model.Password, false, _userLogin);
            }

            return View(model);
        }

        [HttpPost]
        public JsonResult DeactivateUser(int id)
        {
            // Any exception from the kernel is logged through Trace and returned as a
            // FailureResult with its message, so the client always receives JSON instead of an
            // error page.
            try
            {
                _userController.DeactivateUser(new StoreConnectionType(null), id, _userLogin);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("SecurityController.DeactivateUser error: " + ex);

                return new JsonResult { Data = new FailureResult<string>(ex.Message) };
            }

            return new JsonResult { Data = new SuccessResult<bool>(true) };
        }

        [HttpPost]
        public JsonResult ReactivateUser(int id)
        {
            try
            {
                _userController.ReactivateUser(new StoreConnectionType(null), id, _userLogin);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("SecurityController.ReactivateUser error: " + ex);

                return new JsonResult { Data = new FailureResult<string>(ex.Message) };
            }

            return new JsonResult { Data = new SuccessResult<bool>(true) };
        }

        [HttpPost]
        public JsonResult DeleteUser(int id)
        {
            try
            {
                // No login is passed here, unlike deactivate and reactivate.
                _userController.Delete(new StoreConnectionType(null), id);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("SecurityController.DeleteUser error: " + ex);

                return new JsonResult { Data = new FailureResult<string>(ex.Message) };
            }

            return new JsonResult { Data = new SuccessResult<bool>(true) };
        }
    }
}
