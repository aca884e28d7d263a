/*
 * Signals a TicketAction the window cannot handle; the action is kept and its string form fills
 * the resource message.
 */
using System;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Kernel.Exceptions
{
  public class WindowUnknowActionException : Exception
  {
    public TicketAction Action { get; private set; }

    public WindowUnknowActionException(TicketAction action) : base( string.Format(Resources.Exceptions.WINDOW_UNKNOW_ACTION, action) )
    {
      Action = action;
    }
  }
}
