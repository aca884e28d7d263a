namespace Ralbedor.Consumer.WebApp.Model.Infomat
{
    /// <summary>
    /// Вид сообщения инфомата о следующем шаге заявителя
    /// </summary>
    public enum InfomatMessageType
    {
        /// <summary>
        /// These are the inner keys of the TicketDetails message tables; a place may lack some of
        /// them.
        /// </summary>
        GotoDact,
        GotoBank,
        GotoTest,
        GotoMed,
        GotoTurnstile,
        GotoWindowAndWait,
        GotoWindow,
        GotoSector,
        GotoExit
    }
}
