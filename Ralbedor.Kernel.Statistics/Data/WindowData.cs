/*
 * Executes stat.WindowData_GetWindows for a date range, optionally narrowed by window group and
 * sector, and returns the reader for the caller to read and dispose.
 */
namespace Ralbedor.Kernel.Statistics.Data
{
    using System;
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    internal class WindowData
    {
        /// <summary>
        /// Either filter may be null; both are sent as nullable Int parameters, leaving the meaning
        /// of null to the procedure.
        /// </summary>
        internal IDataReader GetWindows(IStoreConnection connection, DateTime startDate, DateTime endDate, int? windowGroupID, int? sectorID)
        {
            using (var cmd = connection.NextCommand("stat.WindowData_GetWindows"))
            {
                cmd.AddParameter("@StartDate", SqlDbType.DateTime, startDate);
                cmd.AddParameter("@EndDate", SqlDbType.DateTime, endDate);
                cmd.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                cmd.AddParameter("@SectorID", SqlDbType.Int, sectorID);

                return cmd.ExecuteReader();
            }
        }
    }
}
