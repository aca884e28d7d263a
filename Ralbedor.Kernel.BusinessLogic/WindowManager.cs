/*
 * Serves an operator window in the queue. Each method checks its input, then hands the database
 * work to WindowController or UserController, using a new StoreConnectionType for each call. It
 * then mirrors the outcome on the window's display, which is the IWindowMonitorController whose
 * SystemID matches the id the controller returned. The monitor dictionary and the speaking manager
 * are static and built once in the static constructor, so every instance shares them. Execute is
 * the main path: it runs the action in a transaction, commits or rolls back, and only after that
 * starts the speech and display updates on background tasks. Login and Logout first register the
 * user and then show the window number or clear the display.
 */
using Ralbedor.Kernel.BusinessLogic.Controller;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using MySqlConnector;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Ralbedor.Kernel.BusinessLogic
{
    /// <summary>
    /// Класс менеджер обеспечивающий взаимодействие с окном оператора в очереди
    /// </summary>
    public class WindowManager
    {
        /// <summary>
        /// Filled only in the static constructor and only read afterwards. Every lookup checks
        /// ContainsKey first, so an id with no loaded monitor just means the display is not
        /// updated.
        /// </summary>
        private static readonly Dictionary<Guid, IWindowMonitorController> _windowMonitors;
        /// <summary>
        /// One instance shared by all WindowManager objects. It is used only in Execute, after a
        /// successful Next, CallTicket or TakeHoldOver.
        /// </summary>
        private static readonly SpeakingMonitorManager _speakingManager;
        /// <summary>
        /// Used by GetCurrentActiveTicket, Login, Logout, FindTicketByNumber, Pause and Resume. The
        /// other methods create their own WindowController.
        /// </summary>
        private readonly WindowController _controller;

        /// <summary>
        /// static constructor
        /// </summary>
        static WindowManager()
        {
            //Инициализация просмотра список всех мониторов автоматом
            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory, "Ralbedor.*");
            // The catalog loads every assembly matching "Ralbedor.*" from RelativeSearchPath, or
            // from BaseDirectory when RelativeSearchPath is null.
            var container = new CompositionContainer(catalog);

            // Creates an instance of each exported IWindowMonitorController. An empty result
            // leaves the dictionary empty, and all display updates are then skipped.
            var monitors = container.GetExportedValues<IWindowMonitorController>();

            _windowMonitors = new Dictionary<Guid, IWindowMonitorController>();
            _speakingManager = new SpeakingMonitorManager();
            foreach (IWindowMonitorController monitor in monitors)
            {
                // Each monitor must have its own SystemID. Add throws on a duplicate key, and an
                // exception in a static constructor surfaces as TypeInitializationException, after
                // which WindowManager cannot be used in this AppDomain.
                _windowMonitors.Add(monitor.SystemID, monitor);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public WindowManager()
        {
            _controller = new WindowController();
        }

        /// <summary>
        /// Получить текущий активный талон для окна оператора
        /// </summary>
        /// <param name="windowID"></param>
        /// <returns></returns>
        public WindowTicket GetCurrentActiveTicket(int windowID)
        {
            Guid? monitorSystemID;
            string ip;
            int? port;

            // Besides the ticket, the controller returns the display binding of the window through
            // the out parameters: the monitor type id, its IP and its port.
            var ticket = _controller.GetCurrentActiveTicket(new StoreConnectionType(), windowID, out monitorSystemID, out ip, out port);

            // The display is updated only when there is a ticket and all three binding values are
            // present. The ticket is returned either way.
            if (ticket != null && monitorSystemID.HasValue && ip != null && port.HasValue)
            {
                var monitor = _windowMonitors.ContainsKey(monitorSystemID.Value) ? _windowMonitors[monitorSystemID.Value] : null;
                if (monitor != null)
                {
                    // A ticket still in WindowWaiting blinks, and any other status is shown
                    // steadily. The window number is padded to two characters: 7 becomes "07",
                    // while 12 and 123 stay as they are.
                    if (ticket.Status == TicketStatus.WindowWaiting)
                    {
                        // Fire-and-forget: the method returns without waiting for the display, and
                        // an exception in the task never reaches the caller.
                        Task.Factory.StartNew(() =>
                            monitor.BlinkInformation(ip, port.Value, ticket.WindowNumber.ToString().PadLeft(2, '0'), ticket.Number));
                    }
                    else
                    {
                        Task.Factory.StartNew(() =>
                            monitor.ShowInformation(ip, port.Value, ticket.WindowNumber.ToString().PadLeft(2, '0'), ticket.Number));
                    }
                }
            }
            return ticket;
        }

        /// <summary>
        /// Получить настройки окна
        /// </summary>
        /// <param name="windowID"></param>
        /// <returns></returns>
        public WindowSettings GetWindowSettings(int windowID)
        {
            // Ids below 1 are rejected before any database call. The list methods below repeat the
            // same check.
            if (windowID < 1)
            {
                Trace.TraceError("Передан не корректный идентификатор окна - {0}", windowID);
                throw new ArgumentException("Передан не корректный идентификатор окна", "windowID");
            }


            WindowController controller = new WindowController();
            return controller.GetSettings(new StoreConnectionType(), windowID);
        }

        /// <summary>
        /// Получить список талонов на передержке
        /// </summary>
        /// <param name="windowID"></param>
        /// <returns></returns>
        public List<WindowTicket> GetWindowHoldOverList(int windowID)
        {
            if (windowID < 1)
            {
                Trace.TraceError("Передан не корректный идентификатор окна - {0}", windowID);
                throw new ArgumentException("Передан не корректный идентификатор окна", "windowID");
            }

            WindowController controller = new WindowController();
            return controller.GetWindowHoldOverList(new StoreConnectionType(), windowID);
        }

        /// <summary>
        /// Получить очередь талонов окна
        /// </summary>
        /// <param name="windowID"></param>
        /// <returns></returns>
        public List<WindowTicket> GetWindowList(int windowID)
        {
            if (windowID < 1)
            {
                Trace.TraceError("Передан не корректный идентификатор окна - {0}", windowID);
                throw new ArgumentException("Передан не корректный идентификатор окна", "windowID");
            }


            WindowController controller = new WindowController();
            return controller.GetWindowList(new StoreConnectionType(), windowID);
        }

        /// <summary>
        /// Удалить талон из очереди на окно
        /// </summary>
        /// <param name="ticketID">Идентификатор талона который надо удалить из очереди</param>
        public void DeleteTicketFromQueue(long ticketID)
        {
            Trace.TraceInformation("Удаление талона из очереди в банке если ИГ оплатил с помощью терминалов ticketID={0}", ticketID);

            // Zero and negative ids throw. No other work follows the check.
            if (ticketID < 1)
            {
                throw new ArgumentException("Передан не корректный идентификатор талона", "ticketID");
            }
        }

        /// <summary>
        /// Получить очередь талонов сектора
        /// </summary>
        /// <param name="windowID"></param>
        /// <returns></returns>
        public List<WindowTicket> GetSectorList(int windowID)
        {
            if (windowID < 1)
            {
                Trace.TraceError("Передан не корректный идентификатор окна - {0}", windowID);
                throw new ArgumentException("Передан не корректный идентификатор окна", "windowID");
            }

            WindowController controller = new WindowController();
            return controller.GetSectorList(new StoreConnectionType(), windowID);
        }

        /// <summary>
        /// Регистрация открытия окна
        /// </summary>
        /// <param name="windowID"></param>
        /// <param name="login"></param>
        /// <param name="fio"></param>
        public void Login(int windowID, string login, string fio)
        {
            if (windowID < 1)
            {
                throw new ArgumentException("Передан не коррктный идентификатор окна", "windowID");
            }

            // An empty login is an error. A blank fio only logs a warning, and registration goes
            // on with whatever fio was passed.
            if (String.IsNullOrEmpty(login))
            {
                throw new ArgumentException("Передан не корректный логин оператора окна", "login");
            }

            if (String.IsNullOrWhiteSpace(fio))
            {
                Trace.TraceWarning("При регистрации окна не передано фио - {0}", login);
            }

            UserController controller = new UserController();
            // Creates or updates the user record and returns its id, which the window login below
            // needs.
            int userID = controller.UpdateRegistration(new StoreConnectionType(), login, fio);

            Trace.TraceInformation("Регистрация открытия окна windowID={0} login={1}", windowID, login);

            var result = _controller.Login(new StoreConnectionType(), windowID, userID);

            // Only in AlwaysShowWindowNumber mode does the display get the window number, with
            // four spaces as the ticket text so the ticket area shows blank.
            if (result.ShowMode == WindowShowMode.AlwaysShowWindowNumber)
            {
                if (result.SystemMonitorID != null && result.IP != null && result.Port != null &&
                _windowMonitors.ContainsKey(result.SystemMonitorID.Value))
                {
                    IWindowMonitorController monitor = _windowMonitors[result.SystemMonitorID.Value];
                    // Unlike Execute, this call is synchronous. A display failure propagates to
                    // the caller after the login has already been stored.
                    monitor.ShowInformation(result.IP, result.Port.Value, result.WindowNumber, "    ");
                }
            }
        }

        /// <summary>
        /// Регистрация закрытия окна
        /// </summary>
        /// <param name="windowID"></param>
        /// <param name="login"></param>
        public void Logout(int windowID, string login)
        {
            if (windowID < 1)
            {
                throw new ArgumentException("Передан некорректный идентификатор окна", "windowID");
            }

            if (String.IsNullOrEmpty(login))
            {
                throw new ArgumentException("Передан некорректный логин оператора окна", "login");
            }

            Trace.TraceInformation("Регистрация закрытия окна windowID={0} login={1}", windowID, login);
            UserController controller = new UserController();

            // Passes null for fio, so logout only needs the login to find the user.
            int userID = controller.UpdateRegistration(new StoreConnectionType(), login, null);

            var result = _controller.Logout(new StoreConnectionType(), windowID, userID);

            // The display is cleared whatever the show mode is, provided the window has a known
            // monitor with an IP and a port.
            if (result.SystemMonitorID != null && result.IP != null && result.Port != null &&
                _windowMonitors.ContainsKey(result.SystemMonitorID.Value))
            {
                IWindowMonitorController monitor = _windowMonitors[result.SystemMonitorID.Value];
                monitor.ClearInformation(result.IP, result.Port.Value);
            }
        }

        /// <summary>
        /// Найти талон по номеру
        /// </summary>
        /// <param name="windowID"></param>
        /// <param name="ticketNumber"></param>
        /// <returns></returns>
        public WindowTicket FindTicketByNumber(int windowID, string ticketNumber)
        {
            if (windowID < 1)
            {
                Trace.TraceError("Передан некорректный идентификатор окна - {0}, ticketNumber={1}", windowID, ticketNumber);
                throw new ArgumentException("Передан некорректный идентификатор окна", "windowID");
            }

            if (String.IsNullOrEmpty(ticketNumber))
            {
                Trace.TraceError("Передан пустой номер талона для поиска. WindowID={0}", windowID);
                throw new ArgumentException("Передан пустой номер талона для поиска", "ticketNumber");
            }

            // The short number must be exactly four characters: "A012" passes and "12" throws.
            // This check throws a plain Exception, not an ArgumentException.
            if (ticketNumber.Length != 4)
            {
                Trace.TraceError("Короткий номер талона должен содержать 4 символа. WindowID={0}, Number={1}", windowID, ticketNumber);
                throw new Exception("Короткий номер талона должен содержать 4 символа");
            }

            return _controller.FindTicketByNumber(new StoreConnectionType(), windowID, ticketNumber);
        }



        /// <summary>
        /// Выполнить действие над талоном для окна
        /// </summary>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="windowID">Идентификатор окна</param>
        /// <param name="action">Выполняемое действие</param>
        /// <param name="login">Логин оператора</param>
        /// <param name="actionParameter">Дополнительный параметр для разных действий. Для переноса время или окна</param>
        /// <returns></returns>
        public WindowActionResult Execute(long? ticketID, int windowID, TicketAction action, string login, object actionParameter = null)
        {
            // Starts as a failure. Every rejection below returns through Message instead of
            // throwing.
            var result = new WindowActionResult { IsSuccess = false };

            // Manager-only actions are refused here, before any other check and before the
            // database is touched.
            if (action == TicketAction.ManagerHoldOverToQueue || action == TicketAction.ManagerRefuse)
            {
                result.IsSuccess = false;
                result.Message = "Данное действие доступно только для менеджеров.";
                return result;
            }

            if (windowID < 1)
            {
                result.Message = String.Format("Передан не корректный идентификатор окна - {0}, login - {1}", windowID, login);
                Trace.TraceError(result.Message);
                return result;
            }

            // Next is the only action allowed without a ticketID, because the controller itself
            // picks the next ticket.
            if (action != TicketAction.Next && !ticketID.HasValue)
            {
                result.Message = "Данному действию требуется идентификатор талона";
                Trace.TraceError(result.Message);
                return result;
            }

            UserController userController = new UserController();
            // The user id is looked up on its own connection, outside the transaction opened
            // below.
            int userID = userController.GetUserID(new StoreConnectionType(), login);

            Trace.TraceInformation("Выполнение команды оператора windowID={0}, TicketID={1}, ActionID={2}", windowID, ticketID, action);
            WindowController controller = new WindowController();

            try
            {
                using (IStoreConnection connection = new StoreConnectionType().CreateConnection())
                {
                    // Everything ExecuteAction changes belongs to this one transaction.
                    connection.BeginTransaction();

                    result = controller.ExecuteAction(connection, ticketID, windowID, action, userID, actionParameter);

                    // An empty queue also commits, even though IsSuccess is false. For example,
                    // Next on an empty queue commits and returns an unsuccessful result with
                    // IsQueueEmpty set.
                    if (result.IsSuccess || result.IsQueueEmpty)
                    {
                        connection.CommitTransaction();
                    }
                    else
                    {
                        connection.RollbackTransaction();
                    }
                }
                // Speech and display run only after the connection is disposed. Their failures
                // therefore cannot undo the committed action.
                if (result.IsSuccess)
                {
                    if (action == TicketAction.Next ||
                        action == TicketAction.CallTicket ||
                        action == TicketAction.TakeHoldOver)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Announces the ticket the controller returned. For Next, this is the
                            // ticket that was just picked.
                            _speakingManager.Speak(result.TicketID, windowID);
                        });
                    }

                    if (result.WindowMonitorSystemID.HasValue)
                    {
                        var monitor = _windowMonitors.ContainsKey(result.WindowMonitorSystemID.Value) ? _windowMonitors[result.WindowMonitorSystemID.Value] : null;
                        if (monitor != null)
                        {
                            // Calling actions blink the new ticket, and Start shows it steadily.
                            // Every other successful action resets the display.
                            switch (action)
                            {
                                case TicketAction.Next:
                                case TicketAction.CallTicket:
                                case TicketAction.TakeHoldOver:
                                    Task.Factory.StartNew(() =>
                                        monitor.BlinkInformation(result.IpAddress, result.Port.Value, result.CallingWindowNumber, result.Number));
                                    break;
                                case TicketAction.Start:
                                    Task.Factory.StartNew(() =>
                                        monitor.ShowInformation(result.IpAddress, result.Port.Value, result.CallingWindowNumber, result.Number));
                                    break;
                                default:
                                    // In AlwaysShowWindowNumber mode the window number stays on
                                    // the display with a blank ticket. Otherwise the display is
                                    // cleared.
                                    if (result.ShowMode == WindowShowMode.AlwaysShowWindowNumber)
                                    {
                                        Task.Factory.StartNew(() =>
                                            monitor.ShowInformation(result.IpAddress, result.Port.Value, result.CallingWindowNumber, "    "));
                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(() =>
                                        monitor.ClearInformation(result.IpAddress, result.Port.Value));
                                    }
                                    break;
                            }
                            // Returns as soon as the display task is scheduled, without waiting
                            // for it.
                            return result;
                        }
                        // Reached when the SystemID has no loaded monitor. The result is still
                        // returned as successful from the end of the method.
                        Trace.TraceError("К окну оператора привязан не известный тип табло windowID={0} typeID={1}", windowID, result.WindowMonitorSystemID);
                    }
                }
            }
            catch (WindowWarningException exc)
            {
                // The warning text is passed to the operator as it is, and logged only as a
                // warning.
                result.IsSuccess = false;
                result.Message = exc.Message;
                Trace.TraceWarning(exc.Message);
            }
            catch (MySqlException e)
            {
                // Database errors are replaced by a generic retry message, and the details go only
                // to the trace.
                result.IsSuccess = false;
                result.Message = "Произошла системная ошибка. Повторите действие через несколько секунд.";
                Trace.TraceError(e.Message);
            }
            catch (Exception e)
            {
                // Any other failure shows its own message to the operator.
                result.IsSuccess = false;
                result.Message = e.Message;
                Trace.TraceError(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Перевод окна оператора на Паузу. Окно не будет получать талоны
        /// </summary>
        /// <param name="windowID"></param>
        public bool Pause(int windowID)
        {
            Trace.TraceInformation("Постановка окна на поузу. WindowID={0}", windowID);

            // Pause and Resume pass windowID to the controller without the range check the other
            // methods do.
            return _controller.Pause(new StoreConnectionType(), windowID);
        }

        /// <summary>
        /// Снятие окна с паузы. Окно может работать в обычном режиме
        /// </summary>
        /// <param name="windowID"></param>
        public bool Resume(int windowID)
        {
            return _controller.Resume(new StoreConnectionType(), windowID);
        }
    }
}
