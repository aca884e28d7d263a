namespace Ralbedor.Kernel.Common.Ticket
{
    /// <summary>
    ///Правила выдачи талона 
    /// </summary>
    public class TicketRoute
    {
        /// <summary>
        ///Идентификатор группы решеров с которой выдается талон
        /// </summary>
        public int FromWindowGroupID { get; set; }

        /// <summary>
        ///Идентификатор группы решеров на которую выдается талон
        /// </summary>
        public int ToWindowGroupID { get; set; }

        /// <summary>
        ///Режим при котором талон считается обработанным 
        /// </summary>
        public TicketRouteCompleteMode CompleteMode { get; set; }

        /// <summary>
        ///Идентификатор сектора на который выдается талон 
        /// </summary>
        public int? ToSectorID { get; set; }

        /// <summary>
        ///Идентификатор окна на который переводится талон
        /// </summary>
        public int? ToWindowID { get; set; }
    }
}
