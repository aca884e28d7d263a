/*
 * Runs the delete and save commands for security items on a connection the caller supplies. Save
 * passes ID, module, code and name and returns the command's scalar converted to int.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Model;

namespace Ralbedor.Kernel.Security.Data
{
    class SecurityItemData
    {
        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand command = connection.NextCommand("sec.SecurityItemData_Delete"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, id);
                command.ExecuteNonQuery();
            }
        }
        internal int Save(IStoreConnection connection, SecurityItem securityItem)
        {
            using (IDbCommand command = connection.NextCommand("sec.SecurityItemData_Save"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, securityItem.Id);
                SqlCommandHelper.AddParameter(command, "@ModuleId", SqlDbType.Int, securityItem.ModuleId);
                SqlCommandHelper.AddParameter(command, "@Code", SqlDbType.VarChar, securityItem.Code);
                SqlCommandHelper.AddParameter(command, "@Name", SqlDbType.VarChar, securityItem.Name);
                // A null scalar becomes 0 here, and a DBNull one throws InvalidCastException.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}
