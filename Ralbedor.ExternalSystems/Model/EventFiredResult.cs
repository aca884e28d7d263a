namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Результат выполнения события
    /// </summary>
    public class EventFiredResult
    {
        /// <summary>
        /// Не найден талон
        /// </summary>
        public bool TicketNotFound { get; set; }

        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Была ли операция успешна
        /// </summary>
        public bool IsSuccess { get; set; }
    }
}
