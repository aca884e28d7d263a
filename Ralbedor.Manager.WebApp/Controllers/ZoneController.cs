/*
 * Serves the manager's zone pages: the zone list, a zone's sectors, a sector's windows, window
 * details and history as JSON, and forced logout of a window. Each page action first reads the
 * current user's "Zone:" permissions and passes them to PlaceController, so the data returned is
 * limited to those permissions. The user comes from RalbedorAuthenticationModule or, for other
 * providers, from a CAS or stub assertion. After every action, OnActionExecuted fills ViewBag with
 * the user's name and permission flags for the page header. Users with no zone permissions go
 * through RedirectIfUnauthorized.
 */
namespace Ralbedor.Manager.WebApp.Controllers
{
	// Using
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.Mvc;

	using DotNetCasClient;

	using Ralbedor.Kernel.BusinessLogic;
	using Ralbedor.Kernel.Common.Data;
	using Ralbedor.Kernel.Common.Trace;
	using Ralbedor.Kernel.Security;
	using Ralbedor.Kernel.Security.Implementation;
	using Ralbedor.Kernel.Security.Model;
	using Ralbedor.Kernel.Statistics.Controller;
	using Ralbedor.Kernel.Statistics.Model;
	using Ralbedor.Manager.WebApp.Code;
	using Ralbedor.Manager.WebApp.Extensions;
	using Ralbedor.Manager.WebApp.Models;
	using System.Web.Script.Serialization;
	using System.Diagnostics;

	/// <summary>
	/// Контроллер для работы с зонами.
	/// </summary>
	[ViewAuthorize]
	[ErrorHandling]
	public sealed class ZoneController : Controller
	{
		#region Private Fields
		/// <summary>
		/// Управление менеджером.
		/// </summary>
		private ManagerManager _managerManager;

		/// <summary>
		/// Контроллер для загрузки данных по сценам.
		/// </summary>
		private PlaceController _placeController;

		/// <summary>
		/// Сериализатор для работы со статусами формате webix
		/// </summary>
		JavaScriptSerializer _customJsonSerializer;

		#endregion

		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public ZoneController()
		{
			// The manager manager and place controller are created per controller instance, and
			// all actions on this instance share them.
			this._managerManager = new ManagerManager();

			this._placeController = new PlaceController();
			this._customJsonSerializer = new JavaScriptSerializer();
			// The enum converter is registered once here, so every JSON result built by
			// GenerateCustomJsonResult serializes enums through JavaScriptEnumConverter.
			_customJsonSerializer.RegisterConverters(new JavaScriptEnumConverter[] { new JavaScriptEnumConverter() });
		}

		#region Private Methods

		/// <summary>
		/// Сериализация объекта в json поддерживающий доп. форматы
		/// </summary>
		/// <param name="data">Данный для сериализации</param>
		/// <returns></returns>
		private ContentResult GenerateCustomJsonResult(object data)
		{
			// The body comes from the custom serializer and is sent with the R.MIME_JSON content
			// type, so it bypasses the default MVC JsonResult.
			return Content(this._customJsonSerializer.Serialize(data), R.MIME_JSON);
		}

		#endregion

		/// <summary>
		/// После выполнения действия.
		/// </summary>
		/// <param name="filterContext">Контекст действия.</param>
		protected override void OnActionExecuted(ActionExecutedContext filterContext)
		{
			// This runs after each action of this controller, before its result executes, so every
			// view gets the header data.
			SetUserInfo(ViewBag);
			base.OnActionExecuted(filterContext);
		}

		/// <summary>
		/// Имя пользователя и доступные ему разделы для шапки страниц.
		/// </summary>
		/// <param name="ViewBag">ViewBag страницы.</param>
		internal static void SetUserInfo(dynamic ViewBag)
		{
			var authProvider = Settings.AuthenticationProvider();
			if (authProvider == AuthenticationProvider.Ralbedor)
			{
				var principal = RalbedorAuthenticationModule.CurrentPrincipal;
				// The name is built as last, first and middle name. If all three are empty, the
				// result is only spaces and the check below falls back to the login name.
				ViewBag.Name = string.Format("{0} {1} {2}", principal.LastName, principal.FirstName, principal.MiddleName);
				if (string.IsNullOrWhiteSpace(ViewBag.Name))
				{
					ViewBag.Name = principal.Identity.Name;
				}

				// Each flag is true when at least one permission equals the matching constant. The
				// same three checks are repeated in the CAS branch against the assertion's
				// permission attribute.
				ViewBag.CanManageTickets = (from permission in principal.Permissions
											where permission == R.PERMISSION_TicketManagement
											select permission).Any();

				ViewBag.CanManageReports = (from permission in principal.Permissions
											where permission == R.PERMISSION_ReportManagement
											select permission).Any();

				ViewBag.CanManageWindows = (from permission in principal.Permissions
											where permission == R.PERMISSION_DeactivateWindow
											select permission).Any();
			}
			else
			{
				// The Stub provider uses a StubPrincipal. Any other provider uses the CAS
				// principal of the current request.
				var casPrincipal = (authProvider == AuthenticationProvider.Stub ? new StubPrincipal() : CasAuthentication.CurrentPrincipal);

				// Takes the first display-name value, or null if the attribute has no values.
				ViewBag.Name = casPrincipal.Assertion.Attributes[R.CLAIM_EmployeeDisplayName].FirstOrDefault();

				ViewBag.CanManageTickets = (from permission in casPrincipal.Assertion.Attributes[R.CLAIM_Permissions]
											where permission == R.PERMISSION_TicketManagement
											select permission).Any();

				ViewBag.CanManageReports = (from permission in casPrincipal.Assertion.Attributes[R.CLAIM_Permissions]
											where permission == R.PERMISSION_ReportManagement
											select permission).Any();

				ViewBag.CanManageWindows = (from permission in casPrincipal.Assertion.Attributes[R.CLAIM_Permissions]
											where permission == R.PERMISSION_DeactivateWindow
											select permission).Any();
			}
		}

