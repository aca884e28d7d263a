using System;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение выбрасывается при попытке инициализировать талон определённой услуги
  /// в случаях когда у услуги нет начальной очереди. Свойства класса содержат необходимую
  /// для локализации и разрешения ошибки информацию.
  /// </summary>
  public class ServiceHasNotFirstStage : Exception
  {
    /// <summary>
    /// Указывает через какую услугу был вызвано исключение.
    /// </summary>
    public int ServiceID { get; private set; }

    /// <summary>
    /// No argument is passed to the format, so the message omits the service. ServiceID is the only
    /// place the ID is kept.
    /// </summary>
    public ServiceHasNotFirstStage(int serviceID) 
      : base(string.Format(Resources.Exceptions.SERVICE_HAS_NOT_FIRST_STAGE))
    {
      ServiceID = serviceID;
    }
  }
}
