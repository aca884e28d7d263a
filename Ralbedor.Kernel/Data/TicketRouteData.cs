/*
 * Writes a ticket's route between window groups to the store, each method running one stored
 * procedure on a command taken from the caller's connection and disposing that command before it
 * returns. Calls identify the route by ticket ID plus group IDs: the sector and window setters and
 * the clear call take both the source and the target group, while the complete-mode update takes
 * only the target group. WriteRoute sends every field of a route object in one call. The two
 * setters return a string scalar from the procedure, but they convert it in different ways.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Data
{
    internal class TicketRouteData
    {
        /// <summary>
        /// The target sector may be null and is passed through unchanged. The result uses an
        /// as-cast, so a missing scalar, a DBNull or any non-string value all come back as null.
        /// </summary>
        internal string SetRouteSector(IStoreConnection connection, long ticketID, int fromWindowGroupID, int toWindowGroupID, int? sectorID)
        {
            using (var command = connection.NextCommand("tic.TicketRouteData_SetRouteSector"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@FromWindowGroupID", SqlDbType.Int, fromWindowGroupID);
                command.AddParameter("@ToWindowGroupID", SqlDbType.Int, toWindowGroupID);
                command.AddParameter("@ToSectorID", SqlDbType.Int, sectorID);

                return command.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// Convert.ToString turns a missing or DBNull scalar into an empty string rather than null,
        /// and turns a numeric result such as 7 into "7". SetRouteSector returns null in both of
        /// these cases instead.
        /// </summary>
        internal string SetRouteWindow(IStoreConnection connection, long ticketID, int fromWindowGroupID, int toWindowGroupID, int? windowID)
        {
            using (var command = connection.NextCommand("tic.TicketRouteData_SetRouteWindow"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@FromWindowGroupID", SqlDbType.Int, fromWindowGroupID);
                command.AddParameter("@ToWindowGroupID", SqlDbType.Int, toWindowGroupID);
                command.AddParameter("@ToWindowID", SqlDbType.Int, windowID);

                return Convert.ToString(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Runs with no result value, so the caller cannot tell from this method whether any route
        /// matched the ticket and the two group IDs.
        /// </summary>
        internal void ClearWindowAndSector(IStoreConnection connection, long ticketID, int fromWindowGroupID, int toWindowGroupID)
        {
            using (var command = connection.NextCommand("tic.TicketRouteData_ClearWindowAndSector"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@FromWindowGroupID", SqlDbType.Int, fromWindowGroupID);
                command.AddParameter("@ToWindowGroupID", SqlDbType.Int, toWindowGroupID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The enum is stored by its numeric value, so renumbering the TicketRouteCompleteMode
        /// members changes what is written for existing modes.
        /// </summary>
        internal void UpdateRouteCompleteMode(IStoreConnection connection, long ticketID, int toWindowGroupID, TicketRouteCompleteMode completMode)
        {
            using (var command = connection.NextCommand("tic.TicketRouteData_UpdateRouteCompleteMode"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@ToWindowGroupID", SqlDbType.Int, toWindowGroupID);
                command.AddParameter("@CompleteModeID", SqlDbType.Int, (int)completMode);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// All route properties are read before the procedure executes, so a null ticketRoute
        /// throws NullReferenceException and nothing is sent.
        /// </summary>
        internal void WriteRoute(IStoreConnection connection, long ticketID, TicketRoute ticketRoute)
        {
            using (var command = connection.NextCommand("tic.TicketRouteData_WriteRoute"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@FromWindowGroupID", SqlDbType.Int, ticketRoute.FromWindowGroupID);
                command.AddParameter("@ToWindowGroupID", SqlDbType.Int, ticketRoute.ToWindowGroupID);
                command.AddParameter("@ToSectorID", SqlDbType.Int, ticketRoute.ToSectorID);
                command.AddParameter("@ToWindowID", SqlDbType.Int, ticketRoute.ToWindowID);
                command.AddParameter("@CompleteModeID", SqlDbType.Int, (int)ticketRoute.CompleteMode);

                command.ExecuteNonQuery();
            }
        }
    }
}
