namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Среднее время ожидаения в вечереди
    /// </summary>
    public class PlaceTimeAVG
    {
        /// <summary>
        /// Расположение очереди
        /// </summary>
        public Place Place { get; internal set; }

        /// <summary>
        /// Среднее время ожидания в секундах
        /// </summary>
        public int AVGSeconds { get; internal set; }
    }
}
