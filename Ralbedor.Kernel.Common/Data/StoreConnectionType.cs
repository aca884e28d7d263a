/*
 * Creates the main store's MySqlConnection from an explicit string or from the
 * RalbedorConnectionString entry. The first CreateConnection call returns the root
 * StoreConnection; later calls return children of that root, all sharing one connection.
 */
using MySqlConnector;

namespace Ralbedor.Kernel.Common.Data
{
    public class StoreConnectionType : IStoreConnectionType
    {

        IStoreConnection _storeConnection;
        MySqlConnection _connection;

        public StoreConnectionType(string connectionString = null)
        {
            if (connectionString == null)
                connectionString = ConnectrionStringUtil.Get("RalbedorConnectionString");

            _connection = new MySqlConnection(connectionString);
        }

        public IStoreConnection CreateConnection()
        {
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
