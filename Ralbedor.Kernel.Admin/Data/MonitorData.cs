/*
 * Wraps the monitor database commands for the admin layer. Each method asks the caller's
 * connection for the command named by its string, binds the parameters and runs it once. Reads
 * hand back an open IDataReader that the caller must read and dispose. Delete and Save return
 * nothing. The class keeps no state, so its methods can be called in any order on any connection
 * the caller supplies.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Data
{
    class MonitorData
    {
        /// <summary>
        /// Returns the monitors for one place. The reader is still open when it comes back, so the
        /// caller owns it and must dispose it.
        /// </summary>
        internal IDataReader GetList(IStoreConnection connection, int placeID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorData_GetList"))
            {
                cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Takes no parameters, so any choice of which monitors count as failed is made inside the
        /// named command.
        /// </summary>
        internal IDataReader GetFailureList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorData_GetFailureList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetMonitorQueueModeList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorData_GetMonitorQueueModeList"))
            {
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Removes a monitor by its integer UID key, not by the string ID that Save also sends.
        /// </summary>
        internal void Delete(IStoreConnection connection, int uid)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorData_Delete"))
            {
                cmd.AddParameter("@UID", SqlDbType.Int, uid);
                cmd.ExecuteNonQuery();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int uid)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorData_Load"))
            {
                cmd.AddParameter("@UID", SqlDbType.VarChar, uid);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Sends every Monitor field in one call and returns nothing. Unlike the Save methods in
        /// the other classes, it reads no scalar, so the caller gets no key back from it.
        /// </summary>
        internal void Save(IStoreConnection connection, Monitor monitor)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorData_Save"))
            {
                cmd.AddParameter("@UID", SqlDbType.Int, monitor.UID);
                cmd.AddParameter("@ID", SqlDbType.VarChar, monitor.ID);
                cmd.AddParameter("@MonitorQueueModeID", SqlDbType.Int, monitor.QueueModeID);
                cmd.AddParameter("@SectorID", SqlDbType.Int, monitor.SectorID);
                cmd.AddParameter("@MonitorTypeID", SqlDbType.Int, monitor.MonitorTypeID);
                cmd.AddParameter("@IP", SqlDbType.VarChar, monitor.IP);
                cmd.AddParameter("@Port", SqlDbType.Int, monitor.Port);
                cmd.AddParameter("@Speak", SqlDbType.Bit, monitor.Speak);
                cmd.AddParameter("@WindowID", SqlDbType.Int, monitor.WindowID);
                // The model's ShowInFailureList property is bound under the shorter name
                // @ShowInFailure.
                cmd.AddParameter("@ShowInFailure", SqlDbType.Bit, monitor.ShowInFailureList);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
