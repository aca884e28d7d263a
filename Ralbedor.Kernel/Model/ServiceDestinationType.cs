namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Тип пункта обслуживания
    /// </summary>
    public enum ServiceDestinationType
    {
        /// <summary>
        /// Подразделение
        /// </summary>
        Sector = 1,

        /// <summary>
        /// Окно
        /// </summary>
        Window = 2
    }
}
