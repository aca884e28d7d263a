namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Алгоритм очереди
    /// </summary>
    public enum WindowQueueType
    {
        /// <summary>
        /// Услуги по запросу
        /// </summary>
        SingleServiceByRequest = 0,

        /// <summary>
        /// Смешанный тип
        /// </summary>
        MultiServiceByRequest = 1,

        /// <summary>
        /// Другие услуги
        /// </summary>
        SingleServiceByQueue = 2
    }
}
