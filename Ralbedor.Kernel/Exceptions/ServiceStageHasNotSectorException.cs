using System;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение выбрасывается в случае если была прочитана информация о следующей очереди
  /// услуги однако в указанном секторе нет доступных окон для данной очереди.
  /// </summary>
  public class ServiceStageHasNotSectorException : Exception
  {
    /// <summary>
    /// Идентификатор услуги.
    /// </summary>
    public int ServiceID { get; private set; }

    /// <summary>
    /// Идентификатор очереди услуги.
    /// </summary>
    public int ServiceStageID { get; private set; }

    /// <summary>
    /// Argument order matters: the service ID fills {0} and the stage ID fills {1} in the resource
    /// string.
    /// </summary>
    public ServiceStageHasNotSectorException(int serviceID, int serviceStageID) : base( string.Format(Resources.Exceptions.SERVICE_STAGE_HAS_NOT_SECTOR, serviceID, serviceStageID) )
    {
      ServiceID = serviceID;
      ServiceStageID = serviceStageID;
    }
  }
}
