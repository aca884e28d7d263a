/*
 * Runs one parameterless read of ticket stall actions and returns the open reader, which the
 * caller must dispose.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class TicketStallActionData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallActionData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }
    }
}
