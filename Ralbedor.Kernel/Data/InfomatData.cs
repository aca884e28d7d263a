/*
 * Data access for an infomat device through three tic stored procedures: read its settings, record
 * its last activity, and read its action. Each takes the infomat ID as an Int parameter. The two
 * reads return a reader for the caller to read and dispose.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Kernel.Data
{
    internal class InfomatData
    {
        internal IDataReader GetSettings(IStoreConnection connection, int infomatID)
        {
            using (var cmd = connection.NextCommand("tic.InfomatData_GetSettings"))
            {
                SqlCommandHelper.AddParameter(cmd, "@InfomatID", SqlDbType.Int, infomatID);
                return cmd.ExecuteReader();
            }
        }
        
        /// <summary>
        /// Runs as a non-query, so no status comes back, unlike the kiosk's UpdateLastActivity in
        /// TicketStallController.
        /// </summary>
        internal void UpdateLastActivity(IStoreConnection connection, int infomatID)
        {
            using (var cmd = connection.NextCommand("tic.InfomatData_UpdateLastActivity"))
            {
                SqlCommandHelper.AddParameter(cmd, "@InfomatID", SqlDbType.Int, infomatID);
                cmd.ExecuteNonQuery();
            }
        }

        internal IDataReader GetAction(IStoreConnection connection, int infomatID)
        {
            using (var cmd = connection.NextCommand("tic.InfomatData_GetAction"))
            {
                SqlCommandHelper.AddParameter(cmd, "@InfomatID", SqlDbType.Int, infomatID);
                return cmd.ExecuteReader();
            }
        }
    }
}
