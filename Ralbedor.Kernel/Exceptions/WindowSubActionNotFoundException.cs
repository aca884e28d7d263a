/*
 * Signals that no window sub-action exists for a Guid; the Guid is kept and formatted into the
 * resource message.
 */
using System;

namespace Ralbedor.Kernel.Exceptions
{
  public class WindowSubActionNotFoundException : Exception
  {

    public Guid WindowSubAction { get; private set; }
    public WindowSubActionNotFoundException(Guid windowSubAction)
      : base(string.Format(Resources.Exceptions.WINDOW_SUBACTION_NOT_FOUND, windowSubAction))
    {
      WindowSubAction = windowSubAction;
    }
  }
}
