/*
 * Reads the full settings list through a parameterless stored procedure, returning the reader for
 * the caller to dispose.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
    internal class SettingData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (var cmd = connection.NextCommand("tic.SettingData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }
    }
}
