/*
 * Serves the admin pages and JSON endpoints for the infomats of one group. Listing, loading,
 * saving and deleting are handed to the kernel admin InfomatController and InfomatGroupController,
 * which the constructor creates and keeps in fields. The HTML actions put failures into
 * ViewBag.ErrorMessage, and the JSON actions return either the data or an object with an Error
 * message. Saves and deletes record the login that _userLogin resolves from the configured
 * authentication provider. For an existing infomat, the GET Edit stores its prior state in
 * OldState before the form is shown.
 */
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Filters;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Web.Mvc;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    [CasAuthorize(Permissions = "Settings:Edit")]
    [RalbedorAuthorize(Permissions = "Settings:Edit")]
    [ErrorHandling]
    public class InfomatController : Controller
    {
        private Kernel.Admin.Controller.InfomatController _controller;
        private Kernel.Admin.Controller.InfomatGroupController _infomatGroupController;

        /// <summary>
        /// Resolves the acting user's login from the configured provider: the Ralbedor provider
        /// gives its current identity name, the Stub provider uses a new StubPrincipal, and any
        /// other provider uses the CAS current principal. A null CAS principal yields a null login,
        /// which is passed unchanged to Save and Delete.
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

        public InfomatController()
        {
            _controller = new Kernel.Admin.Controller.InfomatController();
            _infomatGroupController = new Kernel.Admin.Controller.InfomatGroupController();
        }

        /// <summary>
        /// Список инфоматов
        /// </summary>
        /// <param name="id">Идентификатор группы инфоматов</param>
        public ActionResult Index(int id)
        {
            // The ConsumerWebAppServer app setting must be present here. A slash is appended only
            // when it is missing, so a value 'srv' gives the ticket path 'srv/Infomat/Infomat/',
            // and a value 'srv/' is not doubled.
            var host = ConfigurationManager.AppSettings.Get("ConsumerWebAppServer");
            if (!host.EndsWith("/"))
            {
                host += "/";
            }

            ViewBag.TicketStallPath = host + "Infomat/Infomat/"; //Страница вывода талонов

            ViewBag.GrouId = id;
            //Передача в заголовок имени группы
            InfomatGroup group = null;
            // A failed group lookup is only traced, not rethrown, so the infomat list still
            // renders, with an empty group name in the header.
            try
            {
                group = new Kernel.Admin.Controller.InfomatGroupController().Load(new StoreConnectionType(), id);
            }
            catch (Exception ex)
            {
                Trace.TraceError("InfomatController.Index: Ошибка при получении группы инфоматов с id=" + id + ": " + ex);
            }

            ViewBag.InfomatGroupName = group == null ? "" : group.Name;

            return View(_controller.GetList(new StoreConnectionType(), id));
        }
        /// <summary>
        /// Список инфоматов группы
        /// </summary>
        /// <param name="groupId">Идентификатор группы инфоматов</param>
        public JsonResult GetList(int groupId)
        {
            var list = _controller.GetList(new StoreConnectionType(), groupId);
            // AllowGet is needed because MVC's JsonResult refuses GET requests by default, and
            // this action accepts GET.
            return new JsonResult { Data = list, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        /// <summary>
        /// Редактирование инфомата
        /// </summary>
        /// <param name="id">Идентификатор инфомата</param>
        public ActionResult Edit(int? id)
        {
            Infomat infomat = null;
            if (id.HasValue)
            {
                // Any exception from Load or GetState is shown in the form instead of propagating.
                // If Load itself fails, the view receives a null model.
                try
                {
                    infomat = _controller.Load(new StoreConnectionType(), id.Value);
                    infomat.OldState = Kernel.Admin.Controller.InfomatController.GetState(infomat);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = ex.Message;
                }
            }
            else
            {
                // Without an id the form creates a new infomat, so an empty instance is rendered.
                infomat = new Infomat();
            }
            // ViewBag.Groups is filled on both the GET and the POST render, because each of them
            // returns this same view.
            ViewBag.Groups = _infomatGroupController.GetList(new StoreConnectionType());
            return View(infomat);
        }

        /// <summary>
        /// Редактирование инфомата
        /// </summary>
        /// <param name="infomat">Инфомат</param>
        [HttpPost]
        public ActionResult Edit(Infomat infomat)
        {
            // Invalid model binding skips the save and shows the generic resource message. In both
            // branches the posted infomat is rendered again rather than redirected, so a
            // successful save returns the same form without ErrorMessage.
            if (ModelState.IsValid)
            {
                try
                {
                    _controller.Save(new StoreConnectionType(), infomat, _userLogin);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = ex.Message;
                }
            }
            else
            {
                ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
            }
            ViewBag.Groups = _infomatGroupController.GetList(new StoreConnectionType());
            return View(infomat);
        }

        /// <summary>
        /// Удаление инфомата
        /// </summary>
        /// <param name="id">Идентификатор инфомата</param>
        [HttpPost]
        public JsonResult Delete(int id)
        {
            // A failed delete still returns a normal JSON response, carrying an Error field
            // instead of Success, so callers must check the payload rather than the status.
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
        /// Получение инфомата
        /// </summary>
        /// <param name="id">Идентификатор инфомата</param>
        public JsonResult GetItem(int id)
        {
            try
            {
                // Unlike the group endpoint, this returns the output of GetState rather than the
                // loaded infomat itself. AllowGet is set on both branches, so GET callers also
                // receive the error payload.
                var infomat = _controller.Load(new StoreConnectionType(), id);
                var state = Kernel.Admin.Controller.InfomatController.GetState(infomat);
                return new JsonResult
                {
                    Data = state,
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
