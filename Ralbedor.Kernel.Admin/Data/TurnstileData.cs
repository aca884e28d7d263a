/*
 * Turnstile data access, which uses two keys: an integer UID for Load and Delete, and a string ID
 * that Save writes and CheckID tests. Save returns the int scalar from its command. CheckID
 * returns a boolean for a given string ID and UID, so a caller can test an ID before calling Save.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Data
{
    class TurnstileData
    {
        internal IDataReader GetList(IStoreConnection connection, int turnstileGroupID)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileData_GetList"))
            {
                cmd.AddParameter("@TurnstileGroupID", SqlDbType.Int, turnstileGroupID);

                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetFailureList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileData_GetFailureList"))
            {
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Deletes by the integer UID, not by the string ID.
        /// </summary>
        internal void Delete(IStoreConnection connection, int uid)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileData_Delete"))
            {
                cmd.AddParameter("@UID", SqlDbType.Int, uid);

                cmd.ExecuteNonQuery();
            }
        }


        internal IDataReader Load(IStoreConnection connection, int uid)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileData_Load"))
            {
                cmd.AddParameter("@UID", SqlDbType.Int, uid);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Sends both the string ID and the integer Uid in one call. Its return value is converted
        /// the same way as in the other Save methods, so a null scalar gives 0.
        /// </summary>
        internal int Save(IStoreConnection connection, Turnstile turnstile)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileData_Save"))
            {
                cmd.AddParameter("@ID", SqlDbType.VarChar, turnstile.ID);
                cmd.AddParameter("@UID", SqlDbType.Int, turnstile.Uid);
                cmd.AddParameter("@Name", SqlDbType.VarChar, turnstile.Name);
                cmd.AddParameter("@TurnstileGroupID", SqlDbType.VarChar, turnstile.TurnstileGroupID);
                cmd.AddParameter("@MonitorID", SqlDbType.VarChar, turnstile.MonitorID);
                cmd.AddParameter("@IP", SqlDbType.VarChar, turnstile.IP);
                cmd.AddParameter("@Port", SqlDbType.Int, turnstile.Port);
                cmd.AddParameter("@ShowInFailure", SqlDbType.Bit, turnstile.ShowInFailureList);

                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Passes the candidate string ID together with the UID of the turnstile being worked on.
        /// </summary>
        internal bool CheckID(IStoreConnection connection, string turnstileID, int uid)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.TurnstileData_CheckID"))
            {
                cmd.AddParameter("@ID", SqlDbType.VarChar, turnstileID);
                cmd.AddParameter("@UID", SqlDbType.Int, uid);

                // Convert.ToBoolean maps a numeric scalar to true when it is non-zero, so 1 gives
                // true and 0 gives false. A null scalar gives false, and a DBNull result throws
                // InvalidCastException.
                return Convert.ToBoolean(cmd.ExecuteScalar());
            }
        }
    }
}
