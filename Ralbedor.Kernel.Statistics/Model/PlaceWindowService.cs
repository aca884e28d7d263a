/*
 * Holds only the name of a service a window allows.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    public class PlaceWindowService
    {
        public string Name { get; internal set; }
    }
}
