using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Kernel.Controller
{
    /// <summary>
    /// Запись истории действий над талонами
    /// </summary>
    public class TicketHistoryController
    {
        private TicketHistoryData _data;

        public TicketHistoryController()
        {
            _data = new TicketHistoryData();
        }

        /// <summary>
        /// Записывает действие окна над талоном и возвращает идентификатор записи истории
        /// </summary>
        public int WriteWindowAction(IStoreConnection connection, int serviceID, int? serviceStageID, long ticketID, TicketAction action, int windowID, int processingTime, int idleTime, int userID)
        {
            // Uses the caller's connection, so the record joins whatever transaction the caller
            // has open.
            return _data.WriteWindowAction(connection, serviceID, serviceStageID, ticketID, action, windowID, processingTime, idleTime, userID);
        }

        /// <summary>
        /// Записывает системное действие над талоном (киоск, маршрут, турникет)
        /// </summary>
        public void WriteSystemAction(IStoreConnection connection, int serviceID, int? serviceStageID, long ticketID, TicketAction action, int? windowGroupID)
        {
            // As with WriteWindowAction, no connection is opened here. Nothing is returned.
            _data.WriteSystemAction(connection, serviceID, serviceStageID, ticketID, action, windowGroupID);
        }
    }
}
