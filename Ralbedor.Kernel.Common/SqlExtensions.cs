/*
 * Helpers in the System namespace for MySqlConnector commands and readers. AddParameter sets only
 * the name and value. GetValue maps DBNull to default(T), and CreateCommand makes a
 * stored-procedure command.
 */
using System.Data;
using MySqlConnector;

namespace System
{
    public static class Sql
    {
        public static void AddParameter(this MySqlCommand command, string parameterName, SqlDbType type, object value)
        {
            command.Parameters.Add(
                new MySqlParameter
                {
                    ParameterName = parameterName,
                    Value = value
                }
            );
        }

        public static T GetValue<T>(this IDataReader reader, string fieldName)
        {
            var value = reader[fieldName];

            if (value is DBNull)
                return default(T);

            // T must match the column's runtime type exactly, because the cast unboxes and does
            // not convert; for example, an int read as long throws.
            return (T)value;
        }

        public static MySqlCommand CreateCommand(this MySqlConnection connection, string procedureName)
        {
            return new MySqlCommand(procedureName, connection) { CommandType = CommandType.StoredProcedure };
        }
    }
}
