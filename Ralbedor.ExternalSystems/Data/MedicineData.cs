namespace Ralbedor.ExternalSystems.Data
{
    using System.Data;
    using Ralbedor.Kernel.Common.Data;

    /// <summary>
    /// Класс доступа к данными для процедур сервиса <see cref="Ralbedor.ExternalSystems.Services.MedicineService" />
    /// </summary>
    class MedicineData
    {
        /// <summary>
        /// Устанавливает флаг прохождения анализа для билета
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        internal void SetSuccessOfAnalysis(IStoreConnection connection, long ticketID)
        {
            // The flag is set by the ticket ID alone; no value is passed, so this call can only
            // set it.
            using (IDbCommand command = connection.NextCommand("ext.MedicineData_SetSuccessOfAnalysis"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                // No result is read, so a missing ticket is not reported here.
                command.ExecuteNonQuery();
            }
        }
    }
}
