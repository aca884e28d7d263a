/*
 * An MVC controller that lists, edits and deletes turnstile groups and serves them as JSON. Each
 * action hands the work to the kernel-level controllers and passes a new StoreConnectionType on
 * every call. The edit form loads the group, keeps a serialized snapshot of it in OldState, and
 * saves it under the current user's login. Both edit actions refill ViewBag with places and window
 * groups for the view. Failures come back as a JSON error object or a ViewBag message rather than
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using DotNetCasClient;
using DotNetCasClient.Security;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Filters;
using System.Diagnostics;
using System.Web.Script.Serialization;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    /// <summary>
    /// Two authorization filters guard every action, and both ask for the same Settings:Edit
    /// permission.
    /// </summary>
    [ErrorHandling]
    [RalbedorAuthorize(Permissions = "Settings:Edit")]
    [Filters.CasAuthorize(Permissions = "Settings:Edit")]
    public class TurnstileGroupController : Controller
    {
        /// <summary>
        /// This kernel controller has the same simple name as this class, so it is fully qualified
        /// here.
        /// </summary>
        private Kernel.Admin.Controller.TurnstileGroupController _controller;
        private Kernel.Admin.Controller.PlaceController _placeController;
        private WindowGroupController _windowGroupController;
        public TurnstileGroupController()
        {
            _controller = new Kernel.Admin.Controller.TurnstileGroupController();
            _placeController = new Kernel.Admin.Controller.PlaceController();
            _windowGroupController = new WindowGroupController();
        }

        /// <summary>
        /// Gets the login from the configured provider. Ralbedor uses its module's principal name.
        /// Stub builds a new StubPrincipal. Any other provider uses the CAS principal, and the
        /// result is null when there is none.
        /// </summary>
        private string _userLogin
        {
            get
            {
                if (Settings.AuthenticationProvider() == Kernel.Security.Implementation.AuthenticationProvider.Ralbedor)
                {
                    return RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
                }
                ICasPrincipal principal = Settings.AuthenticationProvider() == Kernel.Security.Implementation.AuthenticationProvider.Stub ? new StubPrincipal()
                                                                                                                                                   : CasAuthentication.CurrentPrincipal;
                return principal != null ? principal.Assertion.PrincipalName : null;
            }
        } 

        public ActionResult Index()
        {
            return View(_controller.GetList(new StoreConnectionType()));
        }

        [HttpPost]
        public JsonResult Delete(int id)
        {
            try
            {
                // The current login goes with the delete. A failure returns { error = message },
                // so the client must check for both error and isSuccess.
                _controller.Delete(new StoreConnectionType(), id, _userLogin);
            }
            catch (Exception ex)
            {
                return new JsonResult { Data = new { error = ex.Message } };
            }
            return new JsonResult { Data = new { isSuccess = true } };
        }

        public ActionResult Edit(int? id)
        {
            TurnstileGroup turnstileGroup = null;
            if (id.HasValue)
            {
                try
                {
                    turnstileGroup = _controller.Load(new StoreConnectionType(), id.Value);
                    // The snapshot is taken right after Load, so it holds the stored state before
                    // any edit. It is kept on the model that goes to the view.
                    turnstileGroup.OldState = new JavaScriptSerializer().Serialize(turnstileGroup);
                }
                catch (Exception ex)
                {
                    // If the load fails, turnstileGroup stays null, and the view gets a null model
                    // along with this message.
                    ViewBag.ErrorMessage = ex.Message;
                }
            }    
           else
            {
                turnstileGroup = new TurnstileGroup();
            }
            // The lookup lists are filled after either branch, so the form's dropdowns have data
            // even when the load failed.
            ViewBag.Places = _placeController.GetList(new StoreConnectionType());
            ViewBag.WindowGroups = _windowGroupController.GetList(new StoreConnectionType());
            return View(turnstileGroup);
        }

        [HttpPost]
        public ActionResult Edit(TurnstileGroup turnstileGroup)
        {
            // An invalid model skips Save and shows only the generic message.
            if (ModelState.IsValid)
            {
                try
                {
                    _controller.Save(new StoreConnectionType(), turnstileGroup, _userLogin);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = TurnstileGroupTexts.SaveErrors;
                    // The empty key makes this a model-level error, not one tied to a field.
                    ModelState.AddModelError("", ex.Message);
                    Trace.TraceError("TurnstileGroupController.Edit error: " + ex);
                }
            }
            else
            {
                ViewBag.ErrorMessage = Resources.Messages.SaveEntityModelErrorMessage;
            }
            // ViewBag does not last across requests, so the lists are loaded again before the form
            // is shown.
            ViewBag.Places = _placeController.GetList(new StoreConnectionType());
            ViewBag.WindowGroups = _windowGroupController.GetList(new StoreConnectionType());
            return View(turnstileGroup);
        }

        public JsonResult GetItem(int id)
        {
            try
            {
                TurnstileGroup turnstileGroup = _controller.Load(new StoreConnectionType(), id);
                // AllowGet is needed because JsonResult refuses GET requests by default.
                return new JsonResult { Data = turnstileGroup, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                return new JsonResult { Data = new { error = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }

        public JsonResult GetList()
        {
            // Unlike GetItem, this action does not catch exceptions from GetList.
            List<TurnstileGroup> list = _controller.GetList(new StoreConnectionType());
            return new JsonResult { Data = list, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }
    }
}
