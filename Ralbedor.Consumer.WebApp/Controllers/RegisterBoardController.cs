/*
 * Registers a board device by its id, IP and port, then either redirects to the URL that
 * registration returns or shows a message on the Index view.
 */
#region

using System;
using System.Web.Mvc;
using Ralbedor.Kernel.BusinessLogic;
using Ralbedor.Kernel.Common.Trace;
using System.Web.UI;

#endregion

namespace Ralbedor.Consumer.WebApp.Controllers
{
    [ErrorHandling]
    public class RegisterBoardController : Controller
    {
        #region actions
        /// <summary>
        /// Without a redirect URL, the view shows a not-bound message; if Register throws, the view
        /// shows the exception text instead.
        /// </summary>
        public ActionResult Index(string deviceId,string ip,int? port)
        {

            var registration = new RegisterDeviceManager();
            try
            {
                var result = registration.Register(deviceId, ip, port);
                if (result.RedirectUrl != null){ return new RedirectResult(result.RedirectUrl); }
                ViewBag.Message = "Устройство "+deviceId+" не привязано ни к какому оборудованию. IP - " + ip + " , Port - " + port.ToString() + ". Параметры устройства сохранены в логе регистрации устройств";
            }
            catch (Exception ex)
            {
                ViewBag.Message = ex.Message;
            }
            
            return View();
        } 
        #endregion
    }
}
