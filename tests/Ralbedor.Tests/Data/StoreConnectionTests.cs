/*
 * Checks transactions on IStoreConnection against the log database. A rolled-back insert leaves no
 * category and a committed one does. A second connection opened while the first holds a
 * transaction joins that transaction, and its commit does not end it, so the outer rollback
 * discards its insert as well.
 */
using System;
using Ralbedor.Kernel.Common.Data;
using Xunit;

namespace Ralbedor.Tests.Data
{
    public class StoreConnectionTests
    {
        /// <summary>
        /// Adds the category through trace.AddCategory on the given connection, inside whatever
        /// transaction that connection has.
        /// </summary>
        static void AddCategory(IStoreConnection connection, string name)
        {
            using (var command = connection.NextCommand("trace.AddCategory"))
            {
                command.AddParameter("@CategoryName", System.Data.SqlDbType.VarChar, name);
                command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Reads all categories over a new connection and compares names one by one; it is called
        /// only after the test's connections are disposed.
        /// </summary>
        static bool CategoryExists(string name)
        {
            using (var connection = new StoreLogConnectionType().CreateConnection())
            using (var command = connection.NextCommand("trace.Load"))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    if (reader.GetValue<string>("CategoryName") == name) return true;
                return false;
            }
        }

        [Fact]
        public void RolledBackTransactionLeavesNoRowAndCommittedOneDoes()
        {
            // GUID suffixes keep names unique across runs, so rows from earlier runs cannot
            // satisfy the asserts.
            var rolledBack = "rollback " + Guid.NewGuid();
            var committed = "commit " + Guid.NewGuid();

            using (var connection = new StoreLogConnectionType().CreateConnection())
            {
                connection.BeginTransaction();
                AddCategory(connection, rolledBack);
                connection.RollbackTransaction();

                connection.BeginTransaction();
                AddCategory(connection, committed);
                connection.CommitTransaction();
            }

            Assert.False(CategoryExists(rolledBack));
            Assert.True(CategoryExists(committed));
        }

        [Fact]
        public void NestedConnectionSharesTransactionAndOnlyOwnerEndsIt()
        {
            var name = "nested " + Guid.NewGuid();
            var connectionType = new StoreLogConnectionType();

            using (var root = connectionType.CreateConnection())
            {
                root.BeginTransaction();
                // Created while root's transaction is open; this is the nesting case under test.
                using (var nested = connectionType.CreateConnection())
                {
                    nested.BeginTransaction();
                    AddCategory(nested, name);
                    // This commit does not persist the row: the root's rollback discards it, as
                    // asserted below.
                    nested.CommitTransaction();
                }
                root.RollbackTransaction();
            }

            Assert.False(CategoryExists(name));
        }
    }
}
