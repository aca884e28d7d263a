using System;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение выбрасывается если запрошенная по ID запись о талоне не обнаружена
  /// </summary>
  public class TicketNotFoundException : Exception
  {
    /// <summary>
    /// Указывает какой ID искался.
    /// </summary>
    public long TicketID { get; private set; }

    /// <summary>
    /// The ticket ID is a long here. It fills {0} of the resource message.
    /// </summary>
    public TicketNotFoundException(long ticketID)
      : base(string.Format(Resources.Exceptions.TICKET_NOT_FOUND, ticketID))
    {
      TicketID = ticketID;
    }
  }
}
