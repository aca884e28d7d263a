namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Тип операции перехода в очереди после уделения обработки рестоарации
    /// </summary>
    public enum ServiceStageCompletationType
    {
        /// <summary>
        /// Переход на следующую рестарацию
        /// </summary>
        NextStage = 1,

        /// <summary>
        /// Остаться в текущей рестерации
        /// </summary>
        StayInPlace = 2,

        /// <summary>
        /// Перейти в архив
        /// </summary>
        ToArchive = 3
    }
}
