namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Тип действия с талоном
    /// </summary>
    public enum TicketAction
    {
        /// <summary>
        /// Вызвать следующий
        /// </summary>
        Next = 1,

        /// <summary>
        /// Начать обслуживание
        /// </summary>
        Start = 2,

        /// <summary>
        /// Закончить обслуживание
        /// </summary>
        Complete = 3,

        /// <summary>
        /// Отложить
        /// </summary>
        HoldOver = 4,
        /// <summary>
        /// Выбрать из отложенных
        /// </summary>
        TakeHoldOver = 5,

        /// <summary>
        /// Отказ
        /// </summary>
        Refuse = 6,

        /// <summary>
        /// Вызвать талон
        /// </summary>
        CallTicket = 7,

        /// <summary>
        /// Завершить обслуживание и отправить на маршрут
        /// </summary>
        HoldOverToQueue = 8,

        /// <summary>
        /// Завершить обслуживание и отправить на маршрут
        /// </summary>
        ManagerHoldOverToQueue = 9,

        /// <summary>
        /// Завершить обслуживание с отказом
        /// </summary>
        ManagerRefuse = 10,

        /// <summary>
        /// Задать группу окон из киоска
        /// </summary>
        SetWindowGroupFromKiosk = 11,

        /// <summary>
        /// Задать группу окон из маршрута
        /// </summary>
        SetWindowGroupFromRoute = 12,
        /// <summary>
        /// Отменить обслуживание
        /// </summary>
        SessionRefuse = 13,

        /// <summary>
        /// Отказ из отложенных
        /// </summary>
        HoldOverRefuse = 14,

        /// <summary>
        /// Переход в сектор через турникет
        /// </summary>
        GotoSector = 15

    }
}
