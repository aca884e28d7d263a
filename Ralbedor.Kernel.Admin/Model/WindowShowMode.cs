/*
 * Holds an integer ID and a name for one mode.
 */
namespace Ralbedor.Kernel.Admin.Model
{
    public class WindowShowMode
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
