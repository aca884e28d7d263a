namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Описывает состояние инфомата
    /// </summary>
    public class InfomatLocation
    {
        /// <summary>
        /// Получить или задать идентификатор расположения инфомата
        /// </summary>
        public Place Place { get; set; }

        /// <summary>
        /// Получить или задать название определенного места
        /// </summary>
        public string PlaceName { get; set; }

        /// <summary>
        /// Получить или задать этаж, на котором расположен инфомат
        /// </summary>
        public int Floor { get; set; }

        /// <summary>
        /// Получить или задать координата X, на которой расположен инфомат
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Получить или задать координата Y, на которой расположен инфомат
        /// </summary>
        public int Y { get; set; }
    }
}
