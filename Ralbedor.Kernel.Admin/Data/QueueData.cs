/*
 * Reads and writes queue records through stored procedures in the adm schema, and creates, alters,
 * renames and drops the matching database sequences in the tic schema with plain DDL text. Every
 * method takes its command from connection.NextCommand and disposes that command before returning.
 * The list and load methods hand back an open IDataReader that the caller must read and dispose.
 * Sequence names cannot be passed as parameters, so they are placed inside square brackets after
 * EscapeIdentifier doubles any closing bracket.
 */
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace Ralbedor.Kernel.Admin.Data
{
    internal class QueueData
    {
        internal IDataReader GetList(IStoreConnection connection)
        {
            using (IDbCommand command = connection.NextCommand("adm.QueueData_GetList"))
            {
                // The caller owns the returned reader and must dispose it, because the using block
                // releases only the command.
                return command.ExecuteReader();
            }
        }

        internal void Delete(IStoreConnection connection, Int32 id)
        {
            using (IDbCommand command = connection.NextCommand("adm.QueueData_Delete"))
            {
                SqlCommandHelper.AddParameter(command, "@ID", SqlDbType.Int, id);

                command.ExecuteNonQuery();
            }
        }

        internal Int32 Save(IStoreConnection connection, Queue queue)
        {
            using (IDbCommand command = connection.NextCommand("adm.QueueData_Save"))
            {
                SqlCommandHelper.AddParameter(command, "@ID", SqlDbType.Int, queue.ID);
                SqlCommandHelper.AddParameter(command, "@QueueName", SqlDbType.VarChar, queue.QueueName);
                SqlCommandHelper.AddParameter(command, "@QueuePrefix", SqlDbType.VarChar, queue.QueuePrefix);
                SqlCommandHelper.AddParameter(command, "@StartValue", SqlDbType.Int, queue.StartValue);
                SqlCommandHelper.AddParameter(command, "@EndValue", SqlDbType.Int, queue.EndValue);
                SqlCommandHelper.AddParameter(command, "@NextResetTime", SqlDbType.DateTime, queue.NextResetTime);

                // Returns the first column of the first row the procedure yields, converted to
                // Int32.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        internal void DropSequence(IStoreConnection connection, String queueName)
        {
            using (IDbCommand command = connection.NextCommand(String.Format("DROP SEQUENCE [tic].[{0}]", EscapeIdentifier(queueName))))
            {
                // The text is a DDL statement rather than a procedure name, so the command type is
                // switched to Text before execution.
                command.CommandType = CommandType.Text;

                command.ExecuteNonQuery();
            }
        }

        internal void RenameSequence(IStoreConnection connection, String oldName, String newName)
        {
            using (IDbCommand command = connection.NextCommand(String.Format("RENAME TABLE [tic].[{0}] TO [tic].[{1}]", EscapeIdentifier(oldName), EscapeIdentifier(newName))))
            {
                command.CommandType = CommandType.Text;

                command.ExecuteNonQuery();
            }
        }

        internal void CreateSequence(IStoreConnection connection, String queueName, Int32 startValue, Int32 endValue)
        {
            // With startValue 1 and endValue 999, the sequence hands out 1, 2, … 999. Because of
            // CYCLE it then wraps back to MINVALUE 1, and CACHE 10 preallocates ten values at a
            // time.
            using (IDbCommand command = connection.NextCommand(String.Format("CREATE SEQUENCE [tic].[{0}] START WITH {1} INCREMENT BY 1 MINVALUE {1} MAXVALUE {2} CYCLE CACHE  10 ", EscapeIdentifier(queueName), startValue, endValue)))
            {
                command.CommandType = CommandType.Text;

                command.ExecuteNonQuery();
            }
        }

        internal void AlterSequence(IStoreConnection connection, String queueName, Int32 startValue, Int32 endValue)
        {
            // RESTART WITH startValue makes the next value drawn equal startValue at once, instead
            // of continuing from the current position within the new bounds.
            using (IDbCommand command = connection.NextCommand(String.Format("ALTER SEQUENCE [tic].[{0}] START WITH {1} RESTART WITH {1} INCREMENT BY 1 MINVALUE {1} MAXVALUE {2} CYCLE CACHE  10 ", EscapeIdentifier(queueName), startValue, endValue)))
            {
                command.CommandType = CommandType.Text;

                command.ExecuteNonQuery();
            }
        }


        internal IDataReader Load(IStoreConnection connection, Int32 id)
        {
            using (IDbCommand command = connection.NextCommand("adm.QueueData_Load"))
            {
                SqlCommandHelper.AddParameter(command, "@ID", SqlDbType.Int, id);

                return command.ExecuteReader();
            }
        }

        private static String EscapeIdentifier(String name)
        {
            // Doubles each ']' so the name cannot close the bracketed identifier early: "a]b"
            // becomes "a]]b". A null name stays null.
            return name == null ? null : name.Replace("]", "]]");
        }
    }
}
