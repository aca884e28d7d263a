/*
 * Runs the stored procedures for modules: a list query, a load that returns the multi-result
 * reader that ModuleController.Load walks, a delete and a save. Readers are handed to the caller,
 * who must dispose them.
 */
using System;
using System.Data;
using MySqlConnector;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Model;

namespace Ralbedor.Kernel.Security.Data
{
    class ModuleData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand command = connection.NextCommand("sec.ModuleData_GetList"))
            {
                return command.ExecuteReader();
            }
        }
        internal IDataReader Load(IStoreConnection connection, int id)
        {
            using (IDbCommand command = connection.NextCommand("sec.ModuleData_Load"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, id);
                return command.ExecuteReader();
            }
        }
        internal void Delete(IStoreConnection connection, int id)
        {
            using (IDbCommand command = connection.NextCommand("sec.ModuleData_Delete"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, id);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Sends the module id as it is, 0 or below for a new module, and returns the scalar result
        /// as the id. ModuleController then uses that id for every child row.
        /// </summary>
        internal int Save(IStoreConnection connection, Module module)
        {
            using (IDbCommand command = connection.NextCommand("sec.ModuleData_Save"))
            {
                SqlCommandHelper.AddParameter(command, "@Id", SqlDbType.Int, module.Id);
                SqlCommandHelper.AddParameter(command, "@Code", SqlDbType.VarChar, module.Code);
                SqlCommandHelper.AddParameter(command, "@Name", SqlDbType.VarChar, module.Name);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

    }
}
