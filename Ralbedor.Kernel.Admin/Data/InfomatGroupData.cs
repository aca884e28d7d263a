/*
 * Wraps four database commands for infomat groups on a connection the caller keeps open. GetList
 * and Load return a live reader that the caller must dispose. Save sends ID, name and place and
 * returns the command's scalar as an int. Delete removes a group by ID.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Data
{
    class InfomatGroupData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatGroupData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatGroupData_Load"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                // Only the command is disposed on return; reading and disposing the reader is the
                // caller's job.
                return cmd.ExecuteReader();
            }
        }

        internal int Save(IStoreConnection connection, InfomatGroup infomatGroup)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatGroupData_Save"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, infomatGroup.ID);
                cmd.AddParameter("@Name", SqlDbType.VarChar, infomatGroup.Name);
                cmd.AddParameter("@PlaceID", SqlDbType.Int, infomatGroup.PlaceID);

                // A null scalar converts to 0 and a DBNull scalar throws InvalidCastException, so
                // the command must yield a value.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatGroupData_Delete"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
