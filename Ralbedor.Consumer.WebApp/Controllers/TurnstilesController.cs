/*
 * MVC controller for turnstile pages, display polling and signals from the turnstile service.
 * Ticket IDs listed in the OffroadTickets app setting are loaded once into a static set, and
 * IncomingRequest lets those tickets through with "1" without calling the passage service. Other
 * passage decisions go through TurnstileClient.BeginPassage and PassageComplete. Settings lookups
 * and activity updates go through a TurnstileController, each call with a new StoreConnectionType.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Mvc;
using System.Diagnostics;
using Ralbedor.Consumer.WebApp.TurnstileServiceReference;
using Ralbedor.ExternalSystems.Controller;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Consumer.WebApp.Models;
using Ralbedor.Kernel.Common.Trace;

namespace Ralbedor.Consumer.WebApp.Controllers
{
    /// <summary>
    /// TurnstilesController.
    /// </summary>
    [ErrorHandling]
    public class TurnstilesController :  Controller
    {
        /// <summary>
        /// талоны, с которыми можно пройти без проверки (вездеход)
        /// </summary>
        static HashSet<Int64> _offroadTickets;
        
        /// <summary>
        /// TurnstilesController.
        /// </summary>
        static TurnstilesController()
        {
            // The static constructor runs once for all requests, so changes to the setting take
            // effect only after the application restarts.
            _offroadTickets = new HashSet<Int64>();
            string offroad_tickets = ConfigurationManager.AppSettings["OffroadTickets"];
            // A missing, empty or whitespace-only setting leaves the set empty. Otherwise each
            // comma-separated entry must convert to Int64, so "100,200" gives {100, 200}, and
            // Convert.ToInt64 throws on any entry that is not a number.
            if (!string.IsNullOrWhiteSpace(offroad_tickets))
            {
                string[] tickets=offroad_tickets.Split(new char[]{','});
                foreach(string s in tickets)
                    _offroadTickets.Add(Convert.ToInt64(s));                    
            }

        }

        /// <summary>
        /// TurnstilesController.
        /// </summary>
        private TurnstileController _turnstileController;

        /// <summary>
        /// старт
        /// </summary>
        public TurnstilesController()
        {
            // MVC creates a controller per request, so each request gets its own
            // TurnstileController.
            _turnstileController = new TurnstileController();
        }

        /// <summary>
        /// Device.
        /// </summary>
        /// <param name="id">id аттрибут из POST-запроса</param>
        /// <param name="ticketID">ticketID аттрибут из POST-запроса</param>
        /// <returns></returns>
        public ActionResult Device(string id ,long? ticketID)
        {
            // The turnstile's settings give the group name, and the ticket ID, which may be null,
            // reaches the view only through ViewBag.
            var settings = _turnstileController.GetSettingsByTurnstileID(new StoreConnectionType(), id);
            ViewBag.TicketID = ticketID;
            return View(new TurnstileModel { TicketGroupGroupName = settings.Name, TurnstileId = id});
        }

        /// <summary>
        /// Display
        /// </summary>
        /// <param name="id">id аттрибут из POST-запроса</param>
        /// <returns></returns>
        public ActionResult Display(string id)
        {
            // The display is looked up by monitor ID and rendered with the shared "Index" view,
            // using the MonitorID from the settings rather than the raw id.
            var settings = _turnstileController.GetSettingsByMonitorID(new StoreConnectionType(), id);
            ViewBag.Title = settings.Name;
            ViewBag.TicketGroupGroupName = settings.Name;
            return View("Index", new TurnstileModel { TicketGroupGroupName = settings.Name, TurnstileId = settings.MonitorID });
        }

        /// <summary>
        /// Message.
        /// </summary>
        /// <param name="deviceId">id аттрибут из POST-запроса</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Message(string deviceId)
        {
            using (TurnstileDisplayClient client = new TurnstileDisplayClient())
            {
                // The display text is fetched before the monitor's activity is refreshed, and the
                // client is disposed when the using block ends.
                var info = client.GetDisplayInfo(deviceId);
                _turnstileController.RefreshTurnstileMonitorActivity(new StoreConnectionType(), deviceId);
                // Time and date are the server's local clock, formatted by the current culture.
                return Json(new
                {
                    message = info.Message,
                    time = DateTime.Now.ToShortTimeString(),
                    date = DateTime.Now.ToShortDateString(),
					kind = info.Kind
                });
            }
        }

        /// <summary>
        /// IncomingRequest - входящий вызод
        /// </summary>
        /// <param name="type">type аттрибут из GET-запроса</param>
        /// <param name="id">id аттрибут из GET-запроса</param>
        /// <param name="time">time аттрибут из GET-запроса</param>
        /// <param name="key">key аттрибут из GET-запроса</param>
        /// <param name="dir">dir аттрибут из GET-запроса</param>
        /// <returns></returns>
        [HttpGet]
        public string IncomingRequest(string type, string id, string time, string key, string dir)
        {
            Trace.TraceInformation("Принят сигнал от сервиса турникетов type={0} id={1} key={2}", type, id, key);

            // "timeout" and "online" only update the turnstile's state and fall through to the
            // final "1". Every other type is treated as a passage request.
            if (type == "timeout")
            {
                _turnstileController.TurnstileLifeless(new StoreConnectionType(), id);
            }
            else if (type == "online")
            {
                _turnstileController.TurnstileWorking(new StoreConnectionType(), id);
            }
            else
            {
                // For direction "0" a "0" is appended to the ID, so turnstile "5" becomes "50" in
                // the passage calls below.
                if (dir == "0")
                    id+= "0";

                Int64 ticketId = 0;
                // A key that does not parse as Int64 is logged and answered with "0".
                if (Int64.TryParse(key, out ticketId))
                {
                    try
                    { 
                        // Listed tickets get "1" for any type, before any passage service call.
                        if (_offroadTickets.Contains(ticketId))
                        { 
                            Trace.TraceInformation("Проход вездехода, тип - {0}", type);
                            return "1";
                        }
                        switch (type)
                        {
                            // "confirm" answers "1" only when BeginPassage accepts the ticket.
                            case "confirm":
                                using (TurnstileClient client = new TurnstileClient())
                                {
                                    if (!client.BeginPassage(id, ticketId))
                                        return "0";
                                    else
                                        return "1";
                                }
                            // "event" reports the completed passage and always answers "1" unless
                            // the call throws.
                            case "event":
                                using (TurnstileClient client = new TurnstileClient())
                                {
                                    client.PassageComplete(id, ticketId);
                                }
                                return "1";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from a passage call logs only its message and answers "0".
                        Trace.TraceError(ex.Message);
                        return "0";
                    }
                }
                else
                {
                    Trace.TraceError("Передан невалидный идентификатор талона - {0}", key);
                    return "0";
                }
            }
  
            // Also reached when a valid key comes with a type other than "confirm" or "event".
            return "1";
        }

        /// <summary>
        /// StartPass.
        /// </summary>
        /// <param name="deviceId">id аттрибут из POST-запроса</param>
        /// <param name="ticketId">ticketId аттрибут из POST-запроса</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult StartPass(string deviceId, long ticketId)
        {
            try
            {
                using (TurnstileClient client = new TurnstileClient())
                {
                    // The JSON answer is "0" when BeginPassage accepts the ticket and "" when it
                    // refuses.
                    if (!client.BeginPassage(deviceId, ticketId))
                        return Json("");
                    else
                        return Json("0");
                }
            }
            catch (Exception ex)
            {
                // An exception gives the same "" as a refusal and is not logged.
                return Json("");
            }
        }

        /// <summary>
        /// CompletePass.
        /// </summary>
        /// <param name="deviceId">id аттрибут из POST-запроса</param>
        /// <param name="ticketId">ticketId аттрибут из POST-запроса</param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult CompletePass(string deviceId, Int64 ticketId)
        {
            try
            {
                using (TurnstileClient client = new TurnstileClient())
                {
                    // On success the answer is "", and on an exception it is the exception's
                    // message.
                    client.PassageComplete(deviceId, ticketId);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                return Json(ex.Message);
            }
            return Json("");
        }
     }
}
