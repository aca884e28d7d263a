/*
 * Serves the admin pages and JSON endpoints for infomat groups: a list, an edit form, save, delete
 * and a JSON lookup. The group work is handed to the kernel admin InfomatGroupController, and the
 * kernel PlaceController supplies the list of places for the edit form. Failures reach the user
 * through ViewBag.ErrorMessage in the HTML actions and as an object with an Error message in the
 * JSON actions. Saves and deletes record the login that _userLogin resolves. Before an existing
 * group is edited, its loaded state is captured as JSON in OldState.
 */
using System;
using System.Diagnostics;
using System.Web.Mvc;

using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Filters;
using System.Web.Script.Serialization;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    [CasAuthorize(Permissions = "Settings:Edit")]
    [RalbedorAuthorize(Permissions = "Settings:Edit")]
    [ErrorHandling]
    public class InfomatGroupController : Controller
    {
        private Kernel.Admin.Controller.InfomatGroupController _controller;
        private Kernel.Admin.Controller.PlaceController _placeController;

        /// <summary>
        /// Resolves the login the same way as the infomat controller: the Ralbedor identity name,
        /// the principal name of a new StubPrincipal, or the CAS principal's name. The result is
        /// null when no CAS principal is present.
        /// </summary>
        private string _userLogin
        {
            get
            {
                if (Settings.AuthenticationProvider() == Kernel.Security.Implementation.AuthenticationProvider.Ralbedor)
                {
                    return Kernel.Security.RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
                }
                var user = Settings.AuthenticationProvider() == Kernel.Security.Implementation.AuthenticationProvider.Stub ? new StubPrincipal() : DotNetCasClient.CasAuthentication.CurrentPrincipal;
                return user != null ? user.Assertion.PrincipalName : null;
            }
        }

        /// <summary>
        /// Each controller instance gets its own pair of kernel controllers, and MVC by default
        /// creates a controller instance per request.
        /// </summary>
        public InfomatGroupController()
        {
            _placeController = new Kernel.Admin.Controller.PlaceController();
            _controller = new Kernel.Admin.Controller.InfomatGroupController();
        }

        /// <summary>
        ///     Список групп инфоматов
        /// </summary>
        public ActionResult Index()
        {
            return View(_controller.GetList(new StoreConnectionType()));
        }

        /// <summary>
        ///     Редактирование группы инфоматов
        /// </summary>
        /// <param name="id">Идентификатор группы инфоматов</param>
        public ActionResult Edit(int? id)
        {
            InfomatGroup infomatGroup = null;
            if (id.HasValue)
            {
                try
                {
                    infomatGroup = _controller.Load(new StoreConnectionType(), id.Value);
                    // The JavaScriptSerializer snapshot is taken right after loading and before
                    // any edits, so OldState holds the stored values as JSON. If serialization
                    // fails, the loaded group is still the model and the error message is shown.
                    infomatGroup.OldState = new JavaScriptSerializer().Serialize(infomatGroup);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = ex.Message;
                }
            }
            else
            {
                infomatGroup = new InfomatGroup();
            }

            // Places are reloaded on every render, including after a POST, because both Edit
            // actions return this view.
            ViewBag.Places = _placeController.GetList(new StoreConnectionType());
            return View(infomatGroup);
        }

        /// <summary>
        ///     Редактирование группы инфоматов
        /// </summary>
        /// <param name="infomatGroup">Группа инфоматов</param>
        [HttpPost]
        public ActionResult Edit(InfomatGroup infomatGroup)
        {
            // Invalid input skips the save and shows the generic message. A failed save both shows
            // the exception message and traces the full exception. The posted group is rendered
            // again in every case, with no redirect after a successful save.
            if (ModelState.IsValid)
            {
                try
                {
                    _controller.Save(new StoreConnectionType(), infomatGroup, _userLogin);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = ex.Message;
                    Trace.TraceError(ex.ToString());
                }
            }
            else
            {
                ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
            }
            ViewBag.Places = _placeController.GetList(new StoreConnectionType());
            return View(infomatGroup);
        }
        /// <summary>
        ///     Удаление группы инфоматов
        /// </summary>
        /// <param name="id">Идентификатор группы инфоматов</param>
        [HttpPost]
        public JsonResult Delete(int id)
        {
            // Errors come back as a JSON object with an Error field rather than as a failing
            // status, so callers must inspect the payload.
            try
            {
                _controller.Delete(new StoreConnectionType(), id, _userLogin);
            }
            catch (Exception exception)
            {
                return new JsonResult
                {
                    Data = new { Error = exception.Message }
                };
            }
            return new JsonResult
            {
                Data = new { Success = true }
            };
        }

        /// <summary>
        ///     Получение группы инфоматов
        /// </summary>
        /// <param name="id">Идентификатор группы инфоматов</param>
        public JsonResult GetItem(int id)
        {
            try
            {
                // Returns the loaded group entity itself, not a derived state. AllowGet is set on
                // both branches, so GET callers also receive the error payload.
                var group = _controller.Load(new StoreConnectionType(), id);
                return new JsonResult
                {
                    Data = group,
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception exception)
            {
                return new JsonResult
                {
                    Data = new { Error = exception.Message },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
        }
    }
}
