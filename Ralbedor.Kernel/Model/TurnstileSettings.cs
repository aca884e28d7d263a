namespace Ralbedor.Kernel.Model
{
    ///<summary>
    /// Настройки УДУ Турникет
    /// </summary>
    internal class TurnstileSettings
    {
        ///<summary>
        /// Идентификатор действия окна - Приход
        /// </summary>
        internal int BeginTicketActionID { get; set; }
        ///<summary>
        /// Идентификатор действия окна - Уход
        /// </summary>
        internal int EndTicketActionID { get; set; }
    }
}
