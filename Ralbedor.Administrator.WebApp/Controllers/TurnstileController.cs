/*
 * MVC controller for the turnstiles of one turnstile group: listing, editing, deleting, reading
 * state and reloading a device. Each action delegates to kernel-level turnstile and
 * turnstile-group controllers created in the constructor, and each call is passed a new
 * StoreConnectionType built from null. Actions that write data also pass the login resolved by
 * _userLogin. The JSON actions, except GetList, catch exceptions and return them as an "error"
 * property. Delete also stores its error message in TempData so that the next Index request can
 * display it.
 */
using System;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Administrator.WebApp.Formaters;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Monitor;
using Ralbedor.Kernel.Common.Monitor.SpeakProvider;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Filters;
using System.Configuration;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    [RalbedorAuthorize(Permissions = "Settings:Edit")]
    [ErrorHandling]
    [CasAuthorize(Permissions = "Settings:Edit")]
    public class TurnstileController : Controller
    {
        /// <summary>
        /// Fully qualified because the kernel class has the same name as this MVC controller.
        /// </summary>
        private Ralbedor.Kernel.Admin.Controller.TurnstileController _controller;
        private Ralbedor.Kernel.Admin.Controller.TurnstileGroupController _turnstileGroupController;

        public TurnstileController()
        {
            _controller = new Ralbedor.Kernel.Admin.Controller.TurnstileController();
            _turnstileGroupController = new Ralbedor.Kernel.Admin.Controller.TurnstileGroupController();
        }

        /// <summary>
        /// Resolves the login from the configured authentication provider. Ralbedor uses its own
        /// principal's identity name. Stub and CAS use the assertion's principal name. A null CAS
        /// principal yields null.
        /// </summary>
        private string _userLogin
        {
            get
            {
                if (Settings.AuthenticationProvider() == Kernel.Security.Implementation.AuthenticationProvider.Ralbedor)
                {
                    return Kernel.Security.RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
                }

                var principal = Settings.AuthenticationProvider() == Kernel.Security.Implementation.AuthenticationProvider.Stub
                                    ? new StubPrincipal()
                                    : DotNetCasClient.CasAuthentication.CurrentPrincipal;

                return principal != null ? principal.Assertion.PrincipalName : null;
            }
        }

        public ActionResult Index(int id)
        {
            var server = System.Configuration.ConfigurationManager.AppSettings.Get("ConsumerWebAppServer");

            // Appending the slash makes "server" and "server/" both produce
            // "server/Turnstiles/Display/".
            if (!server.EndsWith("/"))
            {
                server += "/";
            }
            ViewBag.MonitorPath = server + "Turnstiles/Display/";

            // Picks up the message that a failed Delete left in TempData; MVC normally discards a
            // TempData entry once it has been read.
            ViewBag.ErrorMessage = TempData["ErrorMessage"];
            ViewBag.GrouId = id;
            var turnstileGroup = _turnstileGroupController.Load(new StoreConnectionType(null), id);
            ViewBag.GroupName = turnstileGroup.Name;
            return View(_controller.GetList(new StoreConnectionType(null), id));
        }

        [HttpPost]
        public JsonResult Delete(int id)
        {
            try
            {
                _controller.Delete(new StoreConnectionType(null), id, _userLogin);
            }
            catch (Exception ex)
            {
                TempData["ErrorMessage"] = ex.Message;
                return new JsonResult { Data = new { error = ex.Message } };
            }

            return new JsonResult { Data = new { success = true } };
        }

        /// <summary>
        /// When uid is null, a blank turnstile already assigned to groupId is created. Otherwise
        /// the stored turnstile is loaded and its GetState snapshot is kept in OldState. If loading
        /// fails, the view receives a null model together with the error message.
        /// </summary>
        public ActionResult Edit(int? uid, int groupId)
        {
            Turnstile turnstile = null;

            if (uid != null)
            {
                try
                {
                    turnstile = _controller.Load(new StoreConnectionType(null), uid.Value);
                    turnstile.OldState = Ralbedor.Kernel.Admin.Controller.TurnstileController.GetState(turnstile);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = ex.Message;
                }
            }
            else
            {
                turnstile = new Turnstile { TurnstileGroupID = groupId };
            }
            // ViewBag does not survive between requests, so the group list is loaded again here
            // and in the POST action.
            ViewBag.TurnstileGroups = _turnstileGroupController.GetList(new StoreConnectionType(null));

            return View(turnstile);
        }

        [HttpPost]
        public ActionResult Edit([ModelBinder(typeof(EmptyStringModelBinder))] Turnstile turnstile)
        {
            // The posted turnstile is shown again in every case, including after a successful
            // save. A save exception is reported three ways: as the view's error text, as a
            // model-level error under the empty key, and as a trace entry.
            if (ModelState.IsValid)
            {
                try
                {
                    _controller.Save(new StoreConnectionType(null), turnstile, _userLogin);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = TurnstileTexts.SaveErrors;
                    this.ModelState.AddModelError("", ex.Message);
                    System.Diagnostics.Trace.TraceError("TurnstileController.Edit error: " + ex);
                }
            }
            else
            {
                ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
            }
            
            ViewBag.TurnstileGroups = _turnstileGroupController.GetList(new StoreConnectionType(null));
            return View(turnstile);
        }

        public JsonResult GetItem(int id)
        {
            try
            {
                var turnstile = _controller.Load(new StoreConnectionType(null), id);
                var itemState = Ralbedor.Kernel.Admin.Controller.TurnstileController.GetState(turnstile);
                // AllowGet is required because MVC's JsonResult refuses GET requests by default.
                return new JsonResult { Data = itemState, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                return new JsonResult { Data = new { error = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }

        [HttpPost]
        public JsonResult Reload(int uid)
        {
            try
            {
                // The turnstile is loaded only to get its IP and port for the SpeakingMonitor
                // handed to the reloader.
                var reloader = new AndroidForMinix();
                var turnstile = _controller.Load(new StoreConnectionType(null), uid);
                var monitor = new SpeakingMonitor{IPAdress = turnstile.IP, Port = turnstile.Port};
                reloader.Reload(monitor);
                // On success no Data is set, so the response has no error property; callers detect
                // failure by the presence of "error".
                return new JsonResult
                            {
                                JsonRequestBehavior = JsonRequestBehavior.AllowGet
                            };
            }
            catch (Exception ex)
            {
                return new JsonResult { Data = new { error = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }

        /// <summary>
        /// Unlike the other JSON actions, exceptions are not caught here, so any failure propagates
        /// out of the action.
        /// </summary>
        public JsonResult GetList(int id)
        {
            var result = _controller.GetList(new StoreConnectionType(null), id);
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }
    }
}
