/*
 * Sector queries and saves. GetList takes no filter, while GetPlaceSectors narrows the list to the
 * sectors of one place.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class SectorData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.SectorData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetPlaceSectors(IStoreConnection connection, int placeID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.SectorData_GetPlaceSectors"))
            {
                cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);

                return cmd.ExecuteReader();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.SectorData_Load"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// FullName, FirstName and LastName are sent as three separate values. Nothing here derives
        /// one from the others, so the caller sets each of them.
        /// </summary>
        internal int Save(IStoreConnection connection, Sector entity)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.SectorData_Save"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, entity.ID);
                cmd.AddParameter("@FullName", SqlDbType.VarChar, entity.FullName);
                cmd.AddParameter("@FirstName", SqlDbType.VarChar, entity.FirstName);
                cmd.AddParameter("@LastName", SqlDbType.VarChar, entity.LastName);
                cmd.AddParameter("@PlaceID", SqlDbType.Int, entity.PlaceID);

                // Returns the scalar as an int: a null scalar gives 0, and a DBNull result throws
                // InvalidCastException.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }
}
