namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает маршрут талона
    /// </summary>
    public class TicketStallRoute
    {
        /// <summary>
        /// Идентификатор группы окон в маршруте (зарезервировано - не использовать)
        /// </summary>
        internal int StartWindowGroupID;

        /// <summary>
        /// Идентификатор группы окон в маршруте (зарезервировано - не использовать)
        /// </summary>
        internal int ToWindowGroupID;

        /// <summary>
        /// Наименование площадки обслуживания
        /// </summary>
        public string PlaceName { get; set; }
        /// <summary>
        /// Наименование подразделения
        /// </summary>
        public string SectorFullName { get; set; }
        /// <summary>
        /// Идентификатор подразделения к которому относится маршрут
        /// </summary>
        public int SectorID { get; set; }
        /// <summary>
        /// Идентификатор площадки обслуживания к которой отноится маршрут
        /// </summary>
        public int PlaceID { get; set; }
    }
}
