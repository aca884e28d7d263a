/*
 * Runs one parameterless read of sessions and returns the open reader, which the caller must
 * dispose.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class SessionData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.SessionData_GetList"))
            {
                return cmd.ExecuteReader();
            }
        }
    }
}
