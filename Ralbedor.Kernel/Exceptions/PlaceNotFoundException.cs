using System;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение выбрасывается если читается в базе данных ссылка на не сущесвующий элемент
  /// очереди. Будь то завершающая или начальная очередь. Свойства класса содержат необходимую
  /// для локализации и разрешения ошибки информацию.
  /// </summary>
  public class PlaceNotFoundException : Exception
  {
    /// <summary>
    /// Указывает полученный при обращении к БД код несуществующего очередного элемента.
    /// </summary>
    public int PlaceID { get; private set; }

    /// <summary>
    /// The message is formatted once, at construction. The ID fills {0} and is also kept in
    /// PlaceID.
    /// </summary>
    public PlaceNotFoundException(int placeID) : base(string.Format(Resources.Exceptions.PLACE_NOT_FOUND, placeID)) { PlaceID = placeID; }
  }
}
