/*
 * Administrator operations on operators and tickets: forcing an operator off a window, listing
 * tickets, reading a ticket's history, and running an action on a ticket in a manager's name.
 * Logins are turned into user IDs through UserController before work is handed to
 * ManagerController. Read failures are traced and rethrown unchanged, and bad arguments are
 * rejected with exceptions before any database access.
 */
using Ralbedor.Kernel.BusinessLogic.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Model.Manager;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ralbedor.Kernel.BusinessLogic
{
    /// <summary>
    /// Менеджер работы с монитором администратора
    /// </summary>
    public class ManagerManager
    {
        #region fields

        /// <summary>
        /// Контроллер оператора - менеджера системы
        /// </summary>
        private ManagerController _controller;

        #endregion

        #region constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        public ManagerManager()
        {
            _controller = new ManagerController();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Форсированное завершение работы оператора
        /// </summary>
        /// <param name="windowID">Идентификатор окна</param>
        /// <param name="login">Логин оператора</param>
        public void Logout(int windowID, string login)
        {
            // Window IDs below 1 and null or empty logins are rejected before anything is logged
            // or opened; a whitespace login passes this check, unlike in ExecuteAction.
            if (windowID < 1)
                throw new ArgumentException("Передан не коррктный идентификатор окна", "windowID");
            if (string.IsNullOrEmpty(login))
                throw new ArgumentException("Передан не корректный логин оператора окна", "login");

            Trace.TraceInformation("Форсированное закрытие окна менеджером windowID={0} login={1}", windowID, login);
            var wndController = new WindowController();
            var userController = new UserController();

            // The user lookup, the read of the window's current ticket and the refusal all run in
            // one transaction on one connection.
            using (var connection = new StoreConnectionType(null).CreateConnection())
            {
                connection.BeginTransaction();
                int userID = userController.GetUserID(connection, login);
                Guid? monitorSystemID;
                string ip;
                int? port;
                var ticket = wndController.GetCurrentActiveTicket(connection, windowID, out monitorSystemID, out ip, out port);
                // A window with no active ticket gives null, and the refusal is skipped. The
                // refusal is recorded under the user ID of the login passed in.
                if (ticket != null)
                    _controller.ExecuteAction(connection, userID, ticket.TicketID, Model.TicketAction.SessionRefuse);
                connection.CommitTransaction();
            }


            // The window logout runs only after the commit and after the connection is disposed,
            // so the active ticket is already refused when the window closes. If the transaction
            // step throws, this logout is never reached.
            var windowManager = new WindowManager();
            windowManager.Logout(windowID, login);
        }

        /// <summary>
        /// Возвратить список талонов
        /// </summary>
        /// <param name="startDate">Начальная дата</param>
        /// <param name="numberOrID">Номер или Идентификатор</param>
        /// <returns>Список краткой информации о талоне</returns>
        public List<TicketSummary> GetTicketsList(DateTime startDate, string numberOrID)
        {
            try
            {
                return _controller.GetTicketsList(new StoreConnectionType(null), startDate, numberOrID);
            }
            catch (Exception ex)
            {
                // Only the message is traced; throw rethrows the same exception with its original
                // stack trace.
                Trace.TraceError("Ошибка при получении списка талонов: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Возвратить историю талона
        /// </summary>
        /// <param name="TicketID">Идентификатор талона</param>
        /// <returns>Информацию о талоне</returns>
        public TicketInformation GetTicketHistory(long TicketID)
        {
            try
            {
                return _controller.GetTicketHistory(new StoreConnectionType(null), TicketID);
            }
            catch (Exception ex)
            {
                // Traced the same way as GetTicketsList and rethrown unchanged.
                Trace.TraceError("Ошибка при получении истории талона - {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Выполнить действие над талоном
        /// </summary>
        /// <param name="Action">Действие</param>
        /// <param name="TicketId">Идентификатор талона</param>
        /// <param name="ManagerLogin">Логин менеджера</param>
        /// <returns>true - успешное завершение действия</returns>
        public bool ExecuteAction(TicketAction Action, long TicketId, string ManagerLogin)
        {
            // An ID below 1, and below it a null, empty or whitespace login, are traced and thrown
            // as plain Exception, not ArgumentException as in Logout.
            if (TicketId < 1)
            {
                string message = string.Format("Передан некорректный идентификатор талона - {0}", TicketId);
                Trace.TraceError(message);
                throw new Exception(message);
            }

            if (String.IsNullOrWhiteSpace(ManagerLogin))
            {
                string message = string.Format("Передан некорректный NT логин менеджера - {0}", ManagerLogin);
                Trace.TraceError(message);
                throw new Exception(message);
            }

            Trace.TraceInformation("Выполнение действия менеджера ticketID={0} action={1} manger={2}", TicketId, Action, ManagerLogin);

            try
            {
                var userController = new UserController();
                // Unlike Logout, no transaction is begun here, and the controller's bool result is
                // returned directly.
                using (var connection = new StoreConnectionType(null).CreateConnection())
                {
                    int userID = userController.GetUserID(connection, ManagerLogin);
                    return _controller.ExecuteAction(connection, userID, TicketId, Action);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Ошибка при выполнени действия над талоном менеджером: action = {0}, managerLogin = {1}  message={2}", TicketId, ManagerLogin, ex.Message);
                throw;
            }
        }

        #endregion
    }
}
