/*
 * Looks up, for one stage of a service, its sectors, its windows and the stage that follows. All
 * three calls run a tic stored procedure with the same two Int parameters, service ID and stage
 * ID. Each returns the reader for the caller to read and dispose; none of them reads a row itself.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
    internal class ServiceStageData
    {
        internal IDataReader GetSectors(IStoreConnection connection, int serviceID, int serviceStageID)
        {
            using (var cmd = connection.NextCommand("tic.ServiceStageData_GetSectors"))
            {
                SqlCommandHelper.AddParameter(cmd, "@ServiceID", SqlDbType.Int, serviceID);
                SqlCommandHelper.AddParameter(cmd, "@ServiceStageID", SqlDbType.Int, serviceStageID);
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetWindows(IStoreConnection connection, int serviceID, int serviceStageID)
        {
            using (var cmd = connection.NextCommand("tic.ServiceStageData_GetWindows"))
            {
                SqlCommandHelper.AddParameter(cmd, "@ServiceID", SqlDbType.Int, serviceID);
                SqlCommandHelper.AddParameter(cmd, "@ServiceStageID", SqlDbType.Int, serviceStageID);
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Whether a following stage exists is learned only by reading the returned reader.
        /// </summary>
        internal IDataReader GetNextStage(IStoreConnection connection, int serviceID, int serviceStageID)
        {
            using (var cmd = connection.NextCommand("tic.ServiceStageData_GetNextStage"))
            {
                SqlCommandHelper.AddParameter(cmd, "@ServiceID", SqlDbType.Int, serviceID);
                SqlCommandHelper.AddParameter(cmd, "@ServiceStageID", SqlDbType.Int, serviceStageID);
                return cmd.ExecuteReader();
            }
        }
    }
}
