/*
 * Wrappers over the stat.SingleKPIData_* stored procedures. All but one method return the
 * procedure's IDataReader and leave reading and disposal to the caller. GetTimeOfWorkWindow
 * instead returns one integer from ExecuteScalar. Methods take either no parameters, one date, or
 * a start and end date, all passed to the procedure unchanged.
 */
namespace Ralbedor.Kernel.Statistics.Data
{
    using System;
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    internal class SingleKPIData
    {
        /// <summary>
        /// Sends no parameters beyond the connection, so the result does not depend on a date.
        /// </summary>
        internal IDataReader GetWindowGroups(IStoreConnection connection)
        {
            using (var cmd = connection.NextCommand("stat.SingleKPIData_GetWindowGroups"))
            {
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// If ExecuteScalar yields null, Convert.ToInt32 gives 0; a DBNull value throws
        /// InvalidCastException instead.
        /// </summary>
        internal int GetTimeOfWorkWindow(IStoreConnection connection)
        {
            using (var cmd = connection.NextCommand("stat.SingleKPIData_GetTimeOfWorkWindow"))
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
        
        /// <summary>
        /// Takes a single date rather than a range; any time part is sent as is.
        /// </summary>
        internal IDataReader GetSessionTotalWindows(IStoreConnection connection, DateTime date)
        {
            using (var cmd = connection.NextCommand("stat.SingleKPIData_GetSessionTotalWindows"))
            {
                cmd.AddParameter("@Date", SqlDbType.DateTime, date);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Start and end are sent unchanged, so any day-boundary shift must already be applied by
        /// the caller.
        /// </summary>
        internal IDataReader GetPresentTickets(IStoreConnection connection, DateTime startDate, DateTime endDate)
        {
            using (var cmd = connection.NextCommand("stat.SingleKPIData_GetPresentTickets"))
            {
                cmd.AddParameter("@StartDate", SqlDbType.DateTime, startDate);
                cmd.AddParameter("@EndDate", SqlDbType.DateTime, endDate);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Same date handling as GetPresentTickets, against a different procedure.
        /// </summary>
        internal IDataReader GetPrintedTickets(IStoreConnection connection, DateTime startDate, DateTime endDate)
        {
            using (var cmd = connection.NextCommand("stat.SingleKPIData_GetPrintedTickets"))
            {
                cmd.AddParameter("@StartDate", SqlDbType.DateTime, startDate);
                cmd.AddParameter("@EndDate", SqlDbType.DateTime, endDate);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Takes a single date, like GetSessionTotalWindows.
        /// </summary>
        internal IDataReader GetSessionWorkWindows(IStoreConnection connection, DateTime date)
        {
            using (var cmd = connection.NextCommand("stat.SingleKPIData_GetSessionWorkWindows"))
            {
                cmd.AddParameter("@Date", SqlDbType.DateTime, date);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Takes a start and end date, passed unchanged, and returns the reader.
        /// </summary>
        internal IDataReader GetSessionAvgQueueTime(IStoreConnection connection, DateTime startDate, DateTime endDate)
        {
            using (var cmd = connection.NextCommand("stat.SingleKPIData_GetSessionAvgQueueTime"))
            {
                cmd.AddParameter("@StartDate", SqlDbType.DateTime, startDate);
                cmd.AddParameter("@EndDate", SqlDbType.DateTime, endDate);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Same parameters as GetSessionAvgQueueTime; the procedure name is used exactly as written
        /// here.
        /// </summary>
        internal IDataReader GetSessionAvgProcessingTime(IStoreConnection connection, DateTime startDate, DateTime endDate)
        {
            using (var cmd = connection.NextCommand("stat.SingleKPIData_GetSessionAvgPorcessingTime"))
            {
                cmd.AddParameter("@StartDate", SqlDbType.DateTime, startDate);
                cmd.AddParameter("@EndDate", SqlDbType.DateTime, endDate);

                return cmd.ExecuteReader();
            }
        }
    }
}
