/*
 * Serves the kiosk screen for a device and the JSON calls its page makes back. Kiosk builds the
 * service-selection view from the device settings and puts into ViewBag the URLs of
 * QueryKioskInfo, GetTicketInfo and IsPatentHandled for the page to post to. NewTicket asks the
 * TicketStallManager to create a ticket and returns JSON carrying ticket markup. That markup is
 * rendered from a partial view by RenderRazorViewToString, and the layout is picked by how many
 * route steps the ticket has. IsPatentHandled asks an external web service about a client's
 * events, and GetTicketInfo passes through to InfomatController.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Models;
using Ralbedor.Kernel.BusinessLogic;
using Ralbedor.Kernel.Common.Trace;

#endregion

namespace Ralbedor.Consumer.WebApp.Controllers
{
    [ErrorHandling]
    public class KioskController : Controller
    {
        const string RESPONSE_OK = "OK";
        const string EVENT_CODE_PATENT_DOC = "Patent_doc";
        /// <summary>
        /// Substring searched for inside an event's params; a match anywhere in the text counts.
        /// </summary>
        const string PARAM_STATUS_HANDLED = "status=handled";
        const int HISTORY_LIST_LIMIT = 5;

        /// <summary>
        /// Source of device settings, ticket creation and activity tracking; it only arrives
        /// through the constructor, so MVC must be able to resolve it when building the controller.
        /// </summary>
        private readonly TicketStallManager _ticketStallManager;

        #region ctors
        public KioskController(TicketStallManager ticketStallManager)
        {
            _ticketStallManager = ticketStallManager;
        } 
        #endregion

        /// <summary>
        /// 1. Выводит информацию о зоне, в рамках которой действует устройство
        /// 2. Выводит список доступных услуг
        /// </summary>
        /// <param name="id">Идентификатор устройства</param>
        /// <returns>view для устройства</returns>
        public ActionResult Kiosk(int id)
        {
            // The id is the device id; all the work of loading settings and building the view is
            // in getServiceView.
            return getServiceView(id);
        }

        [HttpPost]
        public JsonResult QueryKioskInfo(int deviceId)
        {
            // Records that the device is active and returns its history, which is passed to the
            // page unchanged; the URL of this action reaches the page as ViewBag.QueryUrl.
            var history = _ticketStallManager.UpdateLastActivity(deviceId);

            // Time and date are formatted with the server's current culture.
            var result = new
            {
                TimeNow = DateTime.Now.ToShortTimeString(),
                DateNow = DateTime.Now.ToShortDateString(),
                History = history
            };

            // The default Json call refuses GET requests, which matches the POST-only attribute on
            // this action.
            return Json(result);
        }

        /// <summary>
        /// Renders a partial view to a string so NewTicket can put ticket markup into its JSON. It
        /// borrows the calling controller's ViewData and TempData and swaps ViewData.Model for
        /// model during rendering, so the view sees model while the other ViewData entries stay
        /// visible.
        /// </summary>
        public static string RenderRazorViewToString(ControllerContext controllerContext, string viewName,
                                             object model)
        {
            var viewData = controllerContext.Controller.ViewData;
            var tempData = controllerContext.Controller.TempData;

            object tmpModel = controllerContext.Controller.ViewData.Model;
            // viewData refers to this same dictionary, so this assignment sets the model the view
            // context below renders.
            controllerContext.Controller.ViewData.Model = model;

            try
            {
                using (StringWriter sw = new StringWriter())
                {
                    // Only partial views are searched, so viewName must name a partial such as
                    // _Ticket or _Ticket2Step.
                    var viewResult = ViewEngines.Engines.FindPartialView(controllerContext, viewName);
                    ViewContext viewContext = new ViewContext(controllerContext, viewResult.View,
                                                                 viewData,
                                                                 tempData,
                                                                 sw);
                    viewResult.View.Render(viewContext, sw);
                    // The view is released back to its engine after rendering, before the written
                    // text is read.
                    viewResult.ViewEngine.ReleaseView(controllerContext, viewResult.View);
                    return sw.GetStringBuilder().ToString();
                }
            }
            finally
            {
                // Runs even when rendering throws, so the controller's ViewData keeps its original
                // model for any later rendering.
                controllerContext.Controller.ViewData.Model = tmpModel;
            }
        }

        /// <summary>
        /// Метод создает новый процесс из выбраного действия.
        /// поведение метода определяется параметрами процесса и устройства
        /// </summary>
        /// <param name="deviceId">Id текущего устройства</param>
        /// <param name="processTypeId">Id услуги</param>
        /// <returns>Json объект с признаком newTicket, шагами маршрута и разметкой талона</returns>
        [HttpPost]
        public ActionResult NewTicket(int deviceId, int processTypeId, string ticket)
        {
            // The manager creates the ticket for this device and service; the ticket argument is
            // handed on as received.
            var result = _ticketStallManager.Execute(deviceId, processTypeId, ticket);

            // On failure the page gets newTicket false and the manager's message inserted into the
            // localized apology format.
            if (!result.IsSuccess )
                return Json(new
                {
                    newTicket = false,
                    number = "",
                    steps = "",
                    message = string.Format(RS.KIOSK_Sorry, result.Message)
                });


            // Gathers what the ticket partial views read; Steps holds each route's sector name in
            // route order, or null when Routes is null.
            var ticketInfo = new NewProcessInfo
                                {
                                    Service = result.ServiceName,
                                    Zone = result.TicketStallTypeName,
                                    Message = result.Message,
                                    Ticket = result.Number,
                                    TicketId = result.TicketID,
                                    Steps = result.Routes == null ? null : result.Routes.Select( xx => xx.SectorFullName).ToArray(),
                                    CreationDate = result.CreateDate
                                };

            // Null steps, no steps and a single step all fall through to the plain _Ticket layout
            // below.
            if (ticketInfo.Steps != null)
            {
                // Two steps get the two-step layout and a steps text built as the go-to prefix,
                // the first sector and a comma, then the RS line break, then the next-to prefix
                // and the second sector.
                if  (ticketInfo.Steps.Count() == 2)
                {
                    string p1 = RS.KIOSK_пройдите_в + ticketInfo.Steps[0].Trim() + ", "; 
                    string p2 = RS.KIOSK_далее_в + ticketInfo.Steps[1].Trim();

                    // formatSteps is the last two characters of Message, trimmed, when Message is
                    // longer than two characters; for example, a Message ending in " 7" gives "7".
                    // Otherwise it is empty.
                    return Json(new
                                    {
                                        formatSteps = ticketInfo.Message.Length > 2 ? ticketInfo.Message.Substring(ticketInfo.Message.Length - 2, 2).Trim() : "",
                                        newTicket = true,
                                        needPrintTicket = result.NeedPrintTicket,
                                        steps = p1 + RS.KIOSK_br + p2,
                                        body = RenderRazorViewToString(ControllerContext, "_Ticket2Step", ticketInfo)
                                    });
                }

                // Three or more steps have no ticket layout, so an exception is raised instead of
                // a JSON reply.
                if (ticketInfo.Steps.Count() > 2)
                    throw new NotImplementedException(
                        string.Format("Нет макета талона для процесса состоящего из {0} шагов",
                                      ticketInfo.Steps.Count()));
            }

            // Here steps is the manager's message itself rather than a text built from the route.
            return Json(new
                            {
                                newTicket = true,
                                needPrintTicket = result.NeedPrintTicket,
                                steps = ticketInfo.Message,
                                formatSteps = ticketInfo.Message.Length > 2 ? ticketInfo.Message.Substring(ticketInfo.Message.Length - 2, 2).Trim() : "",
                                body = RenderRazorViewToString(ControllerContext, "_Ticket", ticketInfo)
                            });
        }

        [HttpPost]
        public JsonResult IsPatentHandled(long subjectId)
        {
            try
            {
                // Each call opens a new web service client and disposes it when the block exits.
                using (var ws = new DALTELIXServiceReference.QmsWebSupportServiceService())
                {
                    DALTELIXServiceReference.PersonDataType p;
                    DALTELIXServiceReference.getClientInfoResponseEvent[] events;

                    string errorMessage;
                    // The service is queried by the subject id as text, and the result code
                    // decides the reply.
                    string code = ws.getClientInfo(subjectId.ToString(), out p, out events, out errorMessage).code;

                    // With OK, the reply is true only when some returned event has code Patent_doc
                    // and params containing status=handled; an empty event list gives false.
                    if (code == RESPONSE_OK)
                        return Json(new { success = true, lsHandled = events.Where(ev => ev.code == EVENT_CODE_PATENT_DOC && ev.@params.Contains(PARAM_STATUS_HANDLED)).Any() });

                    // A non-OK code is logged and answered with success false.
                    Trace.TraceInformation("Получен неуспешный ответ от ИС Реестр: {0}", code);
                    return Json(new { success = false });
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with its type, message and stack and answered with the
                // same success false as a non-OK code.
                Trace.TraceError("Ошибка вызова ИС Реестр: {0} ({1}) - {2}",
                    ex.GetType().FullName, ex.Message ?? "(no message)", ex.StackTrace ?? "(no stack)");
                return Json(new { success = false });
            }
        }

        /// <summary>
        /// Сведения о талоне: где он сейчас и куда идти дальше
        /// </summary>
        /// <param name="deviceId">Id текущего устройства</param>
        /// <param name="ticketId">Id талона</param>
        [HttpPost]
        public JsonResult GetTicketInfo(int deviceId, long ticketId)
        {
            // Passes true as the third argument of InfomatController.TicketInfo and returns its
            // result as JSON.
            return Json(InfomatController.TicketInfo(deviceId, ticketId, true));
        }

        public ActionResult Test()
        {
            // Renders the view named after this action with no model.
            return View();
        }
        
        /// <summary>
        /// Метод выводит динамическую форму на странице для выбора услуг.
        /// </summary>
        protected ActionResult getServiceView(int deviceId)
        {
            // The device settings drive everything below: titles, timeouts, the view name and the
            // list of services.
            var settings = _ticketStallManager.GetSettings(deviceId);

            ViewBag.Title = settings.TicketGroupName;
            ViewBag.Sector = settings.TicketGroupName;

            // Settings hold seconds and the page gets milliseconds; for example, 90 becomes 90000.
            ViewBag.IdleTimeout = TimeSpan.FromSeconds(settings.IdleTimeout).TotalMilliseconds;

            // The device id also becomes the DeviceId route value of QueryUrl and TicketInfoUrl
            // below, which the deviceId parameter of those actions binds to.
            ViewBag.DeviceId = deviceId;

            /* Adding Url (controller's method) 
             * for query about current devices's state 
             */
            ViewBag.QueryUrl = Url.Action("QueryKioskInfo", new
                                                                {
                                                                    ViewBag.DeviceId
                                                                });

            /* Adding Url (controller's method) 
             * for query about getting info about ticket 
             */
            ViewBag.TicketInfoUrl = Url.Action("GetTicketInfo", new
                                                                    {
                                                                        ViewBag.DeviceId
                                                                    });



            // No route values are added here, so the page must send subjectId itself.
            ViewBag.QueryIsPatentHandled = Url.Action("IsPatentHandled");

            // Таймаут закрытия "диалогового окна"
            ViewBag.WindowCloseTimeout = TimeSpan.FromSeconds(settings.WindowCloseTimeout).TotalMilliseconds;

            // The view named in the settings gets one model per enabled allowed action, in
            // settings order; disabled actions are dropped and are not offered on the page.
            return View(settings.ViewName,
                                    settings.AllowedActions
                                                .Where(x => x.IsEnable)
                                                .Select(s => new KioskDynamicServiceModel
                                                    {
                                                        ServiceId = s.ID,
                                                        Name = s.Name,
                                                        IsSecondary = s.IsSecondary
                                                    })
                                                .ToArray());
        }
    }
}
