/*
 * Closes the session through a parameterless stored procedure and returns its reader for the
 * caller to dispose.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
    internal class SessionData
    {
        internal IDataReader Close(IStoreConnection connection)
        {
            using (var cmd = connection.NextCommand("tic.SessionData_Close"))
            {
                return cmd.ExecuteReader();
            }
        }
    }
}
