namespace Ralbedor.Kernel.Model
{
    ///<summary>
    /// Результат выполнения действия прихода/ухода посетителя
    /// </summary>
    public class TurnstileActionResult
    {
        /// <summary>
        /// Признак успешности выполнения действия
        /// </summary>
        public bool IsSuccess { get;  internal set; }
        /// <summary>
        /// Сообщение с доп. информацией
        /// </summary>
        public string Message { get; internal set; }
        /// <summary>
        /// Идентификатор монитора озвучивания
        /// </summary>
        public string MonitorID { get; internal set; }
    }
}
