namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Результат действия с талоном
    /// </summary>
    public class TicketActionResult
    {
        /// <summary>
        /// Признак успешного выполнения операции
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Сообщение, в некоторых случаях содержащее доп.информацию
        /// </summary>
        public string Message { get; set; }
    }
}
