using System;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение выбрасывается если запрошенная по ID услуга не обнаружена.
  /// </summary>
  public class ServiceNotFoundException : Exception
  {
    /// <summary>
    /// Указывает какой ID искался.
    /// </summary>
    public int ServiceID { get; private set; }

    /// <summary>
    /// The service ID fills {0} of the resource string and is also kept in ServiceID.
    /// </summary>
    public ServiceNotFoundException(int serviceID) : base(string.Format(Resources.Exceptions.SERVICE_NOT_FOUND, serviceID))
    {
      ServiceID = serviceID;
    }
  }
}
