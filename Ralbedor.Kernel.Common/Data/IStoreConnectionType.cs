/*
 * Factory contract for anything that can produce an IStoreConnection.
 */
namespace Ralbedor.Kernel.Common.Data
{
    public interface IStoreConnectionType
    {
        IStoreConnection CreateConnection();
    }
}
