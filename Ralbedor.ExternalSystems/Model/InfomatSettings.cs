namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Описывает параметры отображения инфомата
    /// </summary>
    public class InfomatSettings
    {
        /// <summary>
        /// Получить или задать ID группы инфомата
        /// </summary>
        public int InfomatGroupID { get; set; }

        /// <summary>
        /// Получить или задать настройки местоположения инфомата
        /// </summary>
        public InfomatLocation Location { get; set; }

        /// <summary>
        /// Представление
        /// </summary>
        public string ViewName { get; set; }
    }
}
