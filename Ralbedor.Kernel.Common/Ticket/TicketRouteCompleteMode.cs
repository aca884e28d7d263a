namespace Ralbedor.Kernel.Common.Ticket
{
    /// <summary>
    ///Варианты окончания отработки талона на текущем этапе в рамках группы решеров 
    /// </summary>
    public enum TicketRouteCompleteMode
    {
        /// <summary>
        /// Маршрут на группу решеров у талона отсутствует
        /// </summary>
        NotExists = 0,

        /// <summary>
        ///Завершить в архив 
        /// </summary>
        Archive = 1,

        /// <summary>
        ///Перепрыгнуть к следующей группе решеров 
        /// </summary>
        Next = 2,

        /// <summary>
        ///Перепрыгнуть на заданную группу решеров 
        /// </summary>
        Custom = 3,

        /// <summary>
        ///Ждать события
        /// </summary>
        WaitEvent = 4,

        /// <summary>
        /// Исключить из дальнейшей маршрутизации
        /// </summary>
        Exclude = 5
    }
}
