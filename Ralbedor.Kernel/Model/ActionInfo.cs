/*
 * Describes one action: its ID, its name, and flags for being enabled, needing a scan and being
 * secondary.
 */
namespace Ralbedor.Kernel.Model
{
  public class ActionInfo
  {
    public int ID { get; internal set; }
    public string Name { get; internal set; }
    public bool IsEnable { get; internal set; }
    public bool IsRequireScan { get; internal set; }
    public bool IsSecondary { get; internal set; }
  }
}
