/*
 * Executes stat.TicketStallData_GetSummaryReport for an already shifted start and end time and
 * returns the reader, whose three result sets TicketStallController reads in order.
 */
namespace Ralbedor.Kernel.Statistics.Data
{
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    internal class TicketStallData
    {
        /// <summary>
        /// The caller owns the returned reader; the command is disposed when this method returns.
        /// </summary>
        internal IDataReader GetSummaryReport(IStoreConnection connection, System.DateTime startDate, System.DateTime endDate)
        {
            using (var cmd = connection.NextCommand("stat.TicketStallData_GetSummaryReport"))
            {
                cmd.AddParameter("@StartDate", SqlDbType.DateTime, startDate);
                cmd.AddParameter("@EndDate", SqlDbType.DateTime, endDate);

                return cmd.ExecuteReader();
            }
        }
    }
}
