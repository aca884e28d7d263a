/*
 * Lets nested callers share one MySqlConnection and one transaction. The instance created with a
 * null owner is the root. CreateConnection copies the root, the connection and the current
 * transaction into a child. Only the instance that began a transaction commits or rolls it back,
 * and only the root closes the connection.
 */
using System.Data;
using MySqlConnector;

namespace Ralbedor.Kernel.Common.Data
{
    public class StoreConnection : IStoreConnection
    {
  
        /// <summary>
        /// Set to the instance that started the transaction. A child copies it, so the child's
        /// BeginTransaction is skipped and its CommitTransaction and RollbackTransaction do
        /// nothing.
        /// </summary>
        object _transactionOwner;
        object _rootOwner;
        MySqlTransaction _transaction;
        MySqlConnection _connection;

        public object RootOwner
        {
            get
            {
                return _rootOwner;
            }
        }

        public IStoreConnection CreateConnection()
        {
            var connect = new StoreConnection(_rootOwner, _connection);
            connect._transactionOwner = _transactionOwner;
            connect._transaction = _transaction;
            return connect;
        }

        /// <summary>
        /// A null rootOwner makes this instance the root, which alone closes the connection in
        /// Dispose.
        /// </summary>
        public StoreConnection(object rootOwner, MySqlConnection connection)
        {
            if (rootOwner != null)
            {
                _rootOwner = rootOwner;
            }
            else
            {
                _rootOwner = this;
            }
            _connection = connection;
        }

        public IDbCommand NextCommand(string commandName)
        {
            var command = new MySqlCommand(commandName, _connection);
            // Enlists the command in the inherited transaction, or in none while _transaction is
            // null. The shared connection is opened lazily here.
            command.Transaction = _transaction;
            command.CommandType = CommandType.StoredProcedure;

            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
            return command;
        }

        public void BeginTransaction()
        {
            if (_transactionOwner == null)
            {
                if (_connection.State != ConnectionState.Open)
                {
                    _connection.Open();
                }

                _transactionOwner = this;
                _transaction = _connection.BeginTransaction();

            }
        }
        public void RollbackTransaction()
        {
            // The owner is cleared before Rollback, so if Rollback throws, Dispose will not try to
            // roll back again.
            if (_transactionOwner == this)
            {
                _transactionOwner = null;
                _transaction.Rollback();
                _transaction = null;
            }
        }
        public void CommitTransaction()
        {
            if (_transactionOwner == this)
            {
                _transactionOwner = null;
                _transaction.Commit();
                _transaction = null;
            }
           
        }
        public void Dispose()
        {
            // A transaction still owned at disposal was never committed or rolled back, so it is
            // rolled back here.
            if (_transactionOwner == this)
            {
                _transaction.Rollback();
            }

            // Children leave the shared connection open for the root and for other children.
            if (_rootOwner == this && _connection.State == ConnectionState.Open)
            {
                _connection.Close();
                _connection.Dispose();
            }
         
        }
    }
}
