/*
 * Serves the admin pages and JSON endpoints for the kiosks of one kiosk type, passing each request
 * to the kernel-level TicketStallController with a fresh StoreConnectionType. Index and GetList
 * list the kiosks of a type id. The GET Edit loads a kiosk or starts a new one, and the POST Edit
 * saves it under the current user's login. Delete and GetItem answer with JSON. Failures become
 * ViewBag.ErrorMessage text or an Error field in the JSON instead of being thrown, except in
 * GetList.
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
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    /// <summary>
    /// Both authorization filters demand the same Settings:Edit permission for every action of this
    /// controller.
    /// </summary>
    [RalbedorAuthorize(Permissions = "Settings:Edit"), ErrorHandling, CasAuthorize(Permissions = "Settings:Edit")]
    public class TicketStallController : Controller
    {
        /// <summary>
        /// Kernel controller of the same name that does all loading, listing, saving and deleting
        /// for kiosks. It is created once per instance in the constructor.
        /// </summary>
        private Ralbedor.Kernel.Admin.Controller.TicketStallController _controller;

        /// <summary>
        /// Имя текущего пользователя
        /// </summary>
        private string _userLogin
        {
            get
            {
                // The login comes from the Ralbedor principal's identity name, or else from the
                // assertion of a stub or CAS principal. A missing CAS principal yields null, and
                // that null is passed on to Save and Delete.
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                    return RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
                var principal = Settings.AuthenticationProvider() == AuthenticationProvider.Stub
                    ? new StubPrincipal()
                    : CasAuthentication.CurrentPrincipal;
                return principal == null ? null : principal.Assertion.PrincipalName;
            }
        }

        public TicketStallController()
        {
            _controller = new Ralbedor.Kernel.Admin.Controller.TicketStallController();
        }

        /// <summary>
        /// Список киосков заданного типа киосков
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Index(int id)
        {
            // Set before any loading so the view knows which kiosk type the list belongs to, even
            // when the loads below fail.
            ViewBag.TicketStallTypeID = id;
            // получить обозначение типа устройства
            TicketStallType type = null;
            try
            {
                type = new Ralbedor.Kernel.Admin.Controller.TicketStallTypeController().Load(new StoreConnectionType(), id);
            }
            catch (Exception e)
            {
                // A failed type lookup is only logged, and the page still renders with an empty
                // type name.
                Logger.Error("TicketStallController.Index: Ошибка при получении типа киосков с id=" + id, e);
            }
            ViewBag.TicketStallTypeName = type == null ? "" : type.Name;

            // получить путь до WebApp
            var appServer = ConfigTools.GetAppSetting("ConsumerWebAppServer");
            // Guarantees exactly one separator before the kiosk path. For example, a setting of
            // srv becomes srv/Kiosk/Kiosk/, and srv/ gives the same result.
            if (!appServer.EndsWith("/"))
                appServer += "/";
            ViewBag.TicketStallPath = appServer + "Kiosk/Kiosk/";

            List<TicketStall> ticketStalls = null;
            try
            {
                ticketStalls = _controller.GetList(new StoreConnectionType(), id);
            }
            catch (Exception ex)
            {
                // On failure the model stays null, and the view gets the exception message instead
                // of a list.
                ViewBag.ErrorMessage = ex.Message;
            }
            return View(ticketStalls);
        }

        /// <summary>
        /// Список киосков заданного типа киосков
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult GetList(int id)
        {
            var result = _controller.GetList(new StoreConnectionType(), id);
            // AllowGet is needed because MVC otherwise refuses JSON for GET requests. Exceptions
            // from the kernel call are not caught here.
            return new JsonResult { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        /// <summary>
        /// Удаление заданного киоска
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
                // The client tells the outcome by which field is present: Error with the message,
                // or Ok.
                return new JsonResult() { Data = new { Error = e.Message } };
            }

            return new JsonResult() { Data = new { Ok = true } };
        }

        /// <summary>
        /// Создание нового/ редактирование заданного киоска
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ticketStallTypeID"></param>
        /// <returns></returns>
        public ActionResult Edit(int? id, int? ticketStallTypeID)
        {
            TicketStall item = null;
            if (id.HasValue)
            {
                try
                {
                    item = _controller.Load(new StoreConnectionType(), id.Value);
                    // Records the kernel's state of the loaded kiosk in OldState before the item
                    // goes to the view.
                    item.OldState = Ralbedor.Kernel.Admin.Controller.TicketStallController.GetState(item);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = ex.Message;
                }
            }
            else
            {
                // A new kiosk is bound to its type. If neither id nor ticketStallTypeID is given,
                // .Value throws InvalidOperationException.
                item = new TicketStall {TicketStallTypeID = ticketStallTypeID.Value};
            }
            return View(item);
        }

        /// <summary>
        /// Сохранение введённых параметров киоска
        /// </summary>
        /// <param name="ticketStall"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Edit(TicketStall ticketStall)
        {
            // The posted model is redisplayed in every case, and a successful save differs only by
            // having no error message.
            if (ModelState.IsValid)
            {
                try
                {
                    _controller.Save(new StoreConnectionType(), ticketStall, _userLogin);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = TicketStallTexts.SaveErrors;
                    // The empty key makes this a model-level error rather than one tied to a
                    // single field.
                    ModelState.AddModelError("", ex.Message);
                    Trace.TraceError("TicketStallController.Edit error: " + ex);
                }
            }
            else
                ViewBag.ErrorMessage = Ralbedor.Administrator.WebApp.Resources.Messages.SaveEntityModelErrorMessage;

            return View(ticketStall);
        }

        /// <summary>
        /// При редактировании киоска получить его состояние
        /// </summary>
        public JsonResult GetItem(int id)
        {
            try
            {
                var item = _controller.Load(new StoreConnectionType(), id);
                // Returns the kernel's state for the kiosk, the same value Edit puts in OldState,
                // not the whole entity.
                var result = Ralbedor.Kernel.Admin.Controller.TicketStallController.GetState(item);
                return new JsonResult() { Data = result, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                return new JsonResult() { Data = new { Error = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }
    }
}
