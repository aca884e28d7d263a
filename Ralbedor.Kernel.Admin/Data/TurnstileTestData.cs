/*
 * Test helpers for turnstiles. They read the active tickets and run the ExtSchema clear for one
 * ticket, identified by its BigInt ID.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Data
{
    class TurnstileTestData
    {
        internal IDataReader GetActiveTickets(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileTestData_GetActiveTickets"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal void ClearExtSchema(IStoreConnection connection, long ticketID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileTestData_ClearExtSchema"))
            {
                cmd.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);

                // The scalar result is discarded, so this call is run only for its effect.
                cmd.ExecuteScalar();
            }
        }
    }
}
