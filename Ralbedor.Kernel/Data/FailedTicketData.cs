/*
 * Wraps three log-schema stored procedures that keep a register of failed tickets by failure type:
 * add a ticket, fetch the next one, and remove one. Each call builds its command from the caller's
 * connection, typing the ticket ID as BigInt and the failure type as VarChar. Registering and
 * removing run as non-queries, while fetching hands back a reader.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
    internal class FailedTicketData
    {
        internal void RegisterTicket(IStoreConnection connection, long ticketID, string failedType)
        {
            using (var cmd = connection.NextCommand("log.FailedTicketData_RegisterTicket"))
            {
                SqlCommandHelper.AddParameter(cmd, "@TicketID", SqlDbType.BigInt, ticketID);
                SqlCommandHelper.AddParameter(cmd, "@FailedType", SqlDbType.VarChar, failedType);
                cmd.ExecuteNonQuery();
            }
        }

        internal IDataReader GetNextTicket(IStoreConnection connection, string failedType)
        {
            using (var cmd = connection.NextCommand("log.FailedTicketData_GetNextTicket"))
            {
                SqlCommandHelper.AddParameter(cmd, "@FailedType", SqlDbType.VarChar, failedType);
                // The reader goes back to the caller to read and dispose. Which ticket counts as
                // next is decided inside the procedure.
                return cmd.ExecuteReader();
            }
        }

        internal void RemoveTicket(IStoreConnection connection, long ticketID, string failedType)
        {
            using (var cmd = connection.NextCommand("log.FailedTicketData_RemoveTicket"))
            {
                SqlCommandHelper.AddParameter(cmd, "@TicketID", SqlDbType.BigInt, ticketID);
                SqlCommandHelper.AddParameter(cmd, "@FailedType", SqlDbType.VarChar, failedType);
                cmd.ExecuteNonQuery();
            }
        }

    }
}
