/*
 * Runs stat.ServiceData_GetSessionReport for a date range and an optional session range ID and
 * returns the reader for the caller to read and dispose.
 */
namespace Ralbedor.Kernel.Statistics.Data
{
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    internal class ServiceData
    {
        /// <summary>
        /// Dates go out as given, without the 08:00 shift the ticket stall controller applies; a
        /// null sessionRangeID is sent as a nullable Int.
        /// </summary>
        internal IDataReader GetSessionReport(IStoreConnection connection, System.DateTime startDate, System.DateTime endDate, int? sessionRangeID)
        {
            using (var cmd = connection.NextCommand("stat.ServiceData_GetSessionReport"))
            {
                cmd.AddParameter("@StartDate", SqlDbType.DateTime, startDate);
                cmd.AddParameter("@EndDate", SqlDbType.DateTime, endDate);
                cmd.AddParameter("@SessionRangeID", SqlDbType.Int, sessionRangeID);

                return cmd.ExecuteReader();
            }
        }
    }
}