		// GET: /Zone/
		public ActionResult Index()
		{
			// An empty list means the user holds no "Zone:" permission, so the user is treated as
			// unauthorized.
			List<string> moduleList = this._getZonePermissions();

			if(moduleList.Count==0)
				return RedirectIfUnauthorized();

			// Only zones matching the permitted module list come back. If none match, the user is
			// sent to the unauthorized result instead of an empty page.
			List<Place> zoneList = this._placeController.GetList(new StoreConnectionType(),moduleList);

			if(zoneList.Count==0)
				return RedirectIfUnauthorized();
			else
				return View(zoneList);
		}

		/// <summary>
		/// Keeps permissions that start with "Zone:" and returns the text after the first colon.
		/// For example, "Zone:12" gives "12", and "Zone:12:x" also gives "12". The CAS branch reads
		/// the attribute by the literal key "Permissions".
		/// </summary>
		private List<string> _getZonePermissions()
		{
			var authProvider = Settings.AuthenticationProvider();
			List<string> moduleList;

			if (authProvider == AuthenticationProvider.Ralbedor)
			{
				var principal = RalbedorAuthenticationModule.CurrentPrincipal;
				moduleList = principal.Permissions.Where(item => item.StartsWith("Zone:")).Select(item => item.Split(':')[1]).ToList();
			}
			else
			{
				var cas = (authProvider == AuthenticationProvider.Stub ? new StubPrincipal() : CasAuthentication.CurrentPrincipal);
				moduleList = cas.Assertion.Attributes["Permissions"].Where(item => item.StartsWith("Zone:")).Select(item => item.Split(':')[1]).ToList();
			}
			return moduleList;
		}
		public ActionResult Sectors(int zoneID)
		{
			List<string> moduleList = this._getZonePermissions();

			if (moduleList.Count==0)
				return RedirectIfUnauthorized();

			// Sectors of the zone are filtered by the same module list used for zones.
			List<PlaceSector> sectorList = this._placeController.GetSectorList(new StoreConnectionType(),zoneID,moduleList);


			
			ViewBag.ZoneID = zoneID;

			// The header is the first element of the statistic header list built for the zone with
			// no sector.
			ViewBag.Header = this._placeController.GetStatisticHeader(new StoreConnectionType(),zoneID,null)[0];

			// When exactly one sector is available, the sector page is skipped and the user goes
			// straight to that sector's windows. Zero sectors still render the view.
			if (sectorList.Count == 1)
			{
				return RedirectToAction(
					actionName: "Windows",
					routeValues: new { zoneID, sectorID = sectorList.First().ID }
				);
			}

			return View(sectorList);
		}

		public ActionResult Windows(int zoneID, int sectorID)
		{
			List<string> moduleList = this._getZonePermissions();
			if (moduleList.Count==0)
				return RedirectIfUnauthorized();

			ViewBag.ZoneID = zoneID;
			ViewBag.SectorID = sectorID;
			// Names holds the whole header list for the zone and sector pair, not just its first
			// element.
			ViewBag.Names = this._placeController.GetStatisticHeader(new StoreConnectionType(),zoneID,sectorID);
			List<PlaceWindow> windowsList = this._placeController.GetSectorWindowList(new StoreConnectionType(),sectorID,moduleList);
			return View(windowsList);
		}
		/// <summary>
		/// Деактивация окна
		/// </summary>
		/// <param name="windowID">ИД окна</param>
		/// <returns>в список окон</returns>
		[DeactivateWindowAuthorize]
		public ActionResult LogoutWindow(int windowID, int zoneID, int sectorID)
		{
			try
			{
				// The logout is recorded with the login of the user performing it. The redirect
				// returns the user to the same zone and sector window list.
				this._managerManager.Logout(windowID, CurrentUserLogin);
				return RedirectToAction("Windows", new { zoneID, sectorID });
			}
			catch (Exception err)
			{
				// The error is reported through Trace.Fail and then rethrown, so the ErrorHandling
				// attribute still handles it.
				Trace.Fail("АРМ Менеджера. LogoutWindow.", err.Message);
				throw;
			}
		}

