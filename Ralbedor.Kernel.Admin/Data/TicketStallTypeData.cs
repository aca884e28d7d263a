/*
 * Ticket stall types: list, load, save and delete, plus attaching services in order and listing
 * views. AddService attaches one TicketStallService per call, so a type's service list is built by
 * calling it once per service, using the int that Save returned. Each call is a single command on
 * the caller's connection, and the class holds no state.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Data
{
    class TicketStallTypeData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_Load"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Both timeouts are sent as plain ints with no conversion, so their unit is whatever the
        /// caller puts in the model.
        /// </summary>
        internal int Save(IStoreConnection connection, TicketStallType ticketStallType)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_Save"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, ticketStallType.ID);
                cmd.AddParameter("@Name", SqlDbType.VarChar, ticketStallType.Name);
                cmd.AddParameter("@WindowCloseTimeout", SqlDbType.Int, ticketStallType.WindowCloseTimeout);
                cmd.AddParameter("@TicketStallViewID", SqlDbType.Int, ticketStallType.TicketStallViewID);
                cmd.AddParameter("@IdleTimeout", SqlDbType.Int, ticketStallType.IdleTimeout);

                // A null scalar becomes 0 through Convert.ToInt32, and a DBNull result throws
                // InvalidCastException.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_Delete"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The position is taken from service.Order, not counted here, so the order of the calls
        /// does not set the order of the services.
        /// </summary>
        internal void AddService(IStoreConnection connection, int ticketStallTypeID, TicketStallService service)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_AddService"))
            {
                cmd.AddParameter("@TicketStallTypeID", SqlDbType.Int, ticketStallTypeID);
                cmd.AddParameter("@ServiceID", SqlDbType.VarChar, service.ServiceID);
                cmd.AddParameter("@Order", SqlDbType.Int, service.Order);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads the views for ticket stall types. This is separate from MonitorTypeData.GetViews.
        /// </summary>
        internal IDataReader GetViews(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TicketStallTypeData_GetViews"))
            {
                return cmd.ExecuteReader();
            }
        }
    }
}
