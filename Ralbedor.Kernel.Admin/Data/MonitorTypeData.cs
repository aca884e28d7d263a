/*
 * Reads and rewrites the attributes of a monitor type for one place, and lists monitor views.
 * Attributes are keyed by the pair of monitor type and place. ClearAttributes removes them for
 * that pair, and SaveAttribute writes one name/value pair for it. To replace a set, a caller
 * passes the same pair to ClearAttributes and then to one SaveAttribute call per attribute.
 */
using System.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class MonitorTypeData
    {
        internal IDataReader GetViews(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorTypeData_GetViews"))
            {
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Both keys are needed: the same monitor type can carry different attributes in different
        /// places.
        /// </summary>
        internal IDataReader GetAttributes(IStoreConnection connection, int monitorTypeID, int placeID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorTypeData_GetAttributes"))
            {
                cmd.AddParameter("@MonitorTypeID", SqlDbType.Int, monitorTypeID);
                cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);

                return cmd.ExecuteReader();
            }
        }

        internal void ClearAttributes(IStoreConnection connection, int monitorTypeID, int placeID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorTypeData_ClearAttributes"))
            {
                cmd.AddParameter("@MonitorTypeID", SqlDbType.Int, monitorTypeID);
                cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Name and Value are both bound as VarChar, so a caller must turn any typed value into
        /// text before the call.
        /// </summary>
        internal void SaveAttribute(IStoreConnection connection, int monitorTypeID, int placeID, MonitorTypeAttribute attribute)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.MonitorTypeData_SaveAttribute"))
            {
                cmd.AddParameter("@MonitorTypeID", SqlDbType.Int, monitorTypeID);
                cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                cmd.AddParameter("@Name", SqlDbType.VarChar, attribute.Name);
                cmd.AddParameter("@Value", SqlDbType.VarChar, attribute.Value);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
