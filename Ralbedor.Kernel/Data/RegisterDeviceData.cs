/*
 * Registers a device by its ID, IP address and optional port, and looks up a monitor by the same
 * three values. Registering runs a log procedure as a non-query. The lookup runs a tic procedure
 * and returns its reader for the caller to dispose.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
    internal class RegisterDeviceData
    {
        internal void Register(IStoreConnection connection, string deviceID, string ip, int? port)
        {
            using (var cmd = connection.NextCommand("log.RegisterDeviceData_Register"))
            {
                SqlCommandHelper.AddParameter(cmd, "@DeviceID", SqlDbType.VarChar, deviceID);
                SqlCommandHelper.AddParameter(cmd, "@IP", SqlDbType.VarChar, ip);
                // The port is nullable and passed through to the parameter as given.
                SqlCommandHelper.AddParameter(cmd, "@Port", SqlDbType.Int, port);

                cmd.ExecuteNonQuery();
            }
        }

        internal IDataReader FindMonitor(IStoreConnection connection, string deviceID, string ip, int? port)
        {
            using (var cmd = connection.NextCommand("tic.RegisterDeviceData_FindMonitor"))
            {
                SqlCommandHelper.AddParameter(cmd, "@DeviceID", SqlDbType.VarChar, deviceID);
                SqlCommandHelper.AddParameter(cmd, "@IP", SqlDbType.VarChar, ip);
                SqlCommandHelper.AddParameter(cmd, "@Port", SqlDbType.Int, port);

                return cmd.ExecuteReader();
            }
        }
    }
}
