using System.Data;
using MySqlConnector;

namespace Ralbedor.Kernel.Common.Data
{
    public static class SqlCommandHelper
    {
        public static void AddParameter(this IDbCommand command, string parameterName, System.Data.SqlDbType type, object value)
        {
            command.Parameters.Add(
                new MySqlParameter(parameterName, value ?? System.DBNull.Value)
            );
        }
    }
}
