/*
 * Serves ticket-kiosk requests: it reads a kiosk's settings with its allowed actions, runs a kiosk
 * command through a pluggable action, and records the kiosk's last activity. Action
 * implementations are discovered once per application domain with MEF, from assemblies matching
 * Ralbedor.*, and kept in a static map keyed by SystemID that every instance shares. GetSettings
 * and UpdateLastActivity read through TicketStallData. Each of the three operations opens its own
 * connection from the supplied connection type. Execute runs the main action, an optional second
 * action and a history record on one connection inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Controller
{
    class TicketStallController
    {
        #region - Constructors -

        /// <summary>
        /// Filled only by the static constructor and only read afterwards. A SystemID missing from
        /// it makes Execute throw.
        /// </summary>
        private static Dictionary<Guid, ITicketStallAction> _ticketStallActions;

        /// <summary>
        /// Runs once, before the class is first used. The catalog scans the domain's relative
        /// search path when it is set, otherwise the current working directory, and takes only
        /// files matching Ralbedor.*.
        /// </summary>
        static TicketStallController()
        {
            // Загружаем из сборок все действия для киоска.
            var catalog = new AggregateCatalog(AppDomain.CurrentDomain.RelativeSearchPath != null
                                               ? new DirectoryCatalog(AppDomain.CurrentDomain.RelativeSearchPath, "Ralbedor.*")
                                               : new DirectoryCatalog(".", "Ralbedor.*"));
            var container = new CompositionContainer(catalog);
            var exports = container.GetExportedValues<ITicketStallAction>();

            _ticketStallActions = new Dictionary<Guid, ITicketStallAction>();
            foreach (var item in exports)
            {
                // Dictionary.Add throws on a duplicate SystemID. Thrown from a static constructor,
                // that surfaces as a TypeInitializationException and leaves the class unusable for
                // the rest of the application domain.
                _ticketStallActions.Add(item.SystemID, item);
            }
        }

        #endregion

        #region - SP functions -

        private TicketStallData _data;

        internal TicketStallController()
        {
            _data = new TicketStallData();
        }

        #endregion

        #region - TVF functions -

        /// <summary>
        /// Возвращает список настроек киоска
        /// </summary>
        internal TicketStallSettings GetSettings(IStoreConnectionType connectionType, int ticketStallID)
        {
            TicketStallSettings settings = new TicketStallSettings();

            using (var connection = connectionType.CreateConnection())
            {
                using (var reader = _data.GetSettings(connection, ticketStallID))
                {
                    // The first result set holds the kiosk row. When it is empty, the error is
                    // only traced and the still-empty settings object is returned, not null.
                    if (!reader.Read())
                    {
                        Trace.TraceError("Киоск с данным идентификатором '{0}' в БД не обнаружен", ticketStallID);
                    }
                    else
                    {
                        settings.TicketGroupName = Sql.GetValue<string>(reader, "Name");
                        settings.WindowCloseTimeout = Sql.GetValue<int>(reader, "WindowCloseTimeout");
                        settings.IdleTimeout = Sql.GetValue<int>(reader, "IdleTimeout");
                        settings.ViewName = Sql.GetValue<string>(reader, "ViewName");

                        // The second result set lists the kiosk's actions. If the reader has no
                        // further set, the values already read are returned with no actions.
                        if (!reader.NextResult()) 
                        { 
                            Trace.TraceError("Киоск с данным идентификатором '{0}' не имеет доступных действий", ticketStallID);
                            return settings; 
                        }

                        // Each action row is added with IsEnable forced to true. Only the scan and
                        // secondary flags come from the row itself.
                        while (reader.Read())
                        {
                            settings.AllowedActions.Add(new ActionInfo()
                            {
                                ID = Sql.GetValue<int>(reader, "ID"),
                                Name = Sql.GetValue<string>(reader, "ServiceName"),
                                IsEnable = true,
                                IsRequireScan = Sql.GetValue<bool>(reader, "IsRequireScan"),
                                IsSecondary = Sql.GetValue<bool>(reader, "IsSecondary")
                            });
                        }
                    }
                }
            }

            return settings;
        }

         /// <summary>
        /// Выполняет команду, приходящию с киоска.
        /// </summary>
        internal void Execute(IStoreConnectionType connectionType, ITicketStallExecutionContext executionContext)
        {
            // This one connection carries the context load, both actions and the history write, so
            // all of them share the transaction begun below.
            using (var connection = connectionType.CreateConnection())
            {
                // The context is loaded on this connection first, and only then is its
                // ServiceSystemID looked up in the action map.
                executionContext.Load(connection);

                //Если экземпляр действия есть - подготавливаем параметры, делаем вызов.
                if (_ticketStallActions.ContainsKey(executionContext.ServiceSystemID))
                {
                    var action = _ticketStallActions[executionContext.ServiceSystemID];

                    // The transaction starts only once the action is found, so an unknown service
                    // throws before any transaction is opened.
                    connection.BeginTransaction();

                    //Выполняем операцию
                    action.Execute(connection, executionContext);

                    //Если операция выполнена успешно - выполняем параллельную операцию.
                    if (executionContext.IsSuccess)
                    {
                        // The second action runs only when the main one reported success and the
                        // context names one. It receives the same context, so it can change
                        // IsSuccess.
                        if (executionContext.ExtServiceSystemID != null)
                        {
                            if (!_ticketStallActions.ContainsKey(executionContext.ExtServiceSystemID.Value))
                                throw new Exception("Экземпляр класса действия в систему не загружен");
                            _ticketStallActions[executionContext.ExtServiceSystemID.Value].Execute(connection, executionContext);
                        }
                    }

                    // IsSuccess is read again here, so a second action that fails keeps the
                    // history record from being written.
                    if (executionContext.IsSuccess)
                    {
                        TicketHistoryController controller = new TicketHistoryController();
                        controller.WriteSystemAction(connection, executionContext.ServiceID,
                            executionContext.ServiceStageID,
                            executionContext.TicketID,
                            TicketAction.SetWindowGroupFromKiosk, executionContext.WindowGroupID);
                    }

                    // Commit is reached whether IsSuccess is true or false; only an exception
                    // skips it.
                    connection.CommitTransaction();                   
                }
                else
                {
                    throw new Exception("Экземпляр класса действия в систему не загружен");
                }
            }
        }

        /// <summary>
        /// Обновляет время последней активности для типа устройства Киоск талонов
        /// </summary>
        /// <param name="ticketStallID">ИД устройства</param>
        /// <returns>Статус устройства</returns>
        public string UpdateLastActivity(IStoreConnectionType connectionType, int ticketStallID)
        {
            // Only the first row's Status column is read and returned.
            using (var connection = connectionType.CreateConnection())
            {
                using (var reader = _data.UpdateLastActivity(connection, ticketStallID))
                {
                    reader.Read();
                    return Sql.GetValue<string>(reader, "Status");
                }
            }
        }

        #endregion
    }
}
