namespace Ralbedor.ExternalSystems.Data
{
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    /// <summary>
    /// Класс доступа к данными для процедур сервиса <see cref="Ralbedor.ExternalSystems.Services.EducationService" />
    /// </summary>
    class EducationData
    {
        /// <summary>
        /// Получает информацию по талону и каждому окну, которое работает с заданной группой окон. 
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="windowGroupID">Идентификатор группы окон</param>
        /// <param name="windowNumber">Номер окна в рабочей группе</param>
        /// <returns>DataReader, содержащий запрошеную информацию</returns>
        internal IDataReader GetInfo(IStoreConnection connection, long ticketID, int windowGroupID, int windowNumber)
        {
            // The signature takes ticketID first, while SetWindowAndPlace takes windowGroupID
            // first; positional callers must not assume a shared order.
            using (IDbCommand command = connection.NextCommand("ext.EducationData_GetInfo"))
            {
                // Parameters are bound by name, so their order here need not follow the signature.
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@WindowNumber", SqlDbType.Int, windowNumber);
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                // The caller owns the returned reader and must dispose it; disposing the command
                // does not close it.
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Устанавливает для талона окно и номер места в расписании
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="windowGroupID"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="windowID">Окно талона</param>
        /// <param name="placeNumber">Номер места в расписании</param>
        internal void SetWindowAndPlace(IStoreConnection connection, int windowGroupID, long ticketID, int windowID,
            int placeNumber)
        {
            using (IDbCommand command = connection.NextCommand("ext.EducationData_SetWindowAndPlace"))
            {
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@PlaceNumber", SqlDbType.Int, placeNumber);
                // No rows are read back, so the caller cannot tell from this method whether the
                // ticket existed.
                command.ExecuteNonQuery();
            }
        }
    }
}
