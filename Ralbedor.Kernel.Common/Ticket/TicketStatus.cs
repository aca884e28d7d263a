namespace Ralbedor.Kernel.Common.Ticket
{
    /// <summary>
    /// Состояния талонов которые необходимы при выполнении SignalR  
    /// </summary>
    public enum TicketStatus : int
    {
        /// <summary>
        /// Метка 
        /// </summary>
        NotSet = 0,
        /// <summary>
        /// Заявитель идет к решеру
        /// </summary>
        Walking = 1,
        /// <summary>
        /// Заявитель ожидает
        /// </summary>
        WindowWaiting = 2,
        /// <summary>
        /// Заявитель в окне
        /// </summary>
        WindowProcessing = 3,
        /// <summary>
        /// Отлож
        /// </summary>
        WindowHoldOver = 4,
        /// <summary>
        /// Режим удаления заявки (в таком статусе талон в таком статусе после вызывает удаление) 
        /// <remarks>
        /// Не удалять ~ !
        /// </remarks>
        /// </summary>
        Refused = 100,
        /// <summary>
        /// Отказ системы
        /// </summary>
        SystemRefuse = 101,
        /// <summary>
        /// Режим удаления в отложенной записи
        /// </summary>
        HoldOverRefuse = 102,
        /// <summary>
        /// Заявка обработана в окне и перемещается в архив
        /// </summary>
        Archive = 200
    }
}
