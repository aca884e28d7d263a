/*
 * Exposes the device log held by the kernel-layer DeviceLogController to the admin web UI. Index
 * renders a view whose model is a CustomJsonResult wrapping the log list, GetList returns the same
 * list as JSON to GET requests, and Clear empties the log and answers "OK". Every call builds a
 * new StoreLogConnectionType(null), and every action needs the SystemTools:Open permission.
 */
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Administrator.WebApp.Formaters;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    [CasAuthorize(Permissions = "SystemTools:Open")]
    [ErrorHandling]
    public class DeviceLogController : Controller
    {
        #region Fields

        /// <summary>
        /// Written out in full because this web class has the same short name as the kernel
        /// controller it wraps.
        /// </summary>
        private readonly Ralbedor.Kernel.Admin.Controller.DeviceLogController _controller;

        #endregion Fields

        #region Constructors

        public DeviceLogController()
        {
            this._controller = new Ralbedor.Kernel.Admin.Controller.DeviceLogController();
        }

        #endregion Constructors

        #region Public Methods
        // GET: DeviceLog
        public ActionResult Index()
        {
            // The view's model is the JSON result object itself, not the bare list.
            return View(new CustomJsonResult
                {
                    Data = _controller.GetList(new StoreLogConnectionType(null))
                });
        }

        public JsonResult GetList()
        {
            return new CustomJsonResult
            {
                Data = _controller.GetList(new StoreLogConnectionType(null)),
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
        }

        /// <summary>
        /// Clear accepts only POST, but its reply still allows GET.
        /// </summary>
        [HttpPost]
        public JsonResult Clear()
        {
            _controller.Clear(new StoreLogConnectionType(null));
            return new JsonResult { Data = "OK", JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }
        #endregion Public Methods
    }
}
