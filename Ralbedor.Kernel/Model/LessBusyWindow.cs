using Ralbedor.Kernel.Common.Window;

namespace Ralbedor.Kernel.Model
{
  /// <summary>
  /// Setters are internal, so only code in this assembly fills these values. Outside callers read
  /// these values and do not build them.
  /// </summary>
  public class LessBusyWindow
  {
    public int ID { get; internal set; }

    /// <summary>
    /// Номер окна.
    /// </summary>
    public int Number { get; internal set; }

    /// <summary>
    /// Идентификатор участка к которому привязано окно.
    /// </summary>
    public int SectorID { get; internal set; }

    /// <summary>
    /// Полное название Участка с указанием всех его родителей
    /// очередь/Группа окон/участок.
    /// </summary>
    public string SectorFullName { get; internal set; }

    public int PlaceID { get; internal set; }

    public string PlaceName { get; internal set; }
    
    /// <summary>
    /// Статус окна (Работает или нет).
    /// </summary>
    public WindowState State { get; internal set; }

    /// <summary>
    /// Количество человек в очереди перед окном.
    /// </summary>
    public int PeopleCount { get; internal set; }
  }
}
