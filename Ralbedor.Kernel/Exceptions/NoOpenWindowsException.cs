using System;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение генерируется в случаях попыток подозвать следующий талонов при
  /// условии что в группе окон нет открытых окон 
  /// </summary>
  public class NoOpenWindowsException : Exception
  {
    /// <summary>
    /// The message comes from resources and carries no window or place details.
    /// </summary>
    public NoOpenWindowsException() : base(Resources.Exceptions.NO_OPEN_WINDOWS){ }
  }
}
