#region

using System;
using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Model.Infomat;
using Ralbedor.ExternalSystems.Controller;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;

#endregion

namespace Ralbedor.Consumer.WebApp.Controllers
{
    /// <summary>
    /// Страница инфомата: где он стоит, его активность и сведения о талоне
    /// </summary>
    [ErrorHandling]
    public class InfomatController : Controller
    {
        /// <summary>
        /// There is one external-systems controller per MVC controller instance. The static
        /// TicketInfo creates its own instead.
        /// </summary>
        private readonly Ralbedor.ExternalSystems.Controller.InfomatController _controller = new Ralbedor.ExternalSystems.Controller.InfomatController();

        /// <summary>
        /// Выводит место, этаж и координаты инфомата; неизвестный инфомат — сообщение об этом
        /// </summary>
        /// <param name="id">Идентификатор инфомата</param>
        /// <returns>view инфомата</returns>
        public ActionResult Infomat(int id)
        {
            ViewBag.DeviceId = id;
            // The anonymous member takes the name DeviceId, which binds to the deviceId parameter
            // because MVC matches names case-insensitively.
            ViewBag.QueryUrl = Url.Action("QueryInfomatInfo", new { ViewBag.DeviceId });
            ViewBag.TicketInfoUrl = Url.Action("GetTicketInfo", new { ViewBag.DeviceId });

            try
            {
                // Any failure, such as an unknown infomat, is shown as ViewBag.Message on the same
                // view with no model.
                return View(_controller.GetSettings(new StoreConnectionType(), id));
            }
            catch (Exception ex)
            {
                ViewBag.Message = ex.Message;
                return View();
            }
        }

        /// <summary>
        /// Отмечает активность инфомата
        /// </summary>
        /// <param name="deviceId">Id инфомата</param>
        [HttpPost]
        public JsonResult QueryInfomatInfo(int deviceId)
        {
            // The status from the activity update is returned together with the server's short
            // time and date.
            var status = _controller.UpdateLastActivity(new StoreConnectionType(), deviceId);

            return Json(new
            {
                TimeNow = DateTime.Now.ToShortTimeString(),
                DateNow = DateTime.Now.ToShortDateString(),
                Status = status
            });
        }

        /// <summary>
        /// Сведения о талоне: где он сейчас и куда идти дальше от инфомата
        /// </summary>
        /// <param name="deviceId">Id инфомата</param>
        /// <param name="ticketId">Id талона</param>
        [HttpPost]
        public JsonResult GetTicketInfo(int deviceId, long ticketId)
        {
            return Json(TicketInfo(deviceId, ticketId, false));
        }

        /// <summary>
        /// Сведения о талоне для устройства или сообщение, что талон не найден
        /// </summary>
        /// <param name="deviceId">Id устройства</param>
        /// <param name="ticketId">Id талона</param>
        /// <param name="isManagerView">Устройство не знает своего места: "вы здесь" — место талона</param>
        internal static object TicketInfo(int deviceId, long ticketId, bool isManagerView)
        {
            try
            {
                var info = new TicketDetails { Id = ticketId };
                // A fresh controller is created because this method is static and is shared with
                // KioskController.GetTicketInfo.
                info.Initialize(new Ralbedor.ExternalSystems.Controller.InfomatController().LoadContext(new StoreConnectionType(), ticketId, deviceId), isManagerView);
                return info;
            }
            catch (TicketNotFoundException ex)
            {
                // Only a missing ticket becomes a message object. Other exceptions propagate to
                // the caller.
                return new { message = ex.Message };
            }
        }
    }
}
