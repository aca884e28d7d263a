using System.Data;
using System.Data.SqlClient;

namespace System
{
    public static class Sql
    {
        public static void AddParameter(this SqlCommand command, string parameterName, SqlDbType type, object value)
        {
            command.Parameters.Add(
                new SqlParameter
                {
                    ParameterName = parameterName,
                    SqlDbType = type,
                    Value = value
                }
            );
        }

        public static T GetValue<T>(this IDataReader reader, string fieldName)
        {
            var value = reader[fieldName];

            if (value is DBNull)
                return default(T);

            return (T)value;
        }

        public static SqlCommand CreateCommand(this SqlConnection connection, string procedureName)
        {
            return new SqlCommand(procedureName, connection) { CommandType = CommandType.StoredProcedure };
        }
    }
}
