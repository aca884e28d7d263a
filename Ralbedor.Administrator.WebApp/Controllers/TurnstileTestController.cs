/*
 * Provides a test bench for turnstiles and tickets. Index loads the turnstile groups and a monitor
 * URL. The JSON posts list turnstiles per group and active tickets, push attribute events for a
 * ticket to the QMS service, and set a class and place or analysis success on a ticket. Each call
 * creates its kernel or service controller and a new StoreConnectionType. The last two actions
 * catch exceptions and return the message as data.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.ExternalSystems.Service;
using Ralbedor.ExternalSystems.Model;
using Newtonsoft.Json;
using Ralbedor.ExternalSystems.Controller;
using System.Configuration;

namespace Ralbedor.Administrator.WebApp.Controllers
{   
    [ 
        ErrorHandling, CasAuthorize(Permissions="SystemTools:Open"), RalbedorAuthorize(Permissions="SystemTools:Open")
    ]
    public class TurnstileTestController : Controller
    {
        private Kernel.Admin.Controller.TurnstileGroupController _turnstileGroupController;
        private Kernel.Admin.Controller.TurnstileController _turnstileController;
        private Ralbedor.Kernel.Admin.Controller.TurnstileTestController _turnstileTestController;

        public TurnstileTestController()
        {
            _turnstileGroupController = new Kernel.Admin.Controller.TurnstileGroupController();
            _turnstileController = new Kernel.Admin.Controller.TurnstileController();
            _turnstileTestController = new Ralbedor.Kernel.Admin.Controller.TurnstileTestController();
        }

        public ActionResult Index()
        {
            ViewBag.TurnstileGroups = _turnstileGroupController.GetList(new StoreConnectionType());
            // If the ConsumerWebAppServer setting is missing, C# concatenation treats the null as
            // empty and the URL becomes just "/Turnstiles/".
            ViewBag.TurnstileMonitorUrl = ConfigurationManager.AppSettings["ConsumerWebAppServer"] + "/Turnstiles/";

            return View();
        }

        [HttpPost]
        public JsonResult Turnstiles(int turnstileGroupID)
        {
            return new JsonResult { Data = _turnstileController.GetList(new StoreConnectionType(), turnstileGroupID) };
        }

        [HttpPost]
        public JsonResult Tickets()
        {
            return new JsonResult { Data = _turnstileTestController.GetActiveTickets(new StoreConnectionType()) };
        }

        /// <summary>
        /// Builds an eventFired notification for the ticket and sends it through QMSService. The
        /// ticket id is sent as a string.
        /// </summary>
        [HttpPost]
        public JsonResult SetAttributes(long ticketID, bool clearExtShema, eventFiredNotificationEvent[] attributes)
        {
            eventFiredRequest request = new eventFiredRequest();
            request.eventFiredNotification = new eventFiredNotification();
            request.eventFiredNotification.ticketId = ticketID.ToString();
            // Attributes whose params contain "=-" are dropped before sending. For example, with
            // params "a=1" and "b=-" only the first is kept.
            request.eventFiredNotification.@event = attributes
                .ToList()
                .FindAll(a=>!a.@params.Contains("=-"))
                .ToArray();

            // Clearing happens before the event is sent, so the new attributes arrive after the
            // old scheme data is gone.
            if (clearExtShema)
            {
                _turnstileTestController.ClearExtShema(new StoreConnectionType(), ticketID);
            }

            QMSService service = new QMSService();
            service.eventFired(request);

            return new JsonResult { Data = new SuccessResult() };
        }

        [HttpPost]
        public JsonResult SetClass(long ticketID, int windowNumber, int placeNumber)
        {
            try
            {
                EducationController educationController = new EducationController();
                // Window and place numbers are passed as strings, as the education controller
                // expects.
                educationController.SetClassAndPlace(new StoreConnectionType(), ticketID.ToString(), windowNumber.ToString(), placeNumber.ToString());
            }
            catch (Exception ex)
            {
                // The exception message is returned in the same SuccessResult<string> type as the
                // success text below.
                return new JsonResult { Data = new SuccessResult<string>(ex.Message) };
            }

            return new JsonResult { Data = new SuccessResult<string>("Класс и место успешно проставлены") };
        }

        [HttpPost]
        public JsonResult UpdateAnalysis(long ticketID)
        {
            MedicineController medicineController = new MedicineController();

            try
            {
                medicineController.SetSuccessOfAnalysis(new StoreConnectionType(), ticketID);
                return new JsonResult { Data = new SuccessResult<string>("Анализы успешно сданы") };
            }
            catch (Exception ex)
            {
                return new JsonResult { Data = new SuccessResult<string>(ex.Message) };
            }
        }
    }
}
