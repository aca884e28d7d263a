/*
 * Runs two parameterless log commands on a connection the caller supplies: GetList hands back an
 * open reader that the caller must read and dispose, and Clear executes a non-query and returns
 * nothing.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class DeviceLogData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("log.DeviceLogData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }

        internal void Clear(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("log.DeviceLogData_Clear"))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
