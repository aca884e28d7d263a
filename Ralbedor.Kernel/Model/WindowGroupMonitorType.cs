namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Тип монитора
    /// </summary>
    public enum WindowGroupMonitorType
    {
        /// <summary>
        /// Нет данных
        /// </summary>
        NoData = 0,

        /// <summary>
        /// Маршрут
        /// </summary>
        WindowRoute = 1,

        /// <summary>
        /// Окно
        /// </summary>
        Window = 2,

        /// <summary>
        /// Подразделение
        /// </summary>
        Sector = 4
    }
}
