using System;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение указывает, что операция не может быть выполнена по причине того,
  /// что очередная очеред не может быть найдена.
  /// </summary>
  public class ServiceStageConnotNextNotFound : Exception
  {
    /// <summary>
    /// Указывает через какую услугу был вызвано исключение.
    /// </summary>
    public int ServiceID { get; private set; }

    /// <summary>
    /// Указывает исключение для какой очереди (идентификатор) было вызвано.
    /// </summary>
    public int ServiceStageID { get; private set; }

    /// <summary>
    /// The message is formatted without arguments and names neither the service nor the stage. Both
    /// IDs are available only through the properties.
    /// </summary>
    public ServiceStageConnotNextNotFound(int serviceID, int serviceStageID) 
      : base(string.Format(Resources.Exceptions.SERVICE_STAGE_NOT_FOUND))
    {
      ServiceID = serviceID;
      ServiceStageID = serviceStageID;
    }
  }
}
