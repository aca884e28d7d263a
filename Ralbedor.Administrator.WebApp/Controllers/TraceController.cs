/*
 * Shows trace log entries: Index loads the category list for the page, and the GetList post
 * returns one batch of TraceItem records for a category. The query uses the log store connection,
 * and the results are serialized through CustomJsonResult so dates follow its fixed format.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Administrator.WebApp.Formaters;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    [ 
        RalbedorAuthorize(Permissions="SystemTools:Open"),
        CasAuthorize(Permissions="SystemTools:Open"),
        ErrorHandling
    ]
    public class TraceController : Controller
    {
        private Kernel.Admin.Controller.TraceController _controller;

        public TraceController()
        {
            _controller = new Kernel.Admin.Controller.TraceController();
        }

        public ActionResult Index()
        {
            ViewBag.Categories = _controller.GetCategoryList(new StoreLogConnectionType());

            return View();
        }

        [HttpPost]
        public JsonResult GetList(int categoryID, int? startID, int? endID, string stringPattern)
        {
            // With no start id, int.MaxValue is used, so the query has no upper limit from the
            // client.
            if (!startID.HasValue)
                startID = int.MaxValue;

            // The batch size is fixed at 20 for every request.
            List<TraceItem> list = _controller.GetList(new StoreLogConnectionType(), categoryID, startID.Value, endID, stringPattern, 20);

            // CustomJsonResult is used instead of JsonResult so DateTime fields come out in its
            // explicit date format.
            return new CustomJsonResult { Data = list };
        }
    }
}
