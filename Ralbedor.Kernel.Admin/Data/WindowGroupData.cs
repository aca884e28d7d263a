/*
 * Reads and saves window groups and their windows through stored procedures in the adm schema, and
 * lists the lookup values for window show modes and monitor systems. Each method takes a command
 * from connection.NextCommand, binds arguments with SqlCommandHelper and disposes the command on
 * return. Methods that return a reader leave the open IDataReader to the caller, who must consume
 * and dispose it. Save and SaveWindow return the first column of the first row the procedure
 * produces, converted to Int32.
 */
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using System;
using System.Data;


namespace Ralbedor.Kernel.Admin.Data
{
    internal class WindowGroupData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand command = connection.NextCommand("adm.WindowGroupData_GetList"))
            {
                return command.ExecuteReader();
            }
        }

        internal IDataReader GetWindowList(IStoreConnection connection, Int32 windowGroupID)
        {
            using (IDbCommand command = connection.NextCommand("adm.WindowGroupData_GetWindowList"))
            {
                SqlCommandHelper.AddParameter(command, "@WindowGroupID", SqlDbType.Int, windowGroupID);

                return command.ExecuteReader();
            }
        }


        internal IDataReader Load(IStoreConnection connection, Int32 windowGroupID)
        {
            using (IDbCommand command = connection.NextCommand("adm.WindowGroupData_Load"))
            {
                // This procedure takes the group id under @ID, not @WindowGroupID as in
                // GetWindowList.
                SqlCommandHelper.AddParameter(command, "@ID", SqlDbType.Int, windowGroupID);

                return command.ExecuteReader();
            }
        }


        internal Int32 Save(IStoreConnection connection, WindowGroup windowGroup)
        {
            using (IDbCommand command = connection.NextCommand("adm.WindowGroupData_Save"))
            {
                // Each WindowGroup field the procedure stores is bound here by name, so the
                // parameter names here and in adm.WindowGroupData_Save must change together.
                SqlCommandHelper.AddParameter(command, "@ID", SqlDbType.Int, windowGroup.ID);
                SqlCommandHelper.AddParameter(command, "@Name", SqlDbType.VarChar, windowGroup.Name);
                SqlCommandHelper.AddParameter(command, "@PlaceID", SqlDbType.Int, windowGroup.PlaceID);
                SqlCommandHelper.AddParameter(command, "@Type", SqlDbType.VarChar, windowGroup.Type);
                SqlCommandHelper.AddParameter(command, "@QueueType", SqlDbType.Int, windowGroup.QueueType);
                SqlCommandHelper.AddParameter(command, "@SecurityRole", SqlDbType.VarChar, windowGroup.SecurityRole);
                SqlCommandHelper.AddParameter(command, "@MaxIdleTime", SqlDbType.Int, windowGroup.MaxIdleTime);
                SqlCommandHelper.AddParameter(command, "@MaxWaitingTime", SqlDbType.Int, windowGroup.MaxWaitingTime);
                SqlCommandHelper.AddParameter(command, "@MaxProcessingTime", SqlDbType.Int, windowGroup.MaxProcessingTime);
                SqlCommandHelper.AddParameter(command, "@HoldOverCount", SqlDbType.Int, windowGroup.HoldOverCount);
                SqlCommandHelper.AddParameter(command, "@HoldOverMinutes", SqlDbType.Int, windowGroup.HoldOverMinutes);
                SqlCommandHelper.AddParameter(command, "@SessionID", SqlDbType.Int, windowGroup.SessionID);
                SqlCommandHelper.AddParameter(command, "@VoicePattern", SqlDbType.VarChar, windowGroup.VoicePattern);
                // Convert.ToInt32 turns the scalar, whatever numeric type the procedure selects,
                // into Int32.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        internal Int32 SaveWindow(IStoreConnection connection, Window window)
        {
            using (IDbCommand command = connection.NextCommand("adm.WindowGroupData_SaveWindow"))
            {
                // The window carries its group link as @WindowGroupID, so a window is saved on its
                // own rather than through Save.
                SqlCommandHelper.AddParameter(command, "@ID", SqlDbType.Int, window.ID);
                SqlCommandHelper.AddParameter(command, "@WindowGroupID", SqlDbType.Int, window.WindowGroupID);
                SqlCommandHelper.AddParameter(command, "@Number", SqlDbType.Int, window.Number);
                SqlCommandHelper.AddParameter(command, "@SectorID", SqlDbType.Int, window.SectorID);
                SqlCommandHelper.AddParameter(command, "@IP", SqlDbType.VarChar, window.IP);
                SqlCommandHelper.AddParameter(command, "@Port", SqlDbType.Int, window.Port);
                // The monitor system key is bound as a UniqueIdentifier, while the show mode is an
                // Int32 key. Their lookup lists are read by GetWindowMonitorSystemList and
                // GetWindowShowModeList.
                SqlCommandHelper.AddParameter(command, "@WindowMonitorSystemID", SqlDbType.UniqueIdentifier, window.WindowMonitorSystemID);
                SqlCommandHelper.AddParameter(command, "@WindowShowModeID", SqlDbType.Int, window.WindowShowModeID);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        internal IDataReader LoadWindow(IStoreConnection connection, Int32 windowID)
        {
            using (IDbCommand command = connection.NextCommand("adm.WindowGroupData_LoadWindow"))
            {
                // Loads one window by its own id, bound as @WindowID, whereas GetWindowList
                // returns all windows of a group.
                SqlCommandHelper.AddParameter(command, "@WindowID", SqlDbType.Int, windowID);

                return command.ExecuteReader();
            }
        }

        internal IDataReader GetWindowShowModeList(IStoreConnection connection)
        {
            // This lookup list and the next take no parameters. Like the other readers, they are
            // returned open for the caller to dispose.
            using (IDbCommand command = connection.NextCommand("adm.WindowGroupData_GetWindowShowModeList"))
            {
                return command.ExecuteReader();
            }
        }

        internal IDataReader GetWindowMonitorSystemList(IStoreConnection connection)
        {
            using (IDbCommand command = connection.NextCommand("adm.WindowGroupData_GetWindowMonitorSystemList"))
            {
                return command.ExecuteReader();
            }
        }
    }

}
