namespace Ralbedor.Consumer.WebApp.Models
{
    /// <summary>
    /// турникет и его табло
    /// </summary>
    public class TurnstileModel
    {
        /// <summary>
        /// Название группы турникетов
        /// </summary>
        public string TicketGroupGroupName { get; set; }

        /// <summary>
        /// Идентификатор турникета (для табло — идентификатор табло)
        /// </summary>
        public string TurnstileId { get; set; }
    }
}
