/*
 * Services and their routes. Save writes a service and returns the int its command yields.
 * AddRouteItem writes one from/to window-group hop for a service. GetRouteTypes reads route types.
 * A route is built one AddRouteItem call at a time, and each item carries its own ServiceId, so a
 * new service must be saved first and its returned ID put into each ServiceRouteItem.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Data
{
    class ServiceData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.ServiceData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.ServiceData_Load"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                return cmd.ExecuteReader();
            }
        }

        internal int Save(IStoreConnection connection, Service service)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.ServiceData_Save"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, service.ID);
                // The two action IDs are bound as UniqueIdentifier, unlike the int keys around
                // them.
                cmd.AddParameter("@TicketStallActionID", SqlDbType.UniqueIdentifier, service.TicketStallActionID);
                cmd.AddParameter("@SubTicketStallActionID", SqlDbType.UniqueIdentifier, service.SubTicketStallActionID);
                cmd.AddParameter("@WindowGroupID", SqlDbType.Int, service.WindowGroupID);
                cmd.AddParameter("@PlaceID", SqlDbType.Int, service.PlaceID);
                cmd.AddParameter("@IsRequireScan", SqlDbType.Bit, service.IsRequireScan);
                cmd.AddParameter("@QueueID", SqlDbType.Int, service.QueueID);
                cmd.AddParameter("@ServiceName", SqlDbType.VarChar, service.ServiceName);
                cmd.AddParameter("@IsActive", SqlDbType.Bit, service.IsActive);
                cmd.AddParameter("@TravelTime", SqlDbType.Int, service.TravelTime);
                // Only the route type is stored with the service; the individual hops go through
                // AddRouteItem.
                cmd.AddParameter("@ServiceRouteTypeID", SqlDbType.Int, service.ServiceRouteTypeId);
                

                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Adds one hop per call. Both window-group IDs and the service ID are taken from the item,
        /// and no return value confirms the insert.
        /// </summary>
        internal void AddRouteItem(IStoreConnection connection, ServiceRouteItem routeItem)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.ServiceData_AddRouteItem"))
            {
                cmd.AddParameter("@ServiceID", SqlDbType.Int, routeItem.ServiceId);
                cmd.AddParameter("@FromWindowGroupID", SqlDbType.Int, routeItem.FromWindowGroupId);
                cmd.AddParameter("@ToWindowGroupID", SqlDbType.Int, routeItem.ToWindowGroupId);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// id is nullable and is passed on unchanged, so the same method serves both a given route
        /// type and a call with no id.
        /// </summary>
        internal IDataReader GetRouteTypes(IStoreConnection connection, int? id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.ServiceData_GetRouteTypes"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                return cmd.ExecuteReader();
            }
        }
    }
}
