/*
 * Reads for the management view: a ticket list filtered by start date, ticket number and an
 * optional ticket ID, and the history of one ticket. Both return the reader of a mgm stored
 * procedure for the caller to consume and dispose.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
    internal class ManagerData
    {
        internal IDataReader GetTicketsList(IStoreConnection storeConnection, DateTime startDate, string ticketNumber, long? ticketID)
        {
            // The bracketed and plain procedure names in this class both name a schema and a
            // procedure.
            using (var cmd = storeConnection.NextCommand("[mgm].[ManagerData_GetTicketsList]"))
            {
                SqlCommandHelper.AddParameter(cmd, "@StartDate", SqlDbType.DateTime, startDate);
                SqlCommandHelper.AddParameter(cmd, "@TicketNumber", SqlDbType.VarChar, ticketNumber);
                SqlCommandHelper.AddParameter(cmd, "@TicketID", SqlDbType.BigInt, ticketID);

                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetTicketHistory(IStoreConnection storeConnection, long ticketID)
        {
            using (var cmd = storeConnection.NextCommand("mgm.ManagerData_GetHistory"))
            {
                SqlCommandHelper.AddParameter(cmd, "@TicketID", SqlDbType.BigInt, ticketID);

                return cmd.ExecuteReader();
            }
        }
    }
}
