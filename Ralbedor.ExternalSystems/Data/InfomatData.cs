namespace Ralbedor.ExternalSystems.Data
{
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    /// <summary>
    /// Класс доступа к данными для процедур инфомата
    /// </summary>
    class InfomatData
    {
        /// <summary>
        /// Загружает настройки инфомата
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="infomatID">Идентификатор инфомата</param>
        internal IDataReader GetSettings(IStoreConnection connection, int infomatID)
        {
            // The caller owns the returned reader and must dispose it after reading the settings.
            using (IDbCommand command = connection.NextCommand("ext.InfomatData_GetSettings"))
            {
                command.AddParameter("@InfomatID", SqlDbType.Int, infomatID);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Обновляет дату последней активности инфомата
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="infomatID">Идентификатор инфомата</param>
        internal IDataReader UpdateLastActivity(IStoreConnection connection, int infomatID)
        {
            // This is an update, yet it still returns a reader that the caller must dispose, even
            // if it never reads from it.
            using (IDbCommand command = connection.NextCommand("ext.InfomatData_UpdateLastActivity"))
            {
                command.AddParameter("@InfomatID", SqlDbType.Int, infomatID);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Получить контекст, связанный с текущим обслуживанием инфоматом
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketId">Идентификатор талона</param>
        /// <param name="infomatId">Идентификатор инфомата</param>
        internal IDataReader LoadContext(IStoreConnection connection, long ticketId, int infomatId)
        {
            // The ticket and the infomat identify the context together; the caller must dispose
            // the returned reader.
            using (IDbCommand command = connection.NextCommand("ext.InfomatData_LoadContext"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketId);
                command.AddParameter("@InfomatID", SqlDbType.Int, infomatId);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Читает историю билета
        /// </summary>
        /// <param name="storeConnection"></param>
        /// <param name="ticketId">ID билета</param>
        internal IDataReader GetTicketHistory(IStoreConnection storeConnection, long ticketId)
        {
            // The connection parameter here is named storeConnection, unlike the other methods,
            // but is used the same way.
            using (IDbCommand command = storeConnection.NextCommand("ext.InfomatData_GetHistory"))
            {
                command.AddParameter("@TicketId", SqlDbType.BigInt, ticketId);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Получает информацию об инфомате, который вызвал талон
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketId">Идентификатор талона</param>
        internal IDataReader GetTicketInfomat(IStoreConnection connection, long ticketId)
        {
            // Only the ticket is passed, so the procedure finds the infomat from the ticket alone;
            // the caller must dispose the reader.
            using (IDbCommand command = connection.NextCommand("ext.InfomatData_GetTicketInfomat"))
            {
                command.AddParameter("@TicketId", SqlDbType.BigInt, ticketId);
                return command.ExecuteReader();
            }
        }
    }
}
