/*
 * Thin wrappers over the stat.PlaceData_* stored procedures, each taking an open IStoreConnection
 * and returning the procedure's IDataReader. Three of the methods also send the caller's manager
 * roles as a one-column table-valued parameter named @Values, built the same way in each. Each
 * command is disposed when its method returns, while the reader goes back to the caller to read
 * and dispose.
 */
namespace Ralbedor.Kernel.Statistics.Data
{
    using System.Collections.Generic;
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    internal class PlaceData
    {
        /// <summary>
        /// sectorID may be null and is sent as a nullable Int parameter; what null selects is left
        /// to the procedure.
        /// </summary>
        internal IDataReader GetStatisticHeader(IStoreConnection connection, int placeID, int? sectorID)
        {
            using (var cmd = connection.NextCommand("stat.PlaceData_GetStatisticHeader"))
            {
                cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                cmd.AddParameter("@SectorID", SqlDbType.Int, sectorID);

                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetList(IStoreConnection connection, List<string> managerRoles)
        {
            // One row per role string in a column named Value; an empty list sends an empty table,
            // and a null list throws at managerRoles.Count.
            var roleTable = new DataTable();
            roleTable.Columns.Add("Value", typeof(string));
            for (var i = 0; i < managerRoles.Count; i++)
            {
                roleTable.Rows.Add(managerRoles[i]);
            }

            using (var cmd = connection.NextCommand("stat.PlaceData_GetList"))
            {
                // SqlDbType.Structured sends the DataTable as a table-valued parameter, so its
                // single string column must match the table type the procedure declares.
                cmd.AddParameter("@Values", SqlDbType.Structured, roleTable);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Builds the same role table as GetList and adds the place whose sectors are listed.
        /// </summary>
        internal IDataReader GetSectorList(IStoreConnection connection, int placeID, List<string> managerRoles)
        {
            var roleTable = new DataTable();
            roleTable.Columns.Add("Value", typeof(string));
            for (var i = 0; i < managerRoles.Count; i++)
            {
                roleTable.Rows.Add(managerRoles[i]);
            }

            using (var cmd = connection.NextCommand("stat.PlaceData_GetSectorList"))
            {
                cmd.AddParameter("@Values", SqlDbType.Structured, roleTable);
                cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Builds the same role table as GetList and adds the sector whose windows are listed.
        /// </summary>
        internal IDataReader GetSectorWindowList(IStoreConnection connection, int sectorID, List<string> managerRoles)
        {
            var roleTable = new DataTable();
            roleTable.Columns.Add("Value", typeof(string));
            for (var i = 0; i < managerRoles.Count; i++)
            {
                roleTable.Rows.Add(managerRoles[i]);
            }

            using (var cmd = connection.NextCommand("stat.PlaceData_GetSectorWindowList"))
            {
                cmd.AddParameter("@Values", SqlDbType.Structured, roleTable);
                cmd.AddParameter("@SectorID", SqlDbType.Int, sectorID);

                return cmd.ExecuteReader();
            }

        }

        /// <summary>
        /// The date is sent unchanged, including any time of day it carries.
        /// </summary>
        internal IDataReader GetWindowHistory(IStoreConnection connection, int windowID, System.DateTime date)
        {
            using (var cmd = connection.NextCommand("stat.PlaceData_GetWindowHistory"))
            {
                cmd.AddParameter("@WindowID", SqlDbType.Int, windowID);
                cmd.AddParameter("@Date", SqlDbType.DateTime, date);

                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetWindowDetails(IStoreConnection connection, int windowID)
        {
            using (var cmd = connection.NextCommand("stat.PlaceData_GetWindowDetails"))
            {
                cmd.AddParameter("@WindowID", SqlDbType.Int, windowID);

                return cmd.ExecuteReader();
            }
        }
    }
}
