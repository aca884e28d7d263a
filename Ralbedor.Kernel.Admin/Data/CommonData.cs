/*
 * Wraps the shared administration stored procedures: writing audit records, reading an entity's
 * change history by day count or by date range, fetching a state string by id, checking entity
 * presence and reading the menu. Each reader-returning method disposes its command and leaves the
 * open reader to the caller, who must dispose it. All calls run on the connection they are given,
 * so inside a caller's transaction they share it.
 */
using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Data
{
    class CommonData
    {
        /// <summary>
        /// actionType is stored as its int value. The controllers pass entityState as the JSON from
        /// before the change, or null for a create.
        /// </summary>
        internal void WriteLog(IStoreConnection connection, string entityName, ActionType actionType, string entityId, string login, string comment, string entityState = null)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.CommonData_WriteLog"))
            {
                cmd.AddParameter("@EntityName", SqlDbType.VarChar, entityName);
                cmd.AddParameter("@ActionType", SqlDbType.Int, (int)actionType);
                cmd.AddParameter("@EntityId", SqlDbType.VarChar, entityId);
                cmd.AddParameter("@Login", SqlDbType.VarChar, login);
                cmd.AddParameter("@Comment", SqlDbType.VarChar, comment);
                cmd.AddParameter("@EntityState", SqlDbType.VarChar, entityState);

                cmd.ExecuteNonQuery();
            }
        }

        internal IDataReader GetHistory(IStoreConnection connection, string entityName, int dayCount)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.CommonData_GetHistory"))
            {
                cmd.AddParameter("@EntityName", SqlDbType.VarChar, entityName);
                cmd.AddParameter("@DayCount", SqlDbType.Int, dayCount);

                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// start is required, while end is a DateTime? that may be null.
        /// </summary>
        internal IDataReader GetHistoryForPeriod(IStoreConnection connection, string entityName, DateTime start, DateTime? end)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.CommonData_GetHistoryForPeriod"))
            {
                cmd.AddParameter("@EntityName", SqlDbType.VarChar, entityName);
                cmd.AddParameter("@Start", SqlDbType.DateTime, start);
                cmd.AddParameter("@End", SqlDbType.DateTime, end);

                return cmd.ExecuteReader();
            }
        }

        internal string GetNextState(IStoreConnection connection, int id)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.CommonData_GetNextState"))
            {
                cmd.AddParameter("@ID", SqlDbType.Int, id);

                // The "as string" cast gives null when the procedure returns no row, a NULL or a
                // non-string value. Callers therefore get null rather than an exception.
                return cmd.ExecuteScalar() as string;
            }
        }

        internal IDataReader CheckEntitiesPresence(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.CommonData_CheckEntitiesPresence"))
            {
                // The reader's columns are set by the procedure, and the caller must dispose the
                // reader.
                return cmd.ExecuteReader();
            }
        }

        internal IDataReader GetMenu(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("adm.CommonData_GetMenu"))
            {
                return cmd.ExecuteReader();
            }
        }
    }
}
