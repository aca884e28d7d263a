/*
 * Runs the stored procedures for actions. Some are queries that hand an open reader to the caller;
 * others save or delete an action or change its links to roles. Each method gets a command from
 * the connection by procedure name and adds parameters through SqlCommandHelper. It then executes
 * the command on the caller's connection, and the caller decides the transaction around it.
 */
using System;
using System.Data;
using MySqlConnector;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Model;

namespace Ralbedor.Kernel.Security.Data
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly. It holds no state, so one
    /// instance can serve any number of calls.
    /// </summary>
    class ActionData
    {
        /// <summary>
        /// The command is disposed when the using block ends, but the reader is returned to the
        /// caller, who owns it and must dispose it. The other reader methods follow the same
        /// pattern.
        /// </summary>
        internal IDataReader GetSecurityItemList(IStoreConnection connection, int securityItemId)
        {
            using (IDbCommand command = connection.NextCommand("sec.ActionData_GetSecurityItemList"))
            {
                SqlCommandHelper.AddParameter(command, "@SecurityItemId", SqlDbType.Int, securityItemId);
                return command.ExecuteReader();
            }

        }
        internal IDataReader GetFullList(IStoreConnection connection)
        {
            using (IDbCommand command = connection.NextCommand("sec.ActionData_GetFullList"))
            {
                return command.ExecuteReader();
            }

        }
        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand command = connection.NextCommand("sec.ActionData_Load"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, id);
                return command.ExecuteReader();
            }
        }
        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand command = connection.NextCommand("sec.ActionData_Delete"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, id);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns the procedure's scalar result as the action id. Convert.ToInt32 turns a null
        /// result into 0 and throws on DBNull. ModuleController passes an Id of 0 or below for a
        /// new action.
        /// </summary>
        internal int Save(IStoreConnection connection, Ralbedor.Kernel.Security.Model.Action action)
        {
            using (IDbCommand command = connection.NextCommand("sec.ActionData_Save"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, action.Id);
                SqlCommandHelper.AddParameter(command, "@SecurityItemId", SqlDbType.Int, action.SecurityItemId);
                SqlCommandHelper.AddParameter(command, "@Code", SqlDbType.VarChar, action.Code);
                SqlCommandHelper.AddParameter(command, "@Name", SqlDbType.VarChar, action.Name);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
        /// <summary>
        /// Adds one action-role link. ModuleController calls ClearRoles first, so the links of an
        /// existing action are rebuilt from an empty state.
        /// </summary>
        internal void AddRole(IStoreConnection connection, int actionId, int roleId)
        {
            using (IDbCommand command = connection.NextCommand("sec.ActionData_AddRole"))
            {
                SqlCommandHelper.AddParameter(command, "@ActionId", SqlDbType.Int, actionId);
                SqlCommandHelper.AddParameter(command, "@RoleId", SqlDbType.Int, roleId);
                command.ExecuteNonQuery();
            }
        }
        internal void ClearRoles(IStoreConnection connection, int actionId)
        {
            using (IDbCommand command = connection.NextCommand("sec.ActionData_ClearRoles"))
            {
                SqlCommandHelper.AddParameter(command, "@ActionId", SqlDbType.Int, actionId);
                command.ExecuteNonQuery();
            }
        }

    }
}
