using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Model;
using System.Data;

namespace Ralbedor.Kernel.BusinessLogic.Data.Actions
{
    /// <summary>
    /// Работа с данными сервиса (окна или магазина) при выполнении действий над талоном
    /// </summary>
    internal class TicketStallData
    {
        /// <summary>
        /// Создать запись о расширенном состоянии талона (сервиса)
        /// </summary>
        /// <param name="connection">соединение с СУБД</param>
        /// <param name="ticketID">идентификатор талона</param>
        internal void CreateExtAttribute(IStoreConnection connection, long ticketID)
        {
            // The procedure runs on the caller's connection, which this method neither opens nor
            // closes. Only the command is disposed here.
            using (var command = connection.NextCommand("act.TicketStallData_CreateExtAttribute"))
            {
                // BigInt matches the long ticket ID.
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.ExecuteNonQuery();
            }
        }
    }
}
