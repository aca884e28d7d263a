using System.Collections.Generic;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Результат вызова тало по идентификатору
    /// </summary>
    public class SpeakingSettings
    {
        /// <summary>
        /// Номер талона
        /// </summary>
        public string TicketNumber { get; internal set; }
        /// <summary>
        /// Номер окна
        /// </summary>
        public string WindowNumber { get; internal set; }

        /// <summary>
        /// Строка для передачи голосовому модулю
        /// </summary>
        public string VoiceMessage { get; internal set; }
        /// <summary>
        /// Список адресов для озвучивания
        /// </summary>
        public List<SpeakingMonitor> SpeakingMonitors { get; internal set; }
    }
}
