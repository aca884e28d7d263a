namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Информация о турникете
    /// </summary>
    public class TurnstileInfoResult
    {
        /// <summary>
        /// Имя группы турникетов
        /// </summary>
        public string GroupName { get; internal set; }
        /// <summary>
        /// Имя турникета
        /// </summary>
        public string Name { get; internal set; }
        /// <summary>
        /// Идентификатор монитора озвучивания
        /// </summary>
        public string MonitorID { get; internal set; }
    }
}
