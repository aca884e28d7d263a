/*
 * Edits the per-place attribute set of monitor types. Both the CAS and the Ralbedor filters demand
 * Settings:Edit. Index and GetAttributes both render the Index view, with lists of places and
 * monitor types in ViewBag; GetAttributes also fills the model with the attributes of the chosen
 * type at the chosen place. SaveAttributes writes the attributes back under the current user's
 * login and reports a failure as JSON.
 */
using System;
using System.Diagnostics;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Administrator.WebApp.Models;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Kernel.Security.Implementation;
using DotNetCasClient;
using DotNetCasClient.Security;
using Ralbedor.Kernel.Security;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    [ErrorHandling]
	[CasAuthorize(Permissions = "Settings:Edit")]
	[RalbedorAuthorize(Permissions = "Settings:Edit")]
	public class MonitorTypeController : Controller
	{
        private Ralbedor.Kernel.Admin.Controller.PlaceController _placeController;
        private Ralbedor.Kernel.Admin.Controller.MonitorTypeController _controller;

		public MonitorTypeController()
		{
			this._controller = new Ralbedor.Kernel.Admin.Controller.MonitorTypeController();
            this._placeController = new Ralbedor.Kernel.Admin.Controller.PlaceController();
		}
        /// <summary>
        /// Finds the login according to the configured provider. Ralbedor uses the name on its
        /// module's identity, and Stub uses a StubPrincipal. Any other provider uses the CAS
        /// principal, giving null when there is none.
        /// </summary>
        private string _userLogin
        {
            get
            {
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                {
                    return RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
                }
                ICasPrincipal principal = Settings.AuthenticationProvider() == AuthenticationProvider.Stub
                    ? new StubPrincipal()
                    : CasAuthentication.CurrentPrincipal;
                return principal != null ? principal.Assertion.PrincipalName : null;
            }
        }
		/// <summary>
		/// Страница по умолчанию
		/// </summary>
		public ActionResult Index()
		{
            var model = new MonitorTypeViewModel();
            this.ViewBag.Places = this._placeController.GetList(new StoreConnectionType(null));
            this.ViewBag.MonitorTypes = this._controller.GetViews(new StoreConnectionType(null));
            return View(model);
		}

		[HttpPost]
		public ActionResult GetAttributes(int placeId, int monitorTypeId)
		{
			// The kernel call takes the type first and the place second, the reverse of this
			// action's parameter order.
			var model = new MonitorTypeViewModel
				{
					Attributes = _controller.GetAttributes(new StoreConnectionType(null), monitorTypeId, placeId),
					MonitorTypeId = monitorTypeId,
					PlaceId = placeId,
				};
            // The Index view needs both lists on every render, so they are loaded again here.
            this.ViewBag.Places = this._placeController.GetList(new StoreConnectionType(null));
            this.ViewBag.MonitorTypes = this._controller.GetViews(new StoreConnectionType(null));
			return View("Index", model);
		}

		public JsonResult SaveAttributes(MonitorTypeViewModel model)
		{
			try
			{
                _controller.SaveAttributes(new StoreConnectionType(null), model.MonitorTypeId, model.PlaceId, model.Attributes, _userLogin);
			}
			catch (Exception ex)
			{
				Trace.TraceError("MonitorTypeController.SaveAttributes error (login=" + _userLogin + "): " + ex);

				// A failure returns an object with Message, while success returns true, so callers
				// must check the shape of Data. Without AllowGet, MVC's JsonResult refuses GET
				// requests.
				return new JsonResult { Data = new {Message = ex.Message} };
			}
			return new JsonResult { Data = true };
		}
    }
}
