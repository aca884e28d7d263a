using System;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение выбрасывается если читается в базе данных ссылка на не сущесвующий сектор
  /// (участок диспетчера). Свойства класса содержат необходимую для локализации и разрешения ошибки
  /// информацию.
  /// </summary>
  public class SectorNotFoundException : Exception
  {
    /// <summary>
    /// Указывает полученный при обращении к БД код несуществующего сектора.
    /// </summary>
    public int SectorID { get; private set; }

    /// <summary>
    /// The message is formatted once, at construction. The ID fills {0} and is also kept in
    /// SectorID.
    /// </summary>
    public SectorNotFoundException(int sectorID) 
      : base(string.Format(Resources.Exceptions.SECTOR_NOT_FOUND, sectorID))
    {
      SectorID = sectorID;
    }
  }
}
