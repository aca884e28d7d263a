namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Информация о загруженности места.
    /// Наполнение МЕСТА талонами пациентов
    /// </summary>
    public class PlaceLoadInfo
    {
        /// <summary>
        /// Получить или задать местоположение талона
        /// </summary>
        public Place Place { get; set; }

        /// <summary>
        /// Получить или задать максимальный объем очереди в отрисовке клиентского приложение плотности талонов
        /// </summary>
        public int? MaxPeople { get; set; }

        /// <summary>
        /// Получить или задать число талонов, находящихся в настоящий момент в 
        /// местоположении
        /// </summary>
        public int PeopleCount { get; set; }
    }
}
