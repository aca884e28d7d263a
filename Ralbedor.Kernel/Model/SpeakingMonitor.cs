namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает монитор озвучивания
    /// </summary>
    public class SpeakingMonitor
    {
        /// <summary>
        /// Сетевой адрес компьютера
        /// </summary>
        public string IPAdress { get; internal set; }
        /// <summary>
        /// Порт озвучивания
        /// </summary>
        public int? Port { get; internal set; }
    }
}
