/*
 * Signals an unregistered window; its ID is kept and formatted into the WINDOW_NOT_REGISTERED
 * resource text.
 */
using System;

namespace Ralbedor.Kernel.Exceptions
{
  public class WindowNotRegisteredException : Exception
  {
    public int WindowID { get; private set; }

    public WindowNotRegisteredException(int windowID) : base( string.Format(Resources.Exceptions.WINDOW_NOT_REGISTERED, windowID))
    {
      WindowID = windowID;
    }
  }
}
