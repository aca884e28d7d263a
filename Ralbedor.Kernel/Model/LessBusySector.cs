/*
 * Data for one sector: its ID and full name, its place, and its total and open window counts.
 */
namespace Ralbedor.Kernel.Model
{
  public class LessBusySector
  {
    public int ID { get; internal set; }

    public string FullName { get; internal set; }

    public int PlaceID { get; internal set; }

    public string PlaceName { get; internal set; }
    
    public int WindowCount { get; internal set; }

    public int OpenWindowCount { get; internal set; }
  }
}
