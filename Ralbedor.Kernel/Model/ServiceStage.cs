namespace Ralbedor.Kernel.Model
{
  /// <summary>
  /// Setters are internal, so only code in this assembly fills these values. The waiting, executing
  /// and history times are plain ints with no unit fixed by this class.
  /// </summary>
  public class ServiceStage
  {
    /// <summary>
    /// Идентификатор.
    /// </summary>
    public int ID { get; internal set; }
    
    /// <summary>
    /// Название
    /// </summary>
    public string Name { get; internal set; }
    
    /// <summary>
    /// Время хранения текущего состояния талона в киоске.
    /// </summary>
    public int TimeOfHistory { get; internal set; }

    /// <summary>
    /// Тип отображения на табло (завершает/передаётся).
    /// </summary>
    public ServiceStageCompletationType CompletationType { get; internal set; }
    
    /// <summary>
    /// Тип маршрута выполнения. Описывецт, требуется ли при обработке талона
    /// определять сектор назначения или же сектор определяется администратором.
    /// </summary>
    public ServiceDestinationType DestinationType { get; internal set; }

    /// <summary>
    /// Максимальное ожидание в данной очереди.
    /// </summary>
    public int MaxWaitingTime { get; internal set; }
    
    /// <summary>
    /// Максмальное время обслуживания в данной очереди.
    /// </summary>
    public int MaxExecutingTime { get; internal set; }
  }
}
