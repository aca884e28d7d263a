/*
 * Maps a login string to a numeric user ID through two stored procedures: one also sends a name,
 * and the other only looks the ID up.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
    internal class UserData
    {
        internal int UpdateRegistration(IStoreConnection connection, string ntLogin, string fio)
        {
            using (IDbCommand command = connection.NextCommand("tic.UserData_UpdateRegistration"))
            {
                command.AddParameter("@NtLogin", SqlDbType.VarChar, ntLogin);
                command.AddParameter("@FIO", SqlDbType.VarChar, fio);

                // Convert.ToInt32 gives 0 when the procedure returns no scalar (null), but it
                // throws InvalidCastException on a DBNull value.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        internal int GetUserID(IStoreConnection connection, string ntLogin)
        {
            using (IDbCommand command = connection.NextCommand("tic.UserData_GetUserID"))
            {
                command.AddParameter("@NtLogin", SqlDbType.VarChar, ntLogin);

                // The same conversion applies here, so an unknown login that yields no row comes
                // back as 0 rather than as an error.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}
