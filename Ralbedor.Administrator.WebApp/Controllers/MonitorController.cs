/*
 * Serves the admin pages and JSON endpoints for monitors grouped by place: listing places and
 * their monitors, creating, editing and deleting monitors, and sending reload or voice-test
 * commands to a monitor device. Each action hands the work to a kernel controller and passes it a
 * fresh StoreConnectionType. The GET and POST Edit actions fill the same ViewBag lookups before
 * rendering, because the POST renders the form again rather than redirecting. Delete and Save pass
 * the current login from _userLogin. GetItem, Reload and TestVoice catch exceptions and return a
 * JSON object with a message field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Monitor;
using Ralbedor.Kernel.Common.Monitor.SpeakProvider;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Administrator.WebApp.Resources;
using DotNetCasClient.Security;
using DotNetCasClient;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    /// <summary>
    /// Both authorization attributes require the Settings:Edit permission, so every action below is
    /// reachable only with that permission.
    /// </summary>
    [ErrorHandling]
    [RalbedorAuthorize(Permissions = "Settings:Edit")]
    [CasAuthorize(Permissions = "Settings:Edit")]
    public class MonitorController : Controller
    {
        /// <summary>
        /// Fully qualified because this MVC controller has the same name as the kernel controller
        /// it wraps.
        /// </summary>
        private readonly Kernel.Admin.Controller.MonitorController _controller;
        private readonly Kernel.Admin.Controller.SectorController _sectorController;
        private readonly Kernel.Admin.Controller.PlaceController _placeController;
        private readonly WindowGroupController _windowGroupController;

        public MonitorController()
        {
            _controller = new Kernel.Admin.Controller.MonitorController();
            _sectorController = new Kernel.Admin.Controller.SectorController();
            _placeController = new Kernel.Admin.Controller.PlaceController();
            _windowGroupController = new WindowGroupController();
        }

        /// <summary>
        /// Picks the login by authentication provider: for Ralbedor it is the identity name; for
        /// Stub it is a new StubPrincipal, which is never null; otherwise it is the CAS principal,
        /// giving null when no one is signed in.
        /// </summary>
        private string _userLogin
        {
            get
            {
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor) return RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;

                var user = Settings.AuthenticationProvider() == AuthenticationProvider.Stub ? new StubPrincipal() : CasAuthentication.CurrentPrincipal;
                return (user != null) ? user.Assertion.PrincipalName : null;
            }
        }

        public ActionResult MonitorGroup()
        {
            var places = _placeController.GetList(new StoreConnectionType());
            return View(places);
        }

        /// <summary>
        /// The place name comes from the full place list; First throws if no place has this id, and
        /// the catch then shows the message and leaves monitors null, so the view gets a null
        /// model.
        /// </summary>
        public ActionResult Monitors(int id)
        {
            ViewBag.PlaceId = id;
            List<Monitor> monitors = null;
            try
            {
                ViewBag.PlaceName = _placeController.GetList(new StoreConnectionType()).First(n => n.ID == id).Name;
                monitors = _controller.GetList(new StoreConnectionType(), id);
            }
            catch (Exception ex)
            {
                ViewBag.ErrorMessage = ex.Message;  
            }

            // The trailing slash is ensured before appending, so a setting of "srv" yields
            // "srv/QueueTable/Index/" rather than "srvQueueTable/Index/".
            string path = ConfigTools.GetAppSetting("ConsumerWebAppServer");
            if (!path.EndsWith("/")) path += '/';
            ViewBag.MonitorPath = path + "QueueTable/Index/";

            return View(monitors);
        }

        /// <summary>
        /// Returns the monitors of place id as JSON with GET allowed; unlike GetItem, errors are
        /// not caught here.
        /// </summary>
        public JsonResult GetList(int id)
        {
            var monitors = _controller.GetList(new StoreConnectionType(), id);
            return new JsonResult {Data = monitors, JsonRequestBehavior = JsonRequestBehavior.AllowGet};
        }

        public JsonResult GetGroupList()
        {
            var places = _placeController.GetList(new StoreConnectionType());

            return new JsonResult {Data = places, JsonRequestBehavior = JsonRequestBehavior.AllowGet};
        }

        /// <summary>
        /// Delegates group editing to the Place editor and passes the MonitorGroup URL as
        /// mainPageUrl; a null id is forwarded unchanged.
        /// </summary>
        public ActionResult EditGroup(int? id)
        {
            return RedirectToAction("Edit", "Place", new {id, mainPageUrl = Url.Action("MonitorGroup")});
        }

        [HttpPost]
        public JsonResult Delete(int placeID, int uid)
        {
            // The result OK is returned only when Delete does not throw.
            _controller.Delete(new StoreConnectionType(), uid, _userLogin);
            return new JsonResult { Data = new { result = "OK" } };
        }
        
        /// <summary>
        /// A null uid means creating a new, empty Monitor. For an existing one, OldState is filled
        /// from GetState so the form carries the state as loaded. If loading fails, the model stays
        /// null and the view shows ErrorMessage.
        /// </summary>
        public ActionResult Edit(int? uid, int placeID)
        {
            Monitor monitor = null;
            if(uid.HasValue)
            {
                try
                {
                    monitor = _controller.Load(new StoreConnectionType(), uid.Value);
                    monitor.OldState = Kernel.Admin.Controller.MonitorController.GetState(monitor);
                }
                catch (Exception ex)
                {
                   ViewBag.ErrorMessage = ex.Message;
                   
                   Logger.Error("MonitorController.Edit(int uid="+uid+", int placeID ="+placeID+"): "+ex.Message, ex);
                }
            }
            else
            {
                monitor = new Monitor();
            }

            Kernel.Admin.Controller.MonitorTypeController monitorTypeController = new Kernel.Admin.Controller.MonitorTypeController();

            ViewBag.PlaceID = placeID;
            ViewBag.MonitorTypes = monitorTypeController.GetViews(new StoreConnectionType());
            ViewBag.MonitorQueueModes = _controller.GetMonitorQueueModeList(new StoreConnectionType());
            ViewBag.Sectors = _sectorController.GetPlaceSectors(new StoreConnectionType(), placeID);

            // Window groups are loaded in full and filtered in memory to this place, then
            // GetWindowList is called once per group and all windows are merged into one list for
            // the form.
            var windowGroups = _windowGroupController.GetList(new StoreConnectionType()).Where(item => item.PlaceID == placeID).ToList();
            var windows = new List<Window>();
            foreach (var wg in windowGroups)
            {
                windows.AddRange(_windowGroupController.GetWindowList(new StoreConnectionType(), wg.ID));
            }
            ViewBag.Windows = windows;

            return View(monitor);
        }

        /// <summary>
        /// Returns the GetState form of the monitor as JSON, or an object with only a message field
        /// if loading fails.
        /// </summary>
        public JsonResult GetItem(int uid)
        {
            try
            {
                var monitor = _controller.Load(new StoreConnectionType(),uid);
                var state = Kernel.Admin.Controller.MonitorController.GetState(monitor);
                return new JsonResult { Data = state, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                return new JsonResult { Data = new { message = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }

        /// <summary>
        /// Saves only when model binding is valid. A save failure is shown as a generic text, added
        /// to ModelState and written to both Logger and Trace. Success and failure both fall
        /// through to re-rendering the form with the submitted monitor.
        /// </summary>
        [HttpPost]
        public ActionResult Edit(Monitor monitor, int placeID)
        {
            if(ModelState.IsValid)
            {
                try
                {
                    _controller.Save(new StoreConnectionType(), monitor, _userLogin);
                }
                catch (Exception ex)
                {
                    ViewBag.ErrorMessage = MonitorTexts.SaveErrors;
                    Logger.Error("MonitorController.Edit(Monitor monitor, int placeID =" + placeID + "): " + ex.Message, ex);
                    ModelState.AddModelError("", ex.Message);
                    Trace.TraceError("MonitorController.Edit(placeID =" + placeID + ") error: " + ex);
                }
            }
            else
            {
                ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
            }

            // These lookups repeat the GET Edit ones because the re-rendered form needs the same
            // lists.
            Kernel.Admin.Controller.MonitorTypeController monitorTypeController = new Kernel.Admin.Controller.MonitorTypeController();

            ViewBag.PlaceID = placeID;
            ViewBag.MonitorTypes = monitorTypeController.GetViews(new StoreConnectionType());
            ViewBag.MonitorQueueModes = _controller.GetMonitorQueueModeList(new StoreConnectionType());
            ViewBag.Sectors = _sectorController.GetPlaceSectors(new StoreConnectionType(), placeID);

            var windowGroups = _windowGroupController.GetList(new StoreConnectionType()).Where(item => item.PlaceID == placeID).ToList();
            var windows = new List<Window>();
            foreach (var wg in windowGroups)
            {
                windows.AddRange(_windowGroupController.GetWindowList(new StoreConnectionType(), wg.ID));
            }
            ViewBag.Windows = windows;

            return View(monitor);
        }

        [HttpPost]
        public JsonResult Reload(int uid)
        {
            try
            {
                // Builds a SpeakingMonitor from the stored IP and Port and sends a reload through
                // the AndroidForMinix provider. Success returns JSON with no Data, so a caller can
                // tell failure by the presence of message.
                AndroidForMinix amProvider = new AndroidForMinix();
                Monitor stored = _controller.Load(new StoreConnectionType(), uid);
                SpeakingMonitor monitor = new SpeakingMonitor() { IPAdress = stored.IP, Port = stored.Port };
                amProvider.Reload(monitor);
                return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                 return new JsonResult { Data = new { message = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }

        [HttpPost]
        public JsonResult TestVoice(int uid, string text)
        {
            try
            {
                // Speak takes a list, so the single stored monitor is wrapped in a one-item list;
                // the text is passed through unchanged.
                AndroidForMinix amProvider = new AndroidForMinix();
                List<SpeakingMonitor> monitors = new List<SpeakingMonitor>();
                Monitor stored = _controller.Load(new StoreConnectionType(), uid);
                SpeakingMonitor monitor = new SpeakingMonitor() { IPAdress = stored.IP, Port = stored.Port };
                monitors.Add(monitor);
                amProvider.Speak(monitors, text);
                return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                return new JsonResult { Data = new { message = ex.Message }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }
    } 
}
