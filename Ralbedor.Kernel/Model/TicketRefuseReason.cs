namespace Ralbedor.Kernel.Model
{
  /// <summary>
  /// Setters are internal, so only code in this assembly fills these values.
  /// </summary>
  public class TicketRefuseReason
  {
    /// <summary>
    /// Идентификатор причины отказа.
    /// </summary>
    public int ID { get; internal set; }

    /// <summary>
    /// Название причины.
    /// </summary>
    public string Name { get; internal set; }

    public bool RequireComment { get; internal set; }
  }
}
