/*
 * Runs the two shared stat stored procedures and returns their open readers, which the caller must
 * dispose.
 */
using Ralbedor.Kernel.Common.Data;
using System.Data;

namespace Ralbedor.Kernel.Statistics.Data
{
    internal class CommonData
    {
        internal IDataReader GetWindowGroups(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("stat.CommonData_GetWindowGroups"))
            {
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Rows carry WindowGroupID, SectorID and FullName, as WindowController reads them.
        /// </summary>
        internal IDataReader GetWindowGroupSectors(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("stat.CommonData_GetWindowGroupSectors"))
            {
                return cmd.ExecuteReader();
            }
        }
    }
}
