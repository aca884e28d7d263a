namespace Ralbedor.ExternalSystems.Data
{
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    /// <summary>
    /// Класс доступа к данными для процедур сервиса <see cref="Ralbedor.ExternalSystems.Services.BankServiceService" />
    /// </summary>
    class BankServiceData
    {
        /// <summary>
        /// Устанавливает услугу для билета
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="serviceID">Иденитификатор услуги</param>
        /// <param name="windowGroupID">Рабочая группа окон, установившая услугу</param>
        /// <param name="sectorID">Сектор из расширенного расписания, связанного с текущим временем</param>
        internal IDataReader SetService(IStoreConnection connection, long ticketID, int windowGroupID, int serviceID,
            int sectorID)
        {
            // The signature takes windowGroupID before serviceID, while the parameters are added
            // in another order; positional callers must follow the signature.
            using (IDbCommand command = connection.NextCommand("ext.BankServiceData_SetService"))
            {
                // Parameter names, not the order of these calls, must match those of the stored
                // procedure.
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@ServiceID", SqlDbType.Int, serviceID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);
                // The command is disposed when this method returns, but the reader is not; the
                // caller owns it and must dispose it.
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Устанавливает статус билета на "в очередь в квон", номер очереди в квон
        /// и время реального возвращения в очередь
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="windowGroupID">Рабочая группа окон, возвращающая талон в очередь</param>
        /// <param name="sectorID">Сектор расширенного расписания, связанный с текущей датой/временем</param>
        internal IDataReader ReturnToQueue(IStoreConnection connection, long ticketID, int windowGroupID, int sectorID)
        {
            // Same contract as SetService: the returned reader outlives the command and must be
            // disposed by the caller.
            using (IDbCommand command = connection.NextCommand("ext.BankServiceData_ReturnToQueue"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Находит занятый сектор расширенного расписания. Заменяет функцию "smSector" в старом ядре
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="windowGroupID">Идентификатор группы окон</param>
        /// <param name="serviceID">Идентификатор услуги</param>
        /// <param name="withOpenWindows">Должны ли учитываться окна, которые были открыты хотя бы 10 мин. назад</param>
        internal IDataReader GetBusyExtendedSector(IStoreConnection connection, int windowGroupID, int serviceID,
            bool withOpenWindows)
        {
            using (IDbCommand command = connection.NextCommand("ext.BankServiceData_GetBusyExtendedSector"))
            {
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@ServiceID", SqlDbType.Int, serviceID);
                // The flag is sent as a Bit, so true arrives as 1 and false as 0.
                command.AddParameter("@WithOpenWindows", SqlDbType.Bit, withOpenWindows);
                return command.ExecuteReader();
            }
        }
    }
}
