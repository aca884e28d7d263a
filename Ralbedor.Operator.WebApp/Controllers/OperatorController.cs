/*
 * Serves the operator page for one service window and the JSON endpoints that page calls to list,
 * call, start, complete, suspend, cancel and find tickets, and to pause or resume the window.
 * Index authenticates through one of three providers, extracts the "Zone:" and "Ticket:"
 * permissions, checks the window's zone against them, registers the operator's login and renders
 * the view. For every other action except RedirectIfUnauthorized and Help, OnActionExecuting
 * stores the bound "model" argument in _currentWindow before the action body runs. Most actions
 * read the window id from that field. Ticket actions pass a TicketAction and the login from
 * _userLogin to WindowManager.Execute, and turn both failures and exceptions into a Ticket that
 * carries ErrorMessage. Announcement requests go through one static SpeakingMonitorManager shared
 * by all requests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DotNetCasClient;
using DotNetCasClient.Security;
using Ralbedor.Kernel.BusinessLogic;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Action.Window;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Operator.WebApp.Models;
using Ralbedor.Operator.WebApp;
using Ralbedor.Operator.WebApp.Resources;
using Ralbedor.Kernel.BusinessLogic.Controller;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Operator.WebApp.Controllers
{
    /// <summary>
    /// Under the default MVC controller factory, each request gets a new instance of this
    /// controller, so the instance fields below hold only the current request's state. The static
    /// _speakingManager is the one exception.
    /// </summary>
    [ErrorHandling]
    public class OperatorController : Controller
    {
        private const string WindowModelVarName = "Window";

        /// <summary>
        /// Created in the constructor and used for every settings read, list query, pause or resume
        /// call and ticket action in this controller.
        /// </summary>
        private WindowManager _windowManager;
        /// <summary>
        /// Set either by Index or by OnActionExecuting. Actions dereference it without a null
        /// check, so an action that reaches it without either of those having run would fail.
        /// </summary>
        private WindowModel _currentWindow;
        /// <summary>
        /// Captured once per instance from the "Operator" trace source switch. Verbose traces below
        /// are written only when this level includes the Verbose flag.
        /// </summary>
        private SourceLevels _configuredTraceLevels;

        /// <summary>
        /// Resolves the operator's login name each time it is read. The branches follow the same
        /// provider choice that Index makes.
        /// </summary>
        private string _userLogin
        {
            get
            {
                // The module-based provider supplies the name straight from its current
                // principal's identity.
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                {
                   return RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name;
                }
                // Stub mode builds a fresh StubPrincipal. Otherwise the CAS client's principal for
                // the current request is used.
                ICasPrincipal principal = Settings.AuthenticationProvider() == AuthenticationProvider.Stub
                                              ? new StubPrincipal()
                                              : CasAuthentication.CurrentPrincipal;
                // A missing CAS principal yields a null login, which is then passed on to
                // WindowManager.Execute and to the trace text.
                return principal == null ? null : principal.Assertion.PrincipalName;
            }
        }

        /// <summary>
        /// Static, so a single instance is shared by every request and every controller instance in
        /// the application.
        /// </summary>
        static SpeakingMonitorManager _speakingManager = new SpeakingMonitorManager();

        public OperatorController()
        {
            // Создаем экземпляр менеджера окон
            _windowManager = new WindowManager();
            // The switch level comes from configuration for the trace source named "Operator", the
            // same category used in the Trace.Write calls below.
            var operatorTrace = new TraceSource("Operator");
            _configuredTraceLevels = operatorTrace.Switch.Level;
        }

        /// <summary>
        /// Экшн используется при запуске программы.
        /// </summary>
        /// <param name="windowId">Id окна</param>
        /// <returns></returns>
        public ActionResult Index(int? windowId)
        {
            try
            {
                // Each entry to the page is logged before any authentication check, including
                // requests that are later denied.
                Trace.Write("Operator.Index: windowId=" + windowId, "Operator");
                // проверять авторизованность 
                // получаем имя пользователя для авторизации
                IList<string> operatorPermissions;
                string login;
                string employeeName;
                var zonesPermissions = new List<string>();
                string userName;
                // The two branches fill login, employeeName and operatorPermissions in different
                // ways. Both branches deny access when no "Zone:" permission exists, but the
                // module branch answers with RedirectIfUnauthorized while the CAS and stub branch
                // renders the AccessDenied view.
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
                {
                    var userPrincipal = RalbedorAuthenticationModule.CurrentPrincipal;
                    if (userPrincipal != null && userPrincipal.Permissions != null)
                    {
                        login = userPrincipal.Identity.Name;
                        // Joins last, first and middle names with single spaces. For example, "A",
                        // "B" and "C" give "A B C". A null part is concatenated as empty, so the
                        // spaces around it remain.
                        employeeName = userPrincipal.LastName + " " + userPrincipal.FirstName + " " +
                                       userPrincipal.MiddleName;
                        operatorPermissions = userPrincipal.Permissions;
                        Trace.Write("Operator.Index: windowId=" + windowId + ", login user name is " +
                                    userPrincipal.Identity.Name, "Operator");
                        // String.Join runs only when this line is reached, but WriteIf discards
                        // the text unless Verbose is configured.
                        Trace.WriteIf(_configuredTraceLevels.HasFlag(SourceLevels.Verbose),
                                      "Operator.Index: Permissions is: " +
                                      String.Join(", ", userPrincipal.Permissions), "Operator");

                        // Keeps only the permissions that start with "Zone:" and takes the segment
                        // after the first colon. For example, "Zone:North" becomes "North", and
                        // "Zone:A:B" becomes "A", because anything after a second colon is
                        // dropped.
                        zonesPermissions = userPrincipal.Permissions.Where(item => item.StartsWith("Zone:")).Select(
                            item => item.Split(':')[1]).ToList();
                        // Without any zone the operator could not match any window's zone, so the
                        // request is denied here before the window is even loaded.
                        if (zonesPermissions.Count == 0)
                        {
                            Trace.TraceError("Operator.Index: Can't find zone permissions, access denied.");
                            return RedirectIfUnauthorized();
                        }

                    }
                    else
                    {
                        Trace.TraceError("Operator.Index: Can't read permissions for user, access denied.");
                        return RedirectIfUnauthorized();
                    }
                }
                else
                {
                    // The stub principal lets the page run without a CAS server. Its assertion
                    // then supplies the permissions and the names.
                    ICasPrincipal principal = Settings.AuthenticationProvider() == AuthenticationProvider.Stub
                                                  ? new StubPrincipal()
                                                  : CasAuthentication.CurrentPrincipal;
                    if (principal != null && principal.Assertion != null)
                    {
                        // Permissions arrive as a multi-valued assertion attribute, one entry per
                        // permission string.
                        operatorPermissions = principal.Assertion.Attributes["Permissions"];
                        login = principal.Assertion.PrincipalName;
                        // FirstOrDefault leaves employeeName null when the attribute has no
                        // values.
                        employeeName = principal.Assertion.Attributes["EmployeeDisplayName"].FirstOrDefault();
                        Trace.Write("Operator.Index: windowId=" + windowId + ", login user name is " +
                                    principal.Assertion.PrincipalName, "Operator");
                        Trace.WriteIf(_configuredTraceLevels.HasFlag(SourceLevels.Verbose),
                                      "Operator.Index: Permissions is: " + String.Join(", ", operatorPermissions), "Operator");

                        // Same "Zone:" extraction as in the module branch, applied to the CAS
                        // attribute values.
                        zonesPermissions = operatorPermissions.Where(item => item.StartsWith("Zone:")).Select(
                            item => item.Split(':')[1]).ToList();
                        if (zonesPermissions.Count == 0)
                        {
                            Trace.TraceError("Operator.Index: Can't find zone permissions, access denied.");
                            return ShowAccessDenied(Messages.ZoneCantReadPermissions);
                        }

                    }
                    else
                    {
                        Trace.TraceError("Operator.Index: Can't read permissions for user, access denied.");
                        return ShowAccessDenied(Messages.ZoneCantReadPermissions);
                    }
                }

                // A null or zero window id is rejected only after authentication, so the trace can
                // include the login of the user who opened the page without a window.
                if (!windowId.HasValue || windowId.Value == 0)
                {
                    Trace.TraceError("Operator.Index: empty windowId. Login=" + login);
                    return ShowAccessDenied(Messages.EmptyWindowId);
                }

                // Создаем элемент модели, представляющий окошко с рабочими параметрами
                var windowModel = new WindowModel { WindowId = (int)windowId, UserName = login };

                // Получаем и заполняем настройки текущего окошка
                windowModel.Window = _windowManager.GetWindowSettings(windowModel.WindowId);
                _currentWindow = windowModel;
                _currentWindow.UserName = employeeName;

                // Проверяем, что зона окошка совпадает с одной из зон оператора
                if (!zonesPermissions.Contains(_currentWindow.Window.Zone))
                {
                    Trace.TraceError("Нет доступа. Zone={0} windowID={1}", _currentWindow.Window.Zone, windowModel.WindowId);
                    return ShowAccessDenied(Messages.ZoneAccessDenied);
                }

                // Обработать "экшн" (пользовательское действие в контексте авторизованного пользователя и его группы)
                List<string> permissionsWithoutZone = operatorPermissions.Where(item => item.StartsWith("Ticket:")).Select(
                    item => item.Split(':')[1]).ToList();

                // The flags are computed here and placed in ViewBag for the Index view.
                ViewBag.CanCallAnyTicket = permissionsWithoutZone.Contains("CallAnyTicket");

                ViewBag.CanSuspendAssignTickets = permissionsWithoutZone.Contains("SuspendAssignTickets");

                // Stub mode logs off through StubLogout. The other providers go through PreLogOff.
                // Both receive the window id as the route id.
                if (Settings.AuthenticationProvider() == AuthenticationProvider.Stub)
                    ViewBag.LogoffUrl = Url.Action("StubLogout", "Account", new { id = _currentWindow.WindowId });
                else
                    ViewBag.LogoffUrl = Url.Action("PreLogOff", "Account", new { id = _currentWindow.WindowId });

                // Регистрация входа оператора в окно
                var wm = new WindowManager();
                // Registers the operator in the window with both the login and the display name.
                // This happens only after every access check above has passed.
                wm.Login(_currentWindow.WindowId, login, employeeName);

                // Settings are read again after the login call, so the view gets the settings as
                // they stand after the login was registered.
                windowModel.Window = _windowManager.GetWindowSettings(windowModel.WindowId);

                return View(windowModel);
            }
            catch (Exception ex)
            {
                // Logs the message and the full exception text. The bare throw then rethrows with
                // the original stack trace intact.
                System.Diagnostics.Trace.TraceError("Operator.Index exception: {0}, {1}", ex.Message, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Renders the shared AccessDenied view with the given message in ViewBag.Message. The
        /// response is a normal view, not an HTTP error status.
        /// </summary>
        private ActionResult ShowAccessDenied(string message)
        {
            ViewBag.Message = message;
            return View("AccessDenied");
        }

        /// <summary>
        /// Переадресация пользователя, не прошедшего аутентификацию (SOA-9690)
        /// </summary>
        /// <returns></returns>
        public ActionResult RedirectIfUnauthorized()
        {
            // Only the module-based provider can redirect to a configured login page. All other
            // cases answer with HTTP 401.
            if (Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor)
            {
                var ralbedorUnauthorizeUrl =
                    Ralbedor.Kernel.Security.Implementation.ConfigTools.GetAppSetting("RalbedorUnauthorizeUrl");
                // With the "RalbedorUnauthorizeUrl" setting absent or empty, the module provider
                // also falls back to a plain 401.
                if (!string.IsNullOrEmpty(ralbedorUnauthorizeUrl))
                {
                    var request = HttpContext.Request;
                    // For a GET request the user can come back to the requested URL itself. For
                    // other methods the Referer header is used instead, which may be null when the
                    // client sends none.
                    string returnUrl = request.HttpMethod == "GET" ? request.Url.AbsoluteUri : request.Headers["Referer"];
                    return Redirect(RalbedorAuthenticationModule.AddReturnUrlAndCookieName(ralbedorUnauthorizeUrl, returnUrl));
                }
                else
                {
                    // An HttpUnauthorizedResult sets status 401. Any redirect to a login page that
                    // follows is up to the configured authentication.
                    return new HttpUnauthorizedResult();
                }
            }
            // отдаём 401
            return new HttpUnauthorizedResult();
        }

        /// <summary>
        ///  Получение модели окна из параметров действия и трассировка вызова
        /// </summary>
        /// <param name="filterContext"></param>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The three excluded actions have no "model" parameter to read. "Index" is matched
            // ignoring case, while the other two names must match exactly.
            if (string.Compare(filterContext.ActionDescriptor.ActionName, "Index", true) != 0 &&
                 filterContext.ActionDescriptor.ActionName != "RedirectIfUnauthorized" &&
                 filterContext.ActionDescriptor.ActionName != "Help")
            {
                // The cast object is the same instance the action receives as its model argument,
                // so _currentWindow and model refer to one object within the action.
                _currentWindow = (WindowModel)filterContext.ActionParameters["model"];
                // The string.Format, including the _userLogin lookup, is evaluated even when the
                // verbose flag is off, because WriteIf only decides whether to write the text.
                Trace.WriteIf(_configuredTraceLevels.HasFlag(SourceLevels.Verbose),
                              string.Format("Executing action: {0}, windowId={1}, login={2}",
                                            filterContext.ActionDescriptor.ActionName, _currentWindow.WindowId, _userLogin), "Operator");
            }
        }

        protected override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            base.OnActionExecuted(filterContext);
        }

        /// <summary>
        /// Получение списка своих талонов
        /// </summary>
        /// <param name="model">модель</param>
        /// <returns></returns>
        public JsonResult GetOtherTickets(WindowModel model)
        {
            // Despite the summary, the list comes from GetSectorList for this window, not from
            // GetTickets. The mapping below matches the one in GetTickets.
            List<WindowTicket> tickets = _windowManager.GetSectorList(_currentWindow.WindowId);

            // Copies the WindowTicket fields into the Ticket objects sent to the client. The "0"
            // format prints the window number with no decimal part, so 5 becomes "5".
            List<Ticket> list = tickets.Select(item => new Ticket
            {
                Id = item.TicketID,
                TicketNumber = item.Number,
                Status = item.Status,
                ServiceName = item.ServiceName,
                WindowId = item.WindowID,
                WindowName = item.WindowNumber.ToString("0")
            }).ToList();

            // JsonRequestBehavior is left at its default, so MVC refuses to return this result to
            // a GET request. The same holds for every JsonResult in this controller.
            return new JsonResult {Data = list};
        }

        /// <summary>
        /// Получение списка всех талонов занятых окнами
        /// </summary>
        /// <param name="model">модель</param>
        /// <returns></returns>
        public JsonResult GetWindowTickets(WindowModel model)
        {
            List<Ticket> list = GetTickets();

            return new JsonResult { Data = list };
        }

        /// <summary>
        /// Shared by GetWindowTickets and GetWindowTicketsWithCurrent. It returns the window's own
        /// list for single-service queue windows and the held-over list for every other queue type.
        /// </summary>
        private List<Ticket> GetTickets()
        {
            // The model bound from a JSON request may arrive without Window. The settings are then
            // loaded and cached on the model, because QueueType is needed below.
            if (_currentWindow.Window == null)
            {
                _currentWindow.Window = _windowManager.GetWindowSettings(_currentWindow.WindowId);
            }

            List<WindowTicket> tickets = _currentWindow.Window.QueueType == WindowQueueType.SingleServiceByQueue
                                            ? _windowManager.GetWindowList(_currentWindow.WindowId)
                                            : _windowManager.GetWindowHoldOverList(_currentWindow.WindowId);

            // Uses the same WindowTicket-to-Ticket mapping as the other list actions.
            List<Ticket> list = tickets.Select(item => new Ticket
            {
                Id = item.TicketID,
                TicketNumber = item.Number,
                Status = item.Status,
                ServiceName = item.ServiceName,
                WindowId = item.WindowID,
                WindowName = item.WindowNumber.ToString("0")
            }).ToList();
            return list;
        }

        /// <summary>
        /// Получение списка всех талонов занятых окнами и талона к которому привязано окно на данный момент
        /// </summary>
        /// <param name="model">модель</param>
        /// <returns></returns>
        public JsonResult GetWindowTicketsWithCurrent(WindowModel model)
        {
            List<Ticket> list = GetTickets();

            // model is the same object as _currentWindow, set in OnActionExecuting, so this asks
            // about the same window as the list above.
            WindowTicket current = _windowManager.GetCurrentActiveTicket(model.WindowId);
            // A window with no active ticket sends CurrentTicket as null next to the list.
            var currentTckt = current == null ? null : new Ticket
            {
                Id = current.TicketID,
                TicketNumber = current.Number,
                Status = current.Status,
                ServiceName = current.ServiceName,
                WindowId = current.WindowID,
                WindowName = current.WindowNumber.ToString("0")
            };
            // Wraps the list and the current ticket in one OperatorViewModelJson, so the client
            // gets both in a single response.
            return new JsonResult
            {
                Data = new OperatorViewModelJson
                {
                    Tickets = list,
                    CurrentTicket = currentTckt
                }
            };
        }

        /// <summary>
        /// Получение списка своих талонов и талона к которому привязано окно на данный момент
        /// </summary>
        /// <param name="model">модель</param>
        /// <returns></returns>
        public JsonResult GetOtherTicketsWithCurrent(WindowModel model)
        {
            // Same sector list and mapping as GetOtherTickets, extended with the current active
            // ticket below.
            List<WindowTicket> tickets = _windowManager.GetSectorList(_currentWindow.WindowId);

            List<Ticket> list = tickets.Select(item => new Ticket
            {
                Id = item.TicketID,
                TicketNumber = item.Number,
                Status = item.Status,
                ServiceName = item.ServiceName,
                WindowId = item.WindowID,
                WindowName = item.WindowNumber.ToString("0")
            }).ToList();

            // Same current-ticket lookup as GetWindowTicketsWithCurrent. A null result becomes a
            // null CurrentTicket.
            WindowTicket current = _windowManager.GetCurrentActiveTicket(model.WindowId);
            var currentTckt = current == null ? null : new Ticket
            {
                Id = current.TicketID,
                TicketNumber = current.Number,
                Status = current.Status,
                ServiceName = current.ServiceName,
                WindowId = current.WindowID,
                WindowName = current.WindowNumber.ToString("0")
            };
            return new JsonResult
            {
                Data = new OperatorViewModelJson
                {
                    Tickets = list,
                    CurrentTicket = currentTckt
                }
            };
        }

        /// <summary>
        /// Вызов следующего талона
        /// </summary>
        /// <param name="model">модель</param>
        /// <returns></returns>
        public JsonResult CallNext(WindowModel model)
        {
            try
            {
                // A null ticket id lets TicketAction.Next pick the ticket. The login is resolved
                // again through _userLogin for this call.
                WindowActionResult result = _windowManager.Execute(null, _currentWindow.WindowId, TicketAction.Next, _userLogin);
                if (!result.IsSuccess)
                {
                    string errorMsg = result.Message;

                    //Попытка вызова из пустой очереди - проверятем есть ли в загашнике непройдленные
                    if (result.IsQueueEmpty)
                    {
                        // On an empty queue the held-over list is checked. If it has one or more
                        // tickets, the message is replaced so the operator is told that suspended
                        // tickets remain.
                        List<WindowTicket> hold = _windowManager.GetWindowHoldOverList(_currentWindow.WindowId);
                        if (hold.Count > 0)
                        {
                            errorMsg = Messages.QueueEmptyHasSuspended;
                        }
                    }

                    // A failed call returns a Ticket that carries only ErrorMessage, with its
                    // other fields left at their defaults.
                    return new JsonResult { Data = new Ticket { ErrorMessage = errorMsg } };
                }

                // On success the ticket is reported as WindowWaiting, using the id, number and
                // service name from the action result rather than a fresh read.
                return new JsonResult
                {
                    Data = new Ticket
                    {
                        Id = result.TicketID,
                        TicketNumber = result.Number,
                        ServiceName = result.ServiceName,
                        Status = TicketStatus.WindowWaiting,
                        WindowId = _currentWindow.WindowId
                    }
                };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.CallNext (windowId=" + _currentWindow.WindowId + ")" + ex.Message);
                // IsException tells the client that an exception occurred, not a refusal from the
                // ticket logic.
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Вызов отложенного или перенаправленного талона
        /// </summary>
        /// <param name="model">модель</param>
        /// <param name="ticketId">id талона</param>
        /// <returns></returns>
        public JsonResult InvokeSuspendedTicket(WindowModel model, int ticketId)
        {
            Trace.Write("InvokeSuspendedTicket (windowId=" + _currentWindow.WindowId + ")", "Operator");
            try
            {
                // TakeHoldOver pulls the chosen held-over ticket into this window. The response
                // has the same shape as CallNext's.
                WindowActionResult result = _windowManager.Execute(ticketId, _currentWindow.WindowId, TicketAction.TakeHoldOver, _userLogin);
                if (!result.IsSuccess)
                {
                    return new JsonResult { Data = new Ticket { ErrorMessage = result.Message } };
                }
                return new JsonResult
                {
                    Data = new Ticket
                    {
                        Id = result.TicketID,
                        TicketNumber = result.Number,
                        ServiceName = result.ServiceName,
                        Status = TicketStatus.WindowWaiting,
                        WindowId = _currentWindow.WindowId
                    }
                };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.InvokeSuspendedTicket (windowId=" + _currentWindow.WindowId + ")" + ex.Message);
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Вызов выбранного мэром талона
        /// </summary>
        /// <param name="model">модель</param>
        /// <param name="ticketId">id талона</param>
        /// <returns></returns>
        public JsonResult InvokeTicket(WindowModel model, int ticketId)
        {
            try
            {
                // CallTicket calls the specific ticket chosen in the list. The success shape is
                // the same as CallNext's.
                WindowActionResult result = _windowManager.Execute(ticketId, _currentWindow.WindowId, TicketAction.CallTicket, _userLogin);
                if (!result.IsSuccess)
                {
                    return new JsonResult { Data = new Ticket { ErrorMessage = result.Message } };
                }
                return new JsonResult
                {
                    Data = new Ticket
                    {
                        Id = result.TicketID,
                        TicketNumber = result.Number,
                        ServiceName = result.ServiceName,
                        Status = TicketStatus.WindowWaiting,
                        WindowId = _currentWindow.WindowId
                    }
                };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.InvokeTicket (windowId=" + _currentWindow.WindowId + ")" + ex.Message);
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Обслуживать талон
        /// </summary>
        /// <param name="model">модель</param>
        /// <param name="ticketId">id талона</param>
        /// <returns></returns>
        public JsonResult StartTicket(WindowModel model, int ticketId)
        {
            try
            {
                // A started ticket is reported as WindowProcessing instead of WindowWaiting.
                WindowActionResult result = _windowManager.Execute(ticketId, _currentWindow.WindowId, TicketAction.Start, _userLogin);
                if (!result.IsSuccess)
                {
                    return new JsonResult { Data = new Ticket { ErrorMessage = result.Message } };
                }
                return new JsonResult { Data = new Ticket { Id = result.TicketID, TicketNumber = result.Number, ServiceName = result.ServiceName, Status = TicketStatus.WindowProcessing, WindowId = _currentWindow.WindowId } };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.StartTicket (windowId=" + _currentWindow.WindowId + ")" + ex.Message);
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Завершить обслуживание
        /// </summary>
        /// <param name="model">модель</param>
        /// <param name="ticketId">id талона</param>
        /// <returns></returns>
        public JsonResult CompleteTicket(WindowModel model, int ticketId)
        {
            try
            {
                WindowActionResult result = _windowManager.Execute(ticketId, _currentWindow.WindowId, TicketAction.Complete, _userLogin);
                if (!result.IsSuccess)
                {
                    return new JsonResult { Data = new Ticket { ErrorMessage = result.Message } };
                }
                // A successful complete returns plain false instead of a ticket. The client tells
                // success from failure by whether the data is a Ticket with ErrorMessage.
                // SuspendTicket, SuspendTicketToQueue and CancelTicket respond the same way.
                return new JsonResult { Data = false };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.CompleteTicket (windowId=" + _currentWindow.WindowId + ")" + ex.Message);
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Отложить обслуживание
        /// </summary>
        /// <param name="model">модель</param>
        /// <param name="ticketId">id талона</param>
        /// <returns></returns>
        public JsonResult SuspendTicket(WindowModel model, int ticketId)
        {
            try
            {
                // HoldOver suspends the ticket for this window. SuspendTicketToQueue below uses
                // HoldOverToQueue instead.
                WindowActionResult result = _windowManager.Execute(ticketId, _currentWindow.WindowId, TicketAction.HoldOver, _userLogin);
                if (!result.IsSuccess)
                {
                    return new JsonResult { Data = new Ticket { ErrorMessage = result.Message } };
                }
                return new JsonResult { Data = false };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.SuspendTicket (windowId=" + _currentWindow.WindowId + ")" + ex.Message);
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Отложить обслуживание в общую очередь
        /// </summary>
        /// <param name="model">модель</param>
        /// <param name="ticketId">id талона</param>
        /// <returns></returns>
        public JsonResult SuspendTicketToQueue(WindowModel model, int ticketId)
        {
            try
            {
                // Identical to SuspendTicket except for the TicketAction passed. The error trace
                // reuses the SuspendTicket label.
                WindowActionResult result =
                    _windowManager.Execute(ticketId, _currentWindow.WindowId, TicketAction.HoldOverToQueue, _userLogin);
                if (!result.IsSuccess)
                {
                    return new JsonResult { Data = new Ticket { ErrorMessage = result.Message } };
                }
                return new JsonResult { Data = false };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.SuspendTicket (windowId=" + _currentWindow.WindowId + ")" +
                                 ex.Message);
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Отменить обслуживание
        /// </summary>
        /// <param name="model">модель</param>
        /// <param name="ticketId">id талона</param>
        /// <param name="refusalCauseId">причина отмены</param>
        /// <param name="refusalComment">комментарий</param>
        /// <returns></returns>
        public JsonResult CancelTicket(WindowModel model, int ticketId,
            int? refusalCauseId = null, string refusalComment = null)
        {
            try
            {
                // A refusal parameter is built only when a cause id was sent. Without one, Execute
                // gets null and the comment is ignored.
                var parameter = refusalCauseId.HasValue
                    ? (IActionParameter)
                    (new RefuseParameter() { TicketRefuseReasonID = refusalCauseId.Value, Comment = refusalComment })
                    : null;
                WindowActionResult result = _windowManager.Execute(ticketId, _currentWindow.WindowId, TicketAction.Refuse, _userLogin, parameter);
                if (!result.IsSuccess)
                {
                    return new JsonResult { Data = new Ticket { ErrorMessage = result.Message } };
                }
                return new JsonResult { Data = false };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.CancelTicket (windowId=" + _currentWindow.WindowId + ")" + ex.Message);
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Поиск номерка по номеру
        /// </summary>
        /// <param name="model">Модель</param>
        /// <param name="search">Номер талона</param>
        /// <returns></returns>
        public JsonResult FindTask(WindowModel model, string search)
        {
            try
            {
                // Looks up the typed number in the context of this window. A null result is turned
                // into the formatted "not found" message containing the search text.
                WindowTicket wt = _windowManager.FindTicketByNumber(_currentWindow.WindowId, search);
                return wt != null
                            ? new JsonResult
                            {
                                Data = new Ticket
                                {
                                    Id = wt.TicketID,
                                    TicketNumber = wt.Number,
                                    ServiceName = wt.ServiceName,
                                    Status = wt.Status,
                                    WindowId = wt.WindowID,
                                    WindowName = wt.WindowNumber.ToString("0")
                                }
                            }
                            : new JsonResult { Data = new Ticket { ErrorMessage = string.Format(Messages.TicketNumberNotFound, search) } };
            }
            catch (Exception ex)
            {
                Trace.TraceError("OperatorController.FindTask (windowId=" + _currentWindow.WindowId + ")" + ex.Message);
                return new JsonResult { Data = new Ticket { ErrorMessage = ex.Message, IsException = true } };
            }
        }

        /// <summary>
        /// Excluded in OnActionExecuting, so it runs without a bound window model and returns the
        /// shared help markup as a partial view.
        /// </summary>
        public PartialViewResult Help()
        {
            return PartialView("~/Views/Shared/Help.cshtml");
        }

        public JsonResult CallTicket(WindowModel model, long ticketId)
        {
            try
            {
                // Uses model.Window.ID rather than WindowId, so the client must post the nested
                // Window object. Neither this controller nor OnActionExecuting loads Window when
                // it is missing.
                _speakingManager.Speak(ticketId, model.Window.ID);
                return new JsonResult { Data = true };
            }
            catch (WindowException ex)
            {
                // Returns true on success. Both exception handlers return the message string
                // instead, and only the general handler traces it.
                return new JsonResult { Data = ex.Message };
            }
            catch (Exception ex)
            {
                Trace.TraceError("Operator.CallTicket exception: {0}, {1}", ex.Message, ex.ToString());
                return new JsonResult { Data = ex.Message };
            }
        }

        /// <summary>
        /// Метод, вызываемый при нажатии на паузу оператора
        /// </summary>
        /// <param name="model">Модель</param>
        public JsonResult PauseWindow(WindowModel model)
        {
            try
            {
                //Ставим на паузу в самой бд
                if (!_windowManager.Pause(model.WindowId))
                    return new JsonResult { Data = "Окно оператора закрыто. Войдите в систему заново." };
            }
            catch (Exception ex)
            {
                Trace.TraceError("Operator.PauseWindow exception: {0}, {1}", ex.Message, ex.ToString());
                return new JsonResult { Data = ex.Message };
            }
            // Responds true only after Pause succeeded without an exception. StartWindow responds
            // the same way after Resume.
            return new JsonResult { Data = true };
        }

        /// <summary>
        /// Метод, вызываемый при снятии с паузы оператора
        /// </summary>
        /// <param name="model">Модель</param>
        public JsonResult StartWindow(WindowModel model)
        {
            try
            {
                //Снимаем окно с паузы в базе
                if (!_windowManager.Resume(model.WindowId))
                    return new JsonResult { Data = "Окно оператора закрыто. Войдите в систему заново." };
            }
            catch (Exception ex)
            {
                Trace.TraceError("Operator.StartWindow exception: {0}, {1}", ex.Message, ex.ToString());
                return new JsonResult { Data = ex.Message };
            }
            return new JsonResult { Data = true };
        }
    }
}
