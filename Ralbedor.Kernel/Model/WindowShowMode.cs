namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Тип показывания окна
    /// </summary>
    public enum WindowShowMode
    {
        /// <summary>
        /// Только во время обработки заявки
        /// </summary>
        ShowOnlyExecution = 1,

        /// <summary>
        /// Показывать всегда
        /// </summary>
        AlwaysShowWindowNumber = 2
    }
}
