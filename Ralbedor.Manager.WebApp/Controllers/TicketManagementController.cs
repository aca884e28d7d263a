namespace Ralbedor.Manager.WebApp.Controllers
{
	// Using
	using System;
	using System.Web.Mvc;

	using Ralbedor.Kernel.BusinessLogic;
	using Ralbedor.Kernel.Common.Trace;
	using Ralbedor.Kernel.Exceptions;
	using Ralbedor.Kernel.Model;

	/// <summary>
	/// Контроллер управления талонами: поиск, история, возврат в очередь и отказ.
	/// </summary>
	[ViewAuthorize]
	[TicketManagementAuthorize]
	[ErrorHandling]
	public sealed class TicketManagementController : Controller
	{
		/// <summary>
		/// Управление менеджером.
		/// </summary>
		private ManagerManager _managerManager = new ManagerManager();

		/// <summary>
		/// После выполнения действия.
		/// </summary>
		/// <param name="filterContext">Контекст действия.</param>
		protected override void OnActionExecuted(ActionExecutedContext filterContext)
		{
			ZoneController.SetUserInfo(ViewBag);
			base.OnActionExecuted(filterContext);
		}

		// GET: /TicketManagement/
		public ActionResult Index()
		{
			return View();
		}

		/// <summary>
		/// Талоны, выданные начиная с даты, по номеру или идентификатору.
		/// </summary>
		[HttpPost]
		public JsonResult Find(DateTime startDate, string numberOrID)
		{
			return Json(this._managerManager.GetTicketsList(startDate, numberOrID));
		}

		/// <summary>
		/// Сведения о талоне и его история.
		/// </summary>
		[HttpPost]
		public JsonResult History(long ticketID)
		{
			return Json(this._managerManager.GetTicketHistory(ticketID));
		}

		/// <summary>
		/// Возврат талона в очередь.
		/// </summary>
		[HttpPost]
		public JsonResult ReturnToQueue(long ticketID)
		{
			return Execute(TicketAction.ManagerHoldOverToQueue, ticketID);
		}

		/// <summary>
		/// Отказ в обслуживании талона.
		/// </summary>
		[HttpPost]
		public JsonResult Refuse(long ticketID)
		{
			return Execute(TicketAction.ManagerRefuse, ticketID);
		}

		/// <summary>
		/// Действие менеджера над талоном; талон, уже не ожидающий и не обслуживаемый, — сообщение ядра об этом.
		/// </summary>
		private JsonResult Execute(TicketAction action, long ticketID)
		{
			if (this._managerManager.ExecuteAction(action, ticketID, ZoneController.CurrentUserLogin))
			{
				return Json(new { ok = true });
			}

			string number = this._managerManager.GetTicketHistory(ticketID).TicketNumber;
			return Json(new { ok = false, message = string.Format(WindowWarningException.TICKET_COMPLETED_MESSAGE, number) });
		}
	}
}
