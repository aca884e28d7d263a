namespace Ralbedor.Consumer.WebApp.Models
{
    /// <summary>
    /// услуга на экране киоска
    /// </summary>
    public class KioskDynamicServiceModel
    {
        /// <summary>
        /// Идентификатор услуги
        /// </summary>
        public int ServiceId { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Дополнительная услуга
        /// </summary>
        public bool IsSecondary { get; set; }
    }
}
