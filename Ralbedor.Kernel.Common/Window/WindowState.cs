namespace Ralbedor.Kernel.Common.Window
{
    /// <summary>
    /// Состояния окон
    /// </summary>
    public enum WindowState
    {
        /// <summary>
        /// Окно закрыто вручную
        /// </summary>
        Closed = 1,

        /// <summary>
        /// Окно открыто
        /// </summary>
        Opened = 2,

        /// <summary>
        /// Окно отложено
        /// </summary>
        Paused = 3,

        /// <summary>
        /// Окно закрыто автоматически
        /// </summary>
        ClosedBySystem = 4,

        ///Окно в состоянии продолжения после отложки
        Resume = 5
    }
}
