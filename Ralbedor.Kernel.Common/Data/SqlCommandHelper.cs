/*
 * Extension that adds a MySqlConnector parameter to any IDbCommand. The SqlDbType argument is
 * ignored, a DataTable value is serialized to JSON first, and null becomes DBNull.
 */
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using MySqlConnector;

namespace Ralbedor.Kernel.Common.Data
{
    public static class SqlCommandHelper
    {
        public static void AddParameter(this IDbCommand command, string parameterName, System.Data.SqlDbType type, object value)
        {
            // Табличный параметр (Structured) передаётся процедуре как JSON-массив строк: [{"Столбец": значение, ...}]
            DataTable table = value as DataTable;
            // For example, a table with columns Id and Name and one row (1, DBNull) becomes
            // [{"Id":1,"Name":null}].
            if (table != null)
                value = new JavaScriptSerializer().Serialize(table.Rows.Cast<DataRow>().Select(row => table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row.IsNull(c) ? null : row[c])).ToList());
            command.Parameters.Add(
                new MySqlParameter(parameterName, value ?? System.DBNull.Value)
            );
        }
    }
}
