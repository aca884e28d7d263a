/*
 * Wraps five database commands for infomat records on a connection that the caller opens and must
 * keep open. GetList, GetFailureList and Load return a live reader, which the caller then owns and
 * must finish reading before the connection closes. Save sends every Infomat field and returns the
 * int the command yields. Delete removes a record by ID.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Data
{
    class InfomatData
    {
        internal IDataReader GetList(IStoreConnection connection, int infomatGroupID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatData_GetList"))
            {
                cmd.AddParameter("@InfomatGroupID", SqlDbType.Int, infomatGroupID);

                // The using block disposes only the command; the reader returned here stays with
                // the caller, who must dispose it.
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetFailureList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatData_GetFailureList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatData_Load"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                return cmd.ExecuteReader();
            }
        }

        internal int Save(IStoreConnection connection, Infomat infomat)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatData_Save"))
            {
                // ID is passed as it stands, so what a given value such as 0 means is decided by
                // the database command, not by this method.
                cmd.AddParameter("@ID", SqlDbType.Int, infomat.ID);
                cmd.AddParameter("@Name", SqlDbType.VarChar, infomat.Name);
                cmd.AddParameter("@InfomatGroupID", SqlDbType.Int, infomat.InfomatGroupID);
                cmd.AddParameter("@CoordinateX", SqlDbType.Int, infomat.CoordinateX);
                cmd.AddParameter("@CoordinateY", SqlDbType.Int, infomat.CoordinateY);
                cmd.AddParameter("@Floor", SqlDbType.Int, infomat.Floor);

                // Convert.ToInt32 turns the scalar into an int: a null result, meaning no rows,
                // becomes 0, while a DBNull value throws InvalidCastException.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.InfomatData_Delete"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
