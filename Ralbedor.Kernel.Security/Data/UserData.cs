/*
 * Holds the user commands of the security schema, all run on a connection the caller owns. The
 * read methods return live readers for the caller to dispose. Save and ChangePassword hash
 * passwords with Crypto.HashPassword before they reach the database, so plain text never goes into
 * a parameter. Role membership is managed with ClearRoles and AddRole. Activation goes through a
 * single command that DeactivateUser and ReactivateUser share.
 */
using System;
using System.Data;
using System.Web.Helpers;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Model;

namespace Ralbedor.Kernel.Security.Data
{
    class UserData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_GetList"))
            {
                return command.ExecuteReader();
            }
        }
        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_Load"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, id);
                return command.ExecuteReader();
            }
        }
        /// <summary>
        /// The login is sent unchanged; whether the lookup ignores case or trims spaces depends on
        /// the database command.
        /// </summary>
        internal IDataReader LoadByLogin(IStoreConnection connection, string login)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_LoadByLogin"))
            {
                SqlCommandHelper.AddParameter(command, "@Login", SqlDbType.VarChar, login);
                return command.ExecuteReader();
            }
        }
        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_Delete"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, id);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Сохраняет пользователя; пустой пароль оставляет прежний
        /// </summary>
        internal int Save(IStoreConnection connection, User user)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_Save"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, user.Id);
                SqlCommandHelper.AddParameter(command, "@Login", SqlDbType.VarChar, user.Login);
                SqlCommandHelper.AddParameter(command, "@FirstName", SqlDbType.VarChar, user.FirstName);
                SqlCommandHelper.AddParameter(command, "@LastName", SqlDbType.VarChar, user.LastName);
                SqlCommandHelper.AddParameter(command, "@MiddleName", SqlDbType.VarChar, user.MiddleName);
                // user.Password must hold plain text, because it is hashed here; a value that is
                // already hashed would be hashed a second time. Crypto.HashPassword salts every
                // hash, so the same password yields a different string on each save.
                SqlCommandHelper.AddParameter(command, "@Password", SqlDbType.VarChar, string.IsNullOrEmpty(user.Password) ? null : Crypto.HashPassword(user.Password));
                SqlCommandHelper.AddParameter(command, "@PasswordPeriod", SqlDbType.Int, user.PasswordPeriod);
                SqlCommandHelper.AddParameter(command, "@PasswordNeedReset", SqlDbType.Bit, user.PasswordNeedReset);
                // The scalar is converted to int; null becomes 0 and DBNull throws.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
        /// <summary>
        /// ClearRoles followed by one AddRole per role replaces a user's role set; nothing here
        /// checks that an added role is not already assigned.
        /// </summary>
        internal void ClearRoles(IStoreConnection connection, int userId)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_ClearRoles"))
            {
                SqlCommandHelper.AddParameter(command, "@UserId", SqlDbType.Int, userId);
                command.ExecuteNonQuery();
            }
        }
        internal void AddRole(IStoreConnection connection, int userId, int roleId)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_AddRole"))
            {
                SqlCommandHelper.AddParameter(command, "@UserId", SqlDbType.Int, userId);
                SqlCommandHelper.AddParameter(command, "@RoleId", SqlDbType.Int, roleId);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Меняет пароль; пароль, заданный не самим пользователем, он должен сменить при входе
        /// </summary>
        internal void ChangePassword(IStoreConnection connection, int userId, string newPassword, bool isUserChange)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_ChangePassword"))
            {
                SqlCommandHelper.AddParameter(command, "@UserId", SqlDbType.Int, userId);
                // Crypto.HashPassword throws ArgumentNullException for a null password before the
                // command runs. Unlike Save, an empty string is hashed rather than skipped.
                SqlCommandHelper.AddParameter(command, "@Password", SqlDbType.VarChar, Crypto.HashPassword(newPassword));
                SqlCommandHelper.AddParameter(command, "@IsUserChange", SqlDbType.Bit, isUserChange);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// DeactivateUser and ReactivateUser differ only in the flag they pass to SetActive, so
        /// both run the same command.
        /// </summary>
        internal void DeactivateUser(IStoreConnection connection, int userId)
        {
            SetActive(connection, userId, false);
        }
        internal void ReactivateUser(IStoreConnection connection, int userId)
        {
            SetActive(connection, userId, true);
        }
        private static void SetActive(IStoreConnection connection, int userId, bool isActive)
        {
            using (IDbCommand command = connection.NextCommand("sec.UserData_SetActive"))
            {
                SqlCommandHelper.AddParameter(command, "@UserId", SqlDbType.Int, userId);
                SqlCommandHelper.AddParameter(command, "@IsActive", SqlDbType.Bit, isActive);
                command.ExecuteNonQuery();
            }
        }
    }
}
