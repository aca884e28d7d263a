/*
 * Serves the reports pages for services, tickets and windows, plus the POST actions that return
 * their data as JSON. The constructor creates one statistics manager per report area and a shared
 * serializer. Each data action calls its manager with a `StoreConnectionType` built from null. The
 * services actions reshape the result into a `Models.ServicesReport`; the tickets and windows
 * actions pass the manager's result through unchanged. After every action, `OnActionExecuted`
 * fills the ViewBag with the user's display name and three permission flags.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Kernel.Statistics.Controller;
using Ralbedor.Kernel.Statistics.Model;
using DotNetCasClient;
using DotNetCasClient.Security;
using Ralbedor.Manager.WebApp.Code;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Model;
using Ralbedor.Kernel.Common.Data;
using System.Web.Script.Serialization;
using Ralbedor.Kernel.Common.Trace;

namespace Ralbedor.Manager.WebApp.Controllers
{
	[ReportsAuthorize]
    [ErrorHandling]
    public class ReportsController : Controller
    {
        #region Attributes
        /// <summary>
        /// Created once per controller instance in the constructor and shared by the POST actions
        /// of each report area.
        /// </summary>
        private ServiceController _servicesManager;
        private TicketStallController _ticketsManager;
        private WindowController _windowsManager;


        /// <summary>
        /// Used by `GenerateCustomJsonResult` for the services and windows reports.
        /// </summary>
        private JavaScriptSerializer _customJsonSerializer;
        #endregion

        #region Constructors
        public ReportsController()
        {
            _servicesManager = new ServiceController();
            _ticketsManager = new TicketStallController();
            _windowsManager = new WindowController();


            // Setting MaxJsonLength to int.MaxValue lifts the serializer's default length limit,
            // so large reports are not refused for size.
            _customJsonSerializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
            // The registered converter is applied to every value of its handled type that this
            // serializer writes.
            _customJsonSerializer.RegisterConverters(new JavaScriptTimespanConverter[] { new JavaScriptTimespanConverter() });
        }
        #endregion

        /// <summary>
        /// Runs after every action, so each view can read the user's name and permission flags from
        /// the ViewBag. Each flag is true when the permission list contains the matching constant.
        /// </summary>
        protected override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            AuthenticationProvider authenticationProvider = Settings.AuthenticationProvider();
            if (authenticationProvider == AuthenticationProvider.Ralbedor)
            {
                RalbedorPrincipal currentPrincipal = RalbedorAuthenticationModule.CurrentPrincipal;
                // The display name is built in the order last, first, middle, separated by single
                // spaces.
                ViewBag.Name = currentPrincipal.LastName + " " + currentPrincipal.FirstName + " " + currentPrincipal.MiddleName;
                ViewBag.CanManageTickets = currentPrincipal.Permissions.Any(permission => permission == R.PERMISSION_TicketManagement);
                ViewBag.CanManageReports = currentPrincipal.Permissions.Any(permission => permission == R.PERMISSION_ReportManagement);
                ViewBag.CanManageWindows = currentPrincipal.Permissions.Any(permission => permission == R.PERMISSION_DeactivateWindow);
            }
            else
            {
                // The Stub provider substitutes a `StubPrincipal`; any other non-Ralbedor provider
                // reads the CAS principal of the current request.
                ICasPrincipal currentPrincipal = authenticationProvider == AuthenticationProvider.Stub ? new StubPrincipal()
                                                                                                       : CasAuthentication.CurrentPrincipal;
                // FirstOrDefault leaves the name null if the attribute holds no values.
                ViewBag.Name = currentPrincipal.Assertion.Attributes[R.CLAIM_EmployeeDisplayName].FirstOrDefault();
                ViewBag.CanManageTickets = currentPrincipal.Assertion.Attributes[R.CLAIM_Permissions].Any(permission => permission == R.PERMISSION_TicketManagement);
                ViewBag.CanManageReports = currentPrincipal.Assertion.Attributes[R.CLAIM_Permissions].Any(permission => permission == R.PERMISSION_ReportManagement);
                ViewBag.CanManageWindows = currentPrincipal.Assertion.Attributes[R.CLAIM_Permissions].Any(permission => permission == R.PERMISSION_DeactivateWindow);
            }

            base.OnActionExecuted(filterContext);
        }

        #region Service
        /// <summary>
        /// Writes the JSON through the custom serializer instead of the controller's built-in Json
        /// helper.
        /// </summary>
        private ContentResult GenerateCustomJsonResult(object data)
        {
            return Content(_customJsonSerializer.Serialize(data), R.MIME_JSON);
        }

        public ActionResult Services()
        {
            return View();
        }

        [HttpPost]
        public ActionResult ServicesSessionReport(Models.ServicesReportSessionFilter filter)
        {
            // Gets per-session figures for the single date given in the filter.
            ServiceReport sessionReport = _servicesManager.GetSessionReport(new StoreConnectionType(null), filter.SessionDate);
            Models.ServicesReport reportData = new Models.ServicesReport();
            // MetricIndex records each session's position, which is also its slot in every service
            // row's SessionMetrics array.
            reportData.Sessions = sessionReport.Sessions.Select((session, index) => new Models.ServicesReport.Session() { MetricIndex = index, Name = session.Name }).ToArray();
            if (sessionReport.Sessions.Any())
            {
                // Service rows come from the first session's groups, and each row gets one empty
                // Metrics per session. The loops below match groups across sessions by position,
                // so every session is expected to list the same groups in the same order.
                reportData.ReportItems = sessionReport.Sessions.First().ServiceWindowGroups.Select(service =>
                                                                            new Models.ServicesReport.Service()
                                                                            {
                                                                                Name = service.Name,
                                                                                SessionMetrics = reportData.Sessions.Select(session => new Models.ServicesReport.Metrics()).ToArray()
                                                                            }
                                                                       ).ToArray();
            }
            else
            {
                // With no sessions, the report has no rows and the loops below do nothing.
                reportData.ReportItems = new Models.ServicesReport.Service[0];
            }

            // Copies each group's counters into its row and session slot. For example, with 2
            // sessions and 3 services there are 3 rows with 2 metrics each, and session 1's group
            // 2 fills ReportItems[2].SessionMetrics[1].
            for (int sessionIndex = 0; sessionIndex < sessionReport.Sessions.Count; sessionIndex++)
            {
                for (int serviceIndex = 0; serviceIndex < sessionReport.Sessions[sessionIndex].ServiceWindowGroups.Count; serviceIndex++)
                {
                    ServiceWindowGroup sourceElement = sessionReport.Sessions[sessionIndex].ServiceWindowGroups[serviceIndex];
                    Models.ServicesReport.Metrics targetElement = reportData.ReportItems[serviceIndex].SessionMetrics[sessionIndex];

                    targetElement.CreatedCounter = sourceElement.Created;
                    targetElement.CompletedCounter = sourceElement.Completed;
                    targetElement.AverageWaitingTime = sourceElement.AvgWaiting;
                    targetElement.AverageProcessingTime = sourceElement.AvgProcessing;
                    targetElement.Presented = sourceElement.Present;
                    targetElement.Refused = sourceElement.Refused;
                }
            }

            return GenerateCustomJsonResult(reportData);
        }

        [HttpPost]
        public ActionResult ServicesPeriodReport(Models.ServicesReportPeriodFilter filter)
        {
            // Gets figures summed over the whole period instead of split by session.
            ServiceReport summarySessionReport = _servicesManager.GetSummarySessionReport(new StoreConnectionType(null), filter.PeriodStart, filter.PeriodEnd);
            Models.ServicesReport reportData = new Models.ServicesReport();
            // The period report has a single column whose name joins the session names, for
            // example "A + B". With no sessions the name is an empty string.
            reportData.Sessions = new Models.ServicesReport.Session[] { new Models.ServicesReport.Session() { MetricIndex = 0, Name = string.Join(" + ", summarySessionReport.Sessions.Select(s => s.Name)) } };
            // Each summary item becomes a row with one Metrics at index 0, matching the lone
            // session's MetricIndex. This keeps the period report in the same shape as the session
            // report.
            reportData.ReportItems = summarySessionReport.Summary.Select(sourceItem =>
                    new Models.ServicesReport.Service()
                    {
                        Name = sourceItem.Name,
                        SessionMetrics = new Models.ServicesReport.Metrics[]
                        {
                            new Models.ServicesReport.Metrics()
                                                                {
                                                                    CreatedCounter = sourceItem.Created,
                                                                    CompletedCounter = sourceItem.Completed,
                                                                    AverageWaitingTime = sourceItem.AvgWaiting,
                                                                    AverageProcessingTime = sourceItem.AvgProcessing,
                                                                    Refused = sourceItem.Refused,
                                                                    Presented = sourceItem.Present
                                                                }
                        }
                    }
                                                      ).ToArray();
            return GenerateCustomJsonResult(reportData);
        }
        #endregion

        #region Tickets
        public ActionResult Tickets()
        {
            return View();
        }

        [HttpPost]
        public JsonResult TicketsReport(Models.ServicesFilter filter)
        {

            // Uses the built-in Json result rather than the custom serializer, so the raised
            // length limit and the registered converter do not apply here.
            var result = _ticketsManager.GetSummaryReport(new StoreConnectionType(null), filter.PeriodStart, filter.PeriodEnd);
            return Json(result);
        }
        #endregion

        #region Windows
        public ActionResult Windows()
        {
            return View();
        }

        [HttpPost]
        public ActionResult WindowsReport(DateTime date, SessionPeriod sessionPeriod)
        {
            // The report for the given date and session period is serialized as returned, with no
            // reshaping.
            var result = _windowsManager.GetReport(new StoreConnectionType(null), date, sessionPeriod);
            return GenerateCustomJsonResult(result);
        }
        #endregion
    }
}
