/*
 * Reads and clears trace records through the trace commands: the category list, a filtered list of
 * entries, and a full clear.
 */
using System.Data;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    class TraceData
    {
        internal IDataReader GetCategoryList(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("trace.TraceData_GetCategoryList"))
            {
                return cmd.ExecuteReader();
            }
        }

        /// <summary>
        /// Takes no parameters, so the clear is not limited to a category or a range.
        /// </summary>
        internal void Clear(IStoreConnection connection)
        {
            using (IDbCommand cmd = connection.NextCommand("trace.TraceData_Clear"))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sends all five filters to one command. endID is the only nullable one and is passed on
        /// unchanged when it has no value. stringPattern and count go as given.
        /// </summary>
        internal IDataReader GetList(IStoreConnection connection, int categoryID, int startID, int? endID, string stringPattern, int count)
        {
            using (IDbCommand cmd = connection.NextCommand("trace.TraceData_GetList"))
            {
                cmd.AddParameter("@CategoryID", SqlDbType.Int, categoryID);
                cmd.AddParameter("@StartID", SqlDbType.Int, startID);
                cmd.AddParameter("@EndID", SqlDbType.Int, endID);
                cmd.AddParameter("@StringPattern", SqlDbType.VarChar, stringPattern);
                cmd.AddParameter("@Count", SqlDbType.Int, count);

                return cmd.ExecuteReader();
            }
        }
    }
}