		#region Private Properties

		/// <summary>
		/// Логин текущего пользователя.
		/// </summary>
		internal static string CurrentUserLogin
		{
			get
			{
				if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
				{
					return RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
				}

				// Uses the same provider choice as SetUserInfo. Only the principal name from the
				// assertion is returned, or null when there is no principal.
				var principal = (Settings.AuthenticationProvider() == AuthenticationProvider.Stub ? new StubPrincipal() : CasAuthentication.CurrentPrincipal);
				return (principal == null ? null : principal.Assertion.PrincipalName);
			}
		}

		#endregion

		/// <summary>
		/// Детализация по оператору
		/// </summary>
		/// <param name="id">ИД оператора</param>
		/// <returns>На страницу с детализацией</returns>
		[HttpPost]
		public ActionResult WindowDetail(Int32 id, DateTime? period = null)
		{
			// Details are loaded once, and every field of WindowDetailInfo is taken from that
			// snapshot.
			var details = this._placeController.GetWindowDetails(new StoreConnectionType(),id);
			var timeInState = details.TotalTimeInStatus;
			// StatusTime and TotalWorkTime use truncated total hours, so they can exceed 24. For
			// example, 26 h 5 min 3 s gives "26:05:03". Total is the sum of completed, refused and
			// held-over counts.
			var windowDetail = new WindowDetailInfo()
			{
				Id = id,
				HistoryPeriod = period ?? DateTime.Today,
				CurrentOperator = details.OperatorName,
				TicketNumber = details.TicketNumber,
				TicketService = details.TicketCurrentServiceName,
				Number = details.Number,
				Type = details.WindowType,
				PlaceName = details.PlaceName,
				SectorName = details.FullSectorName,
				ProcessingTimeAverage = details.ProcessingTimeAverage.GetTimeForManager().ToHtmlString(),
				WaitingTimeAverage = details.WaitingTimeAverage.GetTimeForManager().ToHtmlString(),
				WindowStatus = details.Status,
				WorkflowStatus = details.IdleStatus,
				StatusTime = Math.Truncate(timeInState.TotalHours).ToString("0") + ":" + timeInState.Minutes.ToString("00") + ":" + timeInState.Seconds.ToString("00"),
				TotalWorkTime = Math.Truncate(details.WorkingTime.TotalHours).ToString("0") + ":" + details.WorkingTime.Minutes.ToString("00") + ":" + details.WorkingTime.Seconds.ToString("00"),
				Services = details.AllowServices,
				Completed = details.Completed,
				Refused = details.Refused,
				Suspended = details.HoldOvered,
				Total = details.Completed + details.Refused + details.HoldOvered
			};
			// History is loaded for HistoryPeriod, which is today when no period is posted.
			windowDetail.History = this._placeController.GetWindowHistory(new StoreConnectionType(),id, windowDetail.HistoryPeriod);
			return GenerateCustomJsonResult(windowDetail);
		}

		/// <summary>
		/// Получить историю окна за определенный период
		/// </summary>
		/// <param name="windowId">ИД окна</param>
		/// <param name="period">Период в пределах суток</param>
		/// <returns></returns>
		public ActionResult GetWindowHistory(Int32 windowId, DateTime period)
		{
			// Returns the history list itself, serialized with the same enum-aware serializer as
			// WindowDetail.
			var data = this._placeController.GetWindowHistory(new StoreConnectionType(), windowId, period);
			return GenerateCustomJsonResult(data);
		}

		public ActionResult RedirectIfUnauthorized()
		{
			// Only the Ralbedor provider with a configured "RalbedorUnauthorizeUrl" gets a
			// redirect. Every other case returns HTTP 401.
			if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
			{
				string forbiddenUrl = ConfigTools.GetAppSetting("RalbedorUnauthorizeUrl");
				if (!string.IsNullOrEmpty(forbiddenUrl))
				{
					var request = HttpContext.Request;
					// For GET requests, the return URL is the current address. For other methods,
					// it is the Referer header, so a rejected POST sends the user back to the page
					// that made it.
					string requestUrl = (request.HttpMethod == "GET" ? request.Url.AbsoluteUri : request.Headers["Referer"]);
					return Redirect(RalbedorAuthenticationModule.AddReturnUrlAndCookieName(forbiddenUrl, requestUrl));
				}
				return new HttpUnauthorizedResult();
			}
			return new HttpUnauthorizedResult();
		}
	}
}
