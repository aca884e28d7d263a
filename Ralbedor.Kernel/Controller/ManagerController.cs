using System;
using System.Collections.Generic;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Model.Manager;

namespace Ralbedor.Kernel.Controller
{
    /// <summary>
    /// Действия менеджера над талонами: поиск, история, возврат в очередь и отказ
    /// </summary>
    public class ManagerController
    {
        private ManagerData _data;
        private TicketHistoryData _historyData;

        public ManagerController()
        {
            _data = new ManagerData();
            _historyData = new TicketHistoryData();
        }

        /// <summary>
        /// Выполняет действие менеджера над талоном; возвращает признак успешного выполнения
        /// </summary>
        public bool ExecuteAction(IStoreConnection connection, int userID, long ticketID, TicketAction action)
        {
            var status = action == TicketAction.ManagerHoldOverToQueue ? TicketStatus.Walking
                : action == TicketAction.SessionRefuse ? TicketStatus.SystemRefuse : TicketStatus.Refused;

            return _historyData.WriteManagerAction(connection, ticketID, userID, action, status, action == TicketAction.ManagerHoldOverToQueue);
        }

        /// <summary>
        /// Возвращает талоны, выданные начиная с указанной даты, по номеру или идентификатору
        /// </summary>
        public List<TicketSummary> GetTicketsList(IStoreConnectionType connectionType, DateTime startDate, string numberOrID)
        {
            long id;
            var list = new List<TicketSummary>();

            using (IStoreConnection connection = connectionType.CreateConnection())
            using (var reader = _data.GetTicketsList(connection, startDate, numberOrID, long.TryParse(numberOrID, out id) ? id : (long?)null))
            {
                while (reader.Read())
                {
                    list.Add(new TicketSummary
                    {
                        ID = reader.GetValue<long>("ID"),
                        Number = reader.GetValue<string>("Number"),
                        PrintDate = reader.GetValue<DateTime>("PrintDate"),
                        ServiceName = reader.GetValue<string>("ServiceName"),
                        Location = reader.GetValue<string>("Location"),
                        StateName = reader.GetValue<string>("StateName")
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Возвращает сведения о талоне и историю действий над ним
        /// </summary>
        public TicketInformation GetTicketHistory(IStoreConnectionType connectionType, long ticketID)
        {
            var info = new TicketInformation();

            using (IStoreConnection connection = connectionType.CreateConnection())
            using (var reader = _data.GetTicketHistory(connection, ticketID))
            {
                if (!reader.Read()) throw new TicketNotFoundException(ticketID);

                info.ID = reader.GetValue<long>("ID");
                info.CreateDate = reader.GetValue<DateTime>("CreateDate");
                info.OriginalServiceName = reader.GetValue<string>("OriginalServiceName");
                info.CurrentServiceName = reader.GetValue<string>("CurrentServiceName");
                info.TicketNumber = reader.GetValue<string>("TicketNumber");
                info.StatusName = reader.GetValue<string>("StatusName");
                info.IsActive = reader.GetValue<bool>("IsActive");
                info.PlaceName = reader.GetValue<string>("PlaceName");
                info.SectorFullName = reader.GetValue<string>("SectorFullName");
                info.WindowNumber = reader.GetValue<int?>("WindowNumber");

                reader.NextResult();
                while (reader.Read())
                {
                    info.HistoryItems.Add(new TicketHistoryItem
                    {
                        ActionDate = reader.GetValue<DateTime>("ActionDate"),
                        ActionName = reader.GetValue<string>("ActionName"),
                        PlaceName = reader.GetValue<string>("PlaceName"),
                        SectorFullName = reader.GetValue<string>("SectorFullName"),
                        WindowNumber = reader.GetValue<int?>("WindowNumber"),
                        WindowType = reader.GetValue<string>("WindowType"),
                        Source = reader.GetValue<string>("Source"),
                        ServiceName = reader.GetValue<string>("ServiceName"),
                        RefuseReason = reader.GetValue<string>("RefuseReason"),
                        ActionComment = reader.GetValue<string>("ActionComment")
                    });
                }
            }
            return info;
        }
    }
}
