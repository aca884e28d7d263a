/*
 * Lists and edits sectors through the kernel SectorController, and uses PlaceController to fill
 * the place choices on the edit form. Edit on GET loads a sector, or a new one when no id is
 * given, and stores its serialized form in OldState before rendering. Edit on POST saves the
 * posted sector under the current login and shows the form again with any error. GetList and
 * GetItem return JSON to GET requests.
 */
using System;
using System.Diagnostics;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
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
    public class SectorController : Controller
    {
        #region Fields

        private readonly Ralbedor.Kernel.Admin.Controller.SectorController _controller;
        private readonly Ralbedor.Kernel.Admin.Controller.PlaceController _placeController;

        #endregion Fields

        #region Constructors

        public SectorController()
        {
            this._controller = new Ralbedor.Kernel.Admin.Controller.SectorController();
            this._placeController = new Ralbedor.Kernel.Admin.Controller.PlaceController();
        }

        #endregion Constructors
        /// <summary>
        /// Resolves the login the same way as the other admin controllers: the Ralbedor identity
        /// name, a StubPrincipal, or the CAS principal (null if absent).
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

        #region Public Methods
        // GET: Sector
        public ActionResult Index()
        {
            var list = this._controller.GetList(new StoreConnectionType(null));
            return View(list);
        }

        public JsonResult GetList()
        {
            var list = this._controller.GetList(new StoreConnectionType(null));
            return new JsonResult
            {
                Data = list,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        // GET: Sector/Edit/5
        public ActionResult Edit(int? id)
        {
            // A missing id means a new, empty sector.
            var sector = id.HasValue ?
                _controller.Load(new StoreConnectionType(null), id.Value) :
                new Sector();
            var serializer = new JavaScriptSerializer();
            // Records the sector as it was before editing. It is serialized before OldState is
            // assigned, so the snapshot holds OldState's earlier value, not itself.
            sector.OldState = serializer.Serialize(sector);
            this.ViewBag.Places = this._placeController.GetList(new StoreConnectionType(null));
            return View(sector);
        }

        // POST: Sector/Edit/5
        /// <summary>
        /// Сохранение модели ВЗ
        /// </summary>
        /// <param name="entity">ВЗ</param>
        /// <returns>представление по умолчанию</returns>
        [HttpPost]
        public ActionResult Edit(Sector entity)
        {
            // An invalid model is not saved; the view shows a resource message instead.
            if (ModelState.IsValid)
            {
                try
                {
                    // Save errors are caught, shown in ViewBag.ErrorMessage and traced, so the
                    // form comes back with the posted values instead of an error page.
                    this._controller.Save(new StoreConnectionType(null), entity, _userLogin);
                }
                catch (Exception ex)
                {
                    this.ViewBag.ErrorMessage = ex.Message;
                    Trace.TraceError("SectorController.Edit error: " + ex);
                }
            }
            else
            {
                this.ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
            }
            // There is no redirect after a successful save either. The same view is returned in
            // every case, so the places list is reloaded for it.
            this.ViewBag.Places = this._placeController.GetList(new StoreConnectionType(null));
            return View(entity);
        }
    
        public JsonResult GetItem(int id)
        {
            try
            {
                var item = _controller.Load(new StoreConnectionType(null), id);
                return new JsonResult { Data = item, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // A failed load returns an object with Message, not the sector, and GET requests
                // are still allowed.
                return new JsonResult { Data = new { Message = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }
        #endregion Public Methods
    }
}
