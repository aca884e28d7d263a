/*
 * Signals an unregistered monitor, keeping its string ID and formatting it into the
 * MONITOR_NOT_REGISTERED resource text.
 */
using System;

namespace Ralbedor.Kernel.Exceptions
{
  public class MonitorNotRegisteredException : Exception
  {
    public string MonitorID { get; private set; }

    public MonitorNotRegisteredException(string monitorID)
      : base( string.Format( Resources.Exceptions.MONITOR_NOT_REGISTERED, monitorID ) )
    {
      MonitorID = monitorID;
    }
  }
}
