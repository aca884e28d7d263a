namespace Ralbedor.Administrator.WebApp.Models
{
    /// <summary>
    /// Вид фильтра истории изменений
    /// </summary>
    public enum FilterKind
    {
        /// <summary>За последние 7 дней</summary>
        Default = 0,
        /// <summary>За заданное число последних дней</summary>
        ByDays = 1,
        /// <summary>За период</summary>
        ByPeriod = 2
    }
}
