/*
 * Reads the data behind queue monitors. It fetches a monitor's settings by a string ID, lists
 * windows and sectors, reads summary info per window group, and reads attributes for a monitor
 * type at a place. Every method runs one stored procedure and returns its open IDataReader. The
 * command is disposed on return, while the reader passes to the caller, who must consume and
 * dispose it.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
    internal class WindowQueueData
    {
        /// <summary>
        /// The monitor ID is a string sent as VarChar rather than a numeric key.
        /// </summary>
        internal IDataReader GetMonitorSettings(IStoreConnection storeConnection, string monitorID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowQueueData_GetMonitorSettings"))
            {
                command.AddParameter("@MonitorID", SqlDbType.VarChar, monitorID);

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Unlike its method name, this runs the WindowGetListFromRoute procedure and filters by
        /// both a window ID and a sector ID.
        /// </summary>
        internal IDataReader WindowGetFromRoute(IStoreConnection storeConnection, int windowID, int sectorID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowQueueData_WindowGetListFromRoute"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);
                
                return command.ExecuteReader();
            }
        }

        internal IDataReader WindowGetList(IStoreConnection storeConnection, int windowID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowQueueData_WindowGetList"))
            {
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Lists by sector alone, with no window ID, unlike WindowGetFromRoute.
        /// </summary>
        internal IDataReader SectorGetList(IStoreConnection storeConnection, int sectorID)
        {
            using (var command = storeConnection.NextCommand("tic.WindowQueueData_SectorGetList"))
            {
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// withOpenWindows is sent as a Bit, so true and false become 1 and 0. GetSectorInfo takes
        /// the same group ID and flag pair.
        /// </summary>
        internal IDataReader GetWindowsInfo(IStoreConnection connection, int windowGroupID, bool withOpenWindows)
        {
            using (IDbCommand command = connection.NextCommand("tic.WindowQueueData_GetWindowsInfo"))
            {
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@WithOpenWindows", SqlDbType.Bit, withOpenWindows);

                return command.ExecuteReader();
            }
        }

        internal IDataReader GetSectorInfo(IStoreConnection storeConnection, int windowGroupID, bool withOpenWindows)
        {
            using (var command = storeConnection.NextCommand("tic.WindowQueueData_GetSectorInfo"))
            {
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@WithOpenWindows", SqlDbType.Bit, withOpenWindows);

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Attributes are selected by the pair of monitor type and place, and both IDs are required
        /// ints.
        /// </summary>
        internal IDataReader GetAttributes(IStoreConnection connection, int monitorTypeID, int placeID)
        {
            using (var command = connection.NextCommand("tic.WindowQueueData_GetAttributes"))
            {
                command.AddParameter("@MonitorTypeID", SqlDbType.Int, monitorTypeID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);

                return command.ExecuteReader();
            }
        }
    }
}
