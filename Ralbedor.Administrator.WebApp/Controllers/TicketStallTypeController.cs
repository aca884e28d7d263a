/*
 * Serves the admin pages and JSON endpoints for kiosk types, delegating storage to the kernel
 * TicketStallTypeController. It uses the kernel ServiceController only to list services for the
 * edit form. Index and GetList return all types, and Edit loads or creates a type that the POST
 * Edit saves under the current user's login. Delete removes a type, and GetItem returns a loaded
 * type as JSON. Both Edit actions fill ViewBag.Services and ViewBag.Views from the kernel on every
 * request, so the form has its lists on first display and after a failed save.
 */
using DotNetCasClient;
using DotNetCasClient.Security;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Kernel.Security.Implementation;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Script.Serialization;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    /// <summary>
    /// Both authorization filters require the Settings:Edit permission for every action here.
    /// </summary>
    [RalbedorAuthorize(Permissions = "Settings:Edit"), ErrorHandling, CasAuthorize(Permissions = "Settings:Edit")]
    public class TicketStallTypeController : Controller
    {
        /// <summary>
        /// Does all loading, listing, saving and deleting of kiosk types, and also supplies the
        /// list of views for the form.
        /// </summary>
        private Ralbedor.Kernel.Admin.Controller.TicketStallTypeController _controller;
        /// <summary>
        /// Used only to fill ViewBag.Services.
        /// </summary>
        private Ralbedor.Kernel.Admin.Controller.ServiceController _serviceController;

        /// <summary>
        /// Имя текущего пользователя
        /// </summary>
        private string _userLogin
        {
            get
            {
                // Same login resolution as the kiosk controller: the Ralbedor identity name, or
                // else the stub or CAS assertion name. It returns null when no CAS principal is
                // present.
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                    return RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
                var principal = Settings.AuthenticationProvider() == AuthenticationProvider.Stub
                    ? new StubPrincipal()
                    : CasAuthentication.CurrentPrincipal;
                return principal == null ? null : principal.Assertion.PrincipalName;
            }
        }

        public TicketStallTypeController()
        {
            _controller = new Ralbedor.Kernel.Admin.Controller.TicketStallTypeController();
            _serviceController = new Ralbedor.Kernel.Admin.Controller.ServiceController();
        }

        /// <summary>
        /// Страница со списком типов киосков
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            // There is no try here, so a failing list load propagates out of the action.
            return View(_controller.GetList(new StoreConnectionType()));
        }

        /// <summary>
        /// Список типов киосков
        /// </summary>
        /// <returns></returns>
        public JsonResult GetList()
        {
            var result = _controller.GetList(new StoreConnectionType());
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        /// <summary>
        /// Удаление типа киоска
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Delete(int id)
        {
            try
            {
                _controller.Delete(new StoreConnectionType(), id, _userLogin);
            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack trace, before it is returned as the
                // Error field.
                Logger.Error("TicketStallTypeController.Delete: " + e.Message);
                return new JsonResult() { Data = new { Error = e.Message } };
            }

            return new JsonResult() { Data = new { Ok = true } };

        }

        /// <summary>
        /// Создание новой/ редактирование заданной модели
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Edit(int? id)
        {
            TicketStallType item = null;
            if (id.HasValue)
            {
                try
                {
                    item = _controller.Load(new StoreConnectionType(), id.Value);
                    // сериализовать старое состояние типа киоска
                    var serializer = new JavaScriptSerializer();
                    // Unlike kiosks, the old state here is the JSON text of the whole loaded type,
                    // taken before any edits are bound.
                    item.OldState = serializer.Serialize(item);
                }
                catch (Exception e)
                {
                    // The failure is logged twice, briefly through Logger and with the full
                    // exception through Trace. The view then gets a null model plus the message.
                    Logger.Error("TicketStallTypeController.Edit(int id = " + id + "): " + e.Message);
                    Trace.TraceError("TicketStallTypeController.Edit({0}) error: {1}", id, e);
                    ViewBag.ErrorMessage = e.Message;
                }
            }
            else
            {
                // A new type starts empty, and no other parameter is needed.
                item = new TicketStallType();
            }

            // Filled after the load attempt whatever its outcome. If these calls throw, the
            // exception is not caught here.
            ViewBag.Services = _serviceController.GetList(new StoreConnectionType());
            ViewBag.Views = _controller.GetViews(new StoreConnectionType());
            return View(item);
        }

        /// <summary>
        /// Сохранение введённых параметров модели
        /// </summary>
        /// <param name="ticketStallType"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Edit(TicketStallType ticketStallType)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    _controller.Save(new StoreConnectionType(), ticketStallType, _userLogin);
                }
                catch (Exception ex)
                {
                    Logger.Error("TicketStallTypeController.Edit(TicketStallType): " + ex.Message);
                    ViewBag.ErrorMessage = Ralbedor.Administrator.WebApp.Resources.TicketStallTypeTexts.SaveErrors;
                    ModelState.AddModelError("", ex.Message);
                    Trace.TraceError("TicketStallTypeController.Edit error: " + ex);
                }
            }
            else
                ViewBag.ErrorMessage = Ralbedor.Administrator.WebApp.Resources.Messages.SaveEntityModelErrorMessage;

            // Reloaded after the save attempt, because ViewBag values from the GET request do not
            // carry over to the post.
            ViewBag.Views = _controller.GetViews(new StoreConnectionType());
            ViewBag.Services = _serviceController.GetList(new StoreConnectionType());
            return View(ticketStallType);
        }

        /// <summary>
        /// При редактировании модели получить ее конфигурацию
        /// </summary>
        /// <param name="id"></param>
        public JsonResult GetItem(int id)
        {
            try
            {
                // Returns the whole loaded type, whereas the kiosk GetItem returns only its state.
                var result = _controller.Load(new StoreConnectionType(), id);
                return new JsonResult() { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // AllowGet is set on the error result too. Without it, MVC would reject the GET
                // with its own error instead of returning this JSON.
                return new JsonResult() { Data = new { Error = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }
    }
}
