/*
 * Wraps role commands in the security schema on a caller-owned connection. The two list methods
 * return open readers that the caller must read and dispose. Delete takes an ID. Save sends ID,
 * module, code and name and returns the command's scalar as an int.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Model;

namespace Ralbedor.Kernel.Security.Data
{
    class RoleData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand command = connection.NextCommand("sec.RoleData_GetList"))
            {
                return command.ExecuteReader();
            }
        }
        /// <summary>
        /// Behaves like GetList apart from the command it runs; the returned reader again belongs
        /// to the caller.
        /// </summary>
        internal IDataReader GetListWithActions(IStoreConnection connection)
        {
            using (IDbCommand command = connection.NextCommand("sec.RoleData_GetListWithActions"))
            {
                return command.ExecuteReader();
            }
        }
        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand command = connection.NextCommand("sec.RoleData_Delete"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, id);
                command.ExecuteNonQuery();
            }
        }
        internal int Save(IStoreConnection connection, Role role)
        {
            using (IDbCommand command = connection.NextCommand("sec.RoleData_Save"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, role.Id);
                SqlCommandHelper.AddParameter(command, "@ModuleId", SqlDbType.Int, role.ModuleId);
                SqlCommandHelper.AddParameter(command, "@Code", SqlDbType.VarChar, role.Code);
                SqlCommandHelper.AddParameter(command, "@Name", SqlDbType.VarChar, role.Name);
                // Convert.ToInt32 gives 0 for a null scalar and throws for DBNull, so callers
                // depending on the result need the command to return a value.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}
