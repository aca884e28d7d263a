/*
 * Writes ticket history records through three tic stored procedures: system actions, window
 * actions and manager actions. Action and status enums are sent as their integer values, and
 * ticket IDs as BigInt.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Data
{
    internal class TicketHistoryData
    {
        /// <summary>
        /// Runs as a non-query. TicketStallController calls it on the connection of its open
        /// transaction, after a successful kiosk command.
        /// </summary>
        internal void WriteSystemAction(IStoreConnection connection, int serviceID, int? serviceStageID, long ticketID, TicketAction action, int? windowGroupID)
        {
            using (var cmd = connection.NextCommand("tic.TicketHistoryData_WriteSystemAction"))
            {
                SqlCommandHelper.AddParameter(cmd, "@ServiceID", SqlDbType.Int, serviceID);
                SqlCommandHelper.AddParameter(cmd, "@ServiceStageID", SqlDbType.Int, serviceStageID);
                SqlCommandHelper.AddParameter(cmd, "@TicketID", SqlDbType.BigInt, ticketID);
                SqlCommandHelper.AddParameter(cmd, "@ActionID", SqlDbType.Int, (int)action);
                SqlCommandHelper.AddParameter(cmd, "@WindowGroupID", SqlDbType.Int, windowGroupID);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the procedure's scalar as an int. Convert.ToInt32 gives 0 for a null result and
        /// throws InvalidCastException for DBNull.
        /// </summary>
        internal int WriteWindowAction(IStoreConnection storeConnection, int serviceID, int? serviceStageID, long ticketID, TicketAction action, int windowID, int processingTime, int idleTime, int userID)
        {
            using (var cmd = storeConnection.NextCommand("tic.TicketHistoryData_WriteWindowAction"))
            {
                SqlCommandHelper.AddParameter(cmd, "@ServiceID", SqlDbType.Int, serviceID);
                SqlCommandHelper.AddParameter(cmd, "@ServiceStageID", SqlDbType.Int, serviceStageID);
                SqlCommandHelper.AddParameter(cmd, "@TicketID", SqlDbType.BigInt, ticketID);
                // Here the action goes in as @WindowActionID, not as @ActionID as in the
                // system-action call.
                SqlCommandHelper.AddParameter(cmd, "@WindowActionID", SqlDbType.Int, (int)action);
                SqlCommandHelper.AddParameter(cmd, "@WindowID", SqlDbType.Int, windowID);
                SqlCommandHelper.AddParameter(cmd, "@ProcessingTime", SqlDbType.Int, processingTime);
                SqlCommandHelper.AddParameter(cmd, "@IdleTime", SqlDbType.Int, idleTime);
                SqlCommandHelper.AddParameter(cmd, "@UserID", SqlDbType.Int, userID);

                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Converts the scalar to bool: null gives false and any non-zero number gives true, while
        /// a DBNull result throws InvalidCastException.
        /// </summary>
        internal bool WriteManagerAction(IStoreConnection storeConnection, long ticketID, int userID, TicketAction action, TicketStatus status, bool isClearTicketAttribute)
        {
            using (var cmd = storeConnection.NextCommand("tic.TicketHistoryData_WriteManagerAction"))
            {
                SqlCommandHelper.AddParameter(cmd, "@TicketId", SqlDbType.BigInt, ticketID);
                SqlCommandHelper.AddParameter(cmd, "@UserID", SqlDbType.Int, userID);
                SqlCommandHelper.AddParameter(cmd, "@TicketActionID", SqlDbType.Int, (int)action);
                SqlCommandHelper.AddParameter(cmd, "@TicketStatusID", SqlDbType.Int, (int)status);
                // The clear-attributes flag is sent as a Bit parameter.
                SqlCommandHelper.AddParameter(cmd, "@IsClearTicketAttr", SqlDbType.Bit, isClearTicketAttribute);

                return Convert.ToBoolean(cmd.ExecuteScalar());
            }

        }
    }
}
