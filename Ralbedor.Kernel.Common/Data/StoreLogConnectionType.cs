using MySqlConnector;

namespace Ralbedor.Kernel.Common.Data
{
    public class StoreLogConnectionType : IStoreConnectionType
    {
        IStoreConnection _storeConnection;
        MySqlConnection _connection;

        public StoreLogConnectionType(string connectionString = null)
        {
            if (connectionString == null)
                connectionString = ConnectrionStringUtil.Get("RalbedorLogConnectionString");

            _connection = new MySqlConnection(connectionString);
        }

        /// <summary>
        /// Hands out StoreConnections for the log store, whose string defaults to the
        /// RalbedorLogConnectionString entry.
        /// </summary>
        public IStoreConnection CreateConnection()
        {
            // Every later call returns a child that copies the root's transaction state at the
            // moment of the call.
            if (_storeConnection == null)
            {
                _storeConnection = new StoreConnection(null, _connection);
                return _storeConnection;
            }
            else
            {
                return _storeConnection.CreateConnection();
            }
        }
    }
}
