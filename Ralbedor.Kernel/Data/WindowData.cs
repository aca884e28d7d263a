/*
 * Drives a service window's work with tickets through stored procedures. It loads the window's
 * settings and lists, logs an operator in and out, picks the next ticket, and starts, completes,
 * refuses, holds over and calls tickets. It also records queue and work times. Every method builds
 * one command from the caller's connection and disposes it before returning, and a method that
 * returns an IDataReader hands the open reader to its caller, who must read and dispose it. Next
 * and Complete choose between procedures from their arguments, while the other methods map their
 * arguments straight onto parameters, with enum arguments sent as their integer values.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Kernel.Data
{
    internal class WindowData
    {
        /// <summary>
        /// The using block disposes only the command, not the returned reader, so consuming and
        /// closing the reader is left to the caller.
        /// </summary>
        internal IDataReader GetSettings(IStoreConnection storeConnection, int windowID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_GetSettings"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                
                return command.ExecuteReader();
            }
        }

        internal IDataReader GetWindowList(IStoreConnection storeConnection, int windowID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_GetWindowList"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return command.ExecuteReader();
            }
        }

        internal IDataReader GetWindowHoldOverList(IStoreConnection storeConnection, int windowID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_GetWindowHoldOverList"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return command.ExecuteReader();
            }
        }

        internal IDataReader GetSectorList(IStoreConnection storeConnection, int windowID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_GetSectorList"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return command.ExecuteReader();
            }
        }
        
        /// <summary>
        /// The procedure's rows come back as a reader, and windowID and userID are sent without any
        /// check here.
        /// </summary>
        internal IDataReader Login(IStoreConnection connection, int windowID, int userID)
        {
            using (var command = connection.NextCommand("tic.WindowData_Login"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@UserID", SqlDbType.Int, userID);

                return command.ExecuteReader();
            }
        }
        
        internal IDataReader Logout(IStoreConnection connection, int windowID, int userID)
        {
            using (var command = connection.NextCommand("tic.WindowData_Logout"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@UserID", SqlDbType.Int, userID);

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// The ticket number is matched as a VarChar string in the scope of the given window, and a
        /// null number is passed through unchanged.
        /// </summary>
        internal IDataReader FindTicketByNumber(IStoreConnection storeConnection, int windowID, string ticketNumber)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_FindTicketByNumber"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@TicketNumber", SqlDbType.VarChar, ticketNumber);

                return command.ExecuteReader();
            }
        }

        internal IDataReader Next(IStoreConnection storeConnection, int windowID, WindowQueueType queueType, int? serviceGroupID, bool isNewAlg)
        {
            // Returning inside each using block means exactly one procedure runs per call.
            if (isNewAlg)
            {
                using (var command = storeConnection.NextCommand("tic.WindowData_NextExt"))
                {
                    command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                    return command.ExecuteReader();
                }
            }
            if (!serviceGroupID.HasValue)
            {
                using (var command = storeConnection.NextCommand("tic.WindowData_Next"))
                {
                    command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                    command.AddParameter("@QueueType", SqlDbType.Int, (int)queueType);

                    return command.ExecuteReader();
                }
            }
            else
            {
                using (var command = storeConnection.NextCommand("tic.WindowData_NextServiceGroup"))
                {
                    command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                    command.AddParameter("@QueueType", SqlDbType.Int, (int)queueType);
                    command.AddParameter("@ServiceGroupID", SqlDbType.Int, serviceGroupID.Value);

                    return command.ExecuteReader();
                }
            }
        }

        internal IDataReader GetCurrentActiveTicket(IStoreConnection storeConnection, int windowID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_GetCurrentActiveTicket"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return command.ExecuteReader();
            }
        }

        internal void Start(IStoreConnection connection, long ticketID)
        {
            using (var command = connection.NextCommand("tic.WindowData_Start"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// placeID selects the procedure. Without it, WindowData_Complete receives the window
        /// group, and serviceStageID is dropped. With it, WindowData_CompleteExt receives the place
        /// and the service stage but no window group. Example: placeID 3, windowGroupID 8 and
        /// serviceStageID 2 send PlaceID 3 and ServiceStageID 2, and 8 is never sent.
        /// </summary>
        internal void Complete(IStoreConnection connection, long ticketID, int? stateID, int? windowGroupID, int? windowID, int? sectorID, int? placeID = null, int? serviceStageID = null)
        {
            if (!placeID.HasValue)
            {
                using (var command = connection.NextCommand("tic.WindowData_Complete"))
                {
                    command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                    command.AddParameter("@StateID", SqlDbType.Int, stateID);
                    command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                    command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                    command.AddParameter("@SectorID", SqlDbType.Int, sectorID);

                    command.ExecuteNonQuery();
                }
            }
            else
            {
                using (var command = connection.NextCommand("tic.WindowData_CompleteExt"))
                {
                    command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                    command.AddParameter("@PlaceID", SqlDbType.Int, placeID.Value);
                    command.AddParameter("@StateID", SqlDbType.Int, stateID);
                    command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                    command.AddParameter("@SectorID", SqlDbType.Int, sectorID);
                    command.AddParameter("@ServiceStageID", SqlDbType.Int, serviceStageID);

                    command.ExecuteNonQuery();
                }
            }
        }

        internal void Refuse(IStoreConnection connection, long ticketID)
        {
            using (var command = connection.NextCommand("tic.WindowData_Refuse"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Identifies the refusal by a ticket history record ID rather than a ticket ID, and
        /// attaches a reason ID and a free-text comment.
        /// </summary>
        internal void RefuseComplete(IStoreConnection connection, int ticketHistoryID, int ticketRefuseReasonID, string comment)
        {
            using (var command = connection.NextCommand("tic.WindowData_RefuseComplete"))
            {
                command.AddParameter("@TicketHistoryID", SqlDbType.BigInt, ticketHistoryID);
                command.AddParameter("@TicketRefuseReasonID", SqlDbType.Int, ticketRefuseReasonID);
                command.AddParameter("@Comment", SqlDbType.VarChar, comment);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Takes a held-over ticket for the given window, and nothing comes back to show whether
        /// the ticket was available.
        /// </summary>
        internal void TakeHoldOver(IStoreConnection storeConnection, int windowID, long ticketID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_TakeHoldOver"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);

                command.ExecuteNonQuery();
            }
        }

        internal void HoldOver(IStoreConnection storeConnection, long ticketID, TicketStatus ticketStatus, int? windowID, int holdOverCount, int addMinutes, int processingTime)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_HoldOver"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@StateID", SqlDbType.Int, (int)ticketStatus);
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@HoldOverCount", SqlDbType.BigInt, holdOverCount);
                command.AddParameter("@Minutes", SqlDbType.BigInt, addMinutes);
                command.AddParameter("@TimeProcessing", SqlDbType.Int, processingTime);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the ticket's hold-over details as an open reader for the caller to consume.
        /// </summary>
        internal IDataReader GetHoldOverInfo(IStoreConnection storeConnection, long ticketID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_GetHoldOverInfo"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Records that the ticket was called to the given window and returns no result.
        /// </summary>
        internal void CallTicket(IStoreConnection storeConnection, long ticketID, int windowID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_CallTicket"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Settings are looked up for a ticket and window pair, so the same ticket may yield
        /// different rows at different windows.
        /// </summary>
        internal IDataReader GetSpeakingSettings(IStoreConnection connection, long ticketID, int windowID)
        {
            using (var command = connection.NextCommand("tic.WindowData_GetSpeakingSettings"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// The window group and the service stage may be null and pass through unchanged, while the
        /// service and the window are always supplied.
        /// </summary>
        internal void WriteQueueTime(IStoreConnection storeConnection, int? windowGroupID, int windowID, int serviceID, int? serviceStageID, long ticketID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_WriteQueueTime"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@ServiceID", SqlDbType.Int, serviceID);
                command.AddParameter("@serviceStageID", SqlDbType.Int, serviceStageID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The procedure's scalar is returned as an int: a null scalar becomes 0, and a DBNull
        /// throws InvalidCastException.
        /// </summary>
        internal int Pause(IStoreConnection connection, long windowID)
        {
            using (var command = connection.NextCommand("tic.WindowData_Pause"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return System.Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Resume uses the same scalar conversion as Pause, including 0 for a missing result.
        /// </summary>
        internal int Resume(IStoreConnection connection, long windowID)
        {
            using (var command = connection.NextCommand("tic.WindowData_Resume"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return System.Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Sends only the window ID, so the procedure works out whatever work time it writes.
        /// </summary>
        internal void WriteWorkTime(IStoreConnection storeConnection, int windowID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowData_WriteWorkTime"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                command.ExecuteNonQuery();
            }
        }
    }
}
