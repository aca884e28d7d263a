/*
 * Turnstile groups: list, load, delete and save, each a single command on the caller's connection.
 * Save sends a from-place, a to-place and a window group as int keys, and returns the int that its
 * command yields.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class TurnstileGroupData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileGroupData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileGroupData_Delete"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                cmd.ExecuteNonQuery();
            }
        }

        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileGroupData_Load"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Both place keys and the window-group key are sent without any check here. Any check on
        /// them is left to the command.
        /// </summary>
        internal int Save(IStoreConnection connection, TurnstileGroup turnstileGroup)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileGroupData_Save"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, turnstileGroup.ID);
                cmd.AddParameter("@Name", SqlDbType.VarChar, turnstileGroup.Name);
                cmd.AddParameter("@FromPlaceID", SqlDbType.Int, turnstileGroup.FromPlaceID);
                cmd.AddParameter("@ToPlaceID", SqlDbType.Int, turnstileGroup.ToPlaceID);
                cmd.AddParameter("@WindowGroupID", SqlDbType.Int, turnstileGroup.WindowGroupID);

                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }
}
