using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Data;

namespace Ralbedor.Kernel.Controller
{
    /// <summary>
    /// Учет талонов, которые не удалось передать во внешнюю систему
    /// </summary>
    public class FailedTicketController
    {
        private FailedTicketData _data;

        public FailedTicketController()
        {
            _data = new FailedTicketData();
        }

        /// <summary>
        /// Регистрирует талон в журнале сбоев указанного типа
        /// </summary>
        public void RegisterTicket(IStoreConnectionType connectionType, long ticketID, string failedType)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                _data.RegisterTicket(connection, ticketID, failedType);
            }
        }
    }
}
