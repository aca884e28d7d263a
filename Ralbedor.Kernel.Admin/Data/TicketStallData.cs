/*
 * Lists, loads, deletes and saves ticket stalls one at a time. All of its command names come from
 * the TicketStallTypeData group. Save returns the int that its command yields.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;
using System;

namespace Ralbedor.Kernel.Admin.Data
{
    class TicketStallData
    {
        /// <summary>
        /// Stalls are listed per stall type, so a caller needs a TicketStallTypeID first, for
        /// example one read through TicketStallTypeData.GetList.
        /// </summary>
        internal IDataReader GetList(IStoreConnection connection, int ticketStallTypeID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_GetTicketStallList"))
            {
                cmd.AddParameter("@TicketStallTypeID", SqlDbType.Int, ticketStallTypeID);

                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetFailureList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_GetFailureTicketStallList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal void Delete(IStoreConnection connection, int ticketStallID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_DeleteTicketStall"))
            {
                cmd.AddParameter("@TicketStallID", SqlDbType.Int, ticketStallID);

                cmd.ExecuteNonQuery();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int ticketStallID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_LoadTicketStall"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, ticketStallID);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Sends the stall's own ID together with its type and description. Convert.ToInt32 turns a
        /// null scalar into 0.
        /// </summary>
        internal int Save(IStoreConnection connection, TicketStall ticketStall)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_SaveTicketStall"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, ticketStall.ID);
                cmd.AddParameter("@TicketStallTypeID", SqlDbType.Int, ticketStall.TicketStallTypeID);
                cmd.AddParameter("@Description", SqlDbType.VarChar, ticketStall.Description);

                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }
}
