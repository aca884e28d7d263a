/*
 * Contract for a disposable connection that hands out commands by name and controls one
 * transaction. It can also create further connections of the same kind.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Ralbedor.Kernel.Common.Data
{
    public interface IStoreConnection : IDisposable, IStoreConnectionType
    {
        void RollbackTransaction();
        void CommitTransaction();
        void BeginTransaction();
        IDbCommand NextCommand(string commandName);
        
    }
}
