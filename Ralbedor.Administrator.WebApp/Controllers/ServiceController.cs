/*
 * Lets users with the Settings:Edit permission list, view and edit service records, handing every
 * data call to kernel admin controllers with a new StoreConnectionType each time. GET Edit either
 * loads an existing service and snapshots it into OldState, or builds a blank one. Both Edit
 * actions fill ViewBag with lookup lists for the form. POST Edit saves under the current user's
 * login and always shows the form again, with any errors. GetList and GetItem return JSON to GET
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    /// <summary>
    /// Both authorization filters get the same Settings:Edit permission string, so every action
    /// here needs it.
    /// </summary>
    [CasAuthorize(Permissions = "Settings:Edit")]
    [RalbedorAuthorize(Permissions = "Settings:Edit")]
    [ErrorHandling]
    public class ServiceController : Controller
    {
        #region Constructors

        /// <summary>
        /// ASP.NET MVC builds a new controller for each request by default, so these kernel
        /// controllers last for one request only.
        /// </summary>
        public ServiceController()
        {
            _controller = new Kernel.Admin.Controller.ServiceController();
            _ticketStallActionController = new Kernel.Admin.Controller.TicketStallActionController();
            _placeController = new Kernel.Admin.Controller.PlaceController();
            _windowGroupController = new Kernel.Admin.Controller.WindowGroupController();
            _queueController = new Kernel.Admin.Controller.QueueController();
        }
        #endregion

        #region "Поля"
        private string _userLogin
        {
            get
            {
                // Chooses the login by the configured provider: the Ralbedor principal's name,
                // then the stub principal's assertion name, then the CAS principal's name. It
                // yields null when the provider is CAS-like but no CAS principal is set.
                return Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor ?
                                                                                             Kernel.Security.RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name :
                                                                                                 Settings.AuthenticationProvider() == AuthenticationProvider.Stub && new StubPrincipal() != null ? new StubPrincipal().Assertion.PrincipalName :
                                                                                                     DotNetCasClient.CasAuthentication.CurrentPrincipal != null ? DotNetCasClient.CasAuthentication.CurrentPrincipal.Assertion.PrincipalName : null;
            }
        }
        private Ralbedor.Kernel.Admin.Controller.ServiceController _controller;
        private Kernel.Admin.Controller.TicketStallActionController _ticketStallActionController;
        private Kernel.Admin.Controller.PlaceController _placeController;
        private Kernel.Admin.Controller.WindowGroupController _windowGroupController;
        private Kernel.Admin.Controller.QueueController _queueController;
        #endregion

        #region Actions
        public ActionResult Index()
        {
            return View(_controller.GetList(new StoreConnectionType()));
        }

        public JsonResult GetList()
        {
            var list = _controller.GetList(new StoreConnectionType());
            return new JsonResult
            {
                Data = list,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        public ActionResult Edit(int? id)
        {
            Service service;
            if (id.HasValue)
            {
                service = _controller.Load(new StoreConnectionType(), id.Value);
                // The service is serialized to JSON before OldState is assigned. The snapshot
                // therefore holds the values as loaded, taken before the form changes anything.
                System.Web.Script.Serialization.JavaScriptSerializer scriptSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                service.OldState = scriptSerializer.Serialize(service);
            }
            else
            {
                // A new service gets an empty route list instead of null, and a default travel
                // time of 5.
                service = new Service() { Route = new List<ServiceRouteItem>(), TravelTime = 5 };
            }
            // The view draws these lookup lists. ViewBag does not carry over between requests, so
            // the POST action has to fill them again.
            ViewBag.TicketStallActions = _ticketStallActionController.GetList(new StoreConnectionType());
            ViewBag.Places = _placeController.GetList(new StoreConnectionType());
            ViewBag.WindowGroups = _windowGroupController.GetList(new StoreConnectionType());
            ViewBag.Queues = _queueController.GetList(new StoreConnectionType());
            // Route types depend on the service id, which is null here for a new service.
            ViewBag.RouteTypes = _controller.GetRouteTypes(new StoreConnectionType(), id);
            return View(service);
        }

        [HttpPost]
        public ActionResult Edit(Service service)
        {
            if (ModelState.IsValid)
            {

                try
                {
                    // The save runs under the login from _userLogin. Whether it succeeds or not,
                    // the same edit view is returned below.
                    _controller.Save(new StoreConnectionType(), service, _userLogin);
                }
                catch (Exception e)
                {
                    // A failure is shown three ways: a general message, a model error with the
                    // exception text, and entries in both the logger and the trace.
                    ViewBag.ErrorMessage = ServiceTexts.SaveErrors;
                    Logger.Error("ServiceController.Edit(Service service) error: " + e.Message, e);
                    ModelState.AddModelError("", e.Message);
                    System.Diagnostics.Trace.TraceError("MonitorController.Edit error: " + e);
                }
            }
            else
            {
                // When the model is not valid, nothing is saved and only the general message is
                // set.
                ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
            }
            ViewBag.TicketStallActions = _ticketStallActionController.GetList(new StoreConnectionType());
            ViewBag.Places = _placeController.GetList(new StoreConnectionType());
            ViewBag.WindowGroups = _windowGroupController.GetList(new StoreConnectionType());
            ViewBag.Queues = _queueController.GetList(new StoreConnectionType());
            // For a new service that failed to save, service.ID is whatever the model binder set.
            ViewBag.RouteTypes = _controller.GetRouteTypes(new StoreConnectionType(), service.ID);
            return View(service);
        }

        public JsonResult GetItem(int id)
        {

            try
            {
                var item = _controller.Load(new StoreConnectionType(), id);
                return new JsonResult { Data = item, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception exception)
            {
                // A failed load still returns JSON with the default status 200. Callers must look
                // for the Message property to tell an error from an item.
                return new JsonResult { Data = new { exception.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }
        #endregion

    }
}
