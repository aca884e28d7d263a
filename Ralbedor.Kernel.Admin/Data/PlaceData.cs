/*
 * Data access for places: list, load, delete, save and reorder. Each is a single command on the
 * caller's connection. Save returns the scalar that its command yields, converted to int.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class PlaceData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.PlaceData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.PlaceData_Delete"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                cmd.ExecuteNonQuery();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.PlaceData_Load"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                return cmd.ExecuteReader();
            }
        }

        internal int Save(IStoreConnection connection, Place place)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.PlaceData_Save"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, place.ID);
                cmd.AddParameter("@Name", SqlDbType.VarChar, place.Name);
                cmd.AddParameter("@MaxPeople", SqlDbType.Int, place.MaxPeople);
                cmd.AddParameter("@SecurityRole", SqlDbType.VarChar, place.SecurityRole);

                // Convert.ToInt32 turns a null scalar into 0 and a decimal such as 12.0 into 12. A
                // DBNull result throws InvalidCastException.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Only this place and its target position are sent. Moving any other places to make room
        /// is left to the command.
        /// </summary>
        internal void SaveChangedOrder(IStoreConnection connection, int id, int newOrder)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.PlaceData_ChangeOrder"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);
                cmd.AddParameter("@newOrder", SqlDbType.Int, newOrder);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
