/*
 * A sector's totals, extending Window with a name and the windows in it.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System.Collections.Generic;

    public class WindowSector : Window
    {
        public string Name { get; set; }

        public List<Window> Windows { get; set; }

        public int WorkedWindows { get; set; }

        /// <summary>
        /// Windows starts as an empty list, so items can be added without a null check.
        /// </summary>
        public WindowSector()
        {
            Windows = new List<Window>();
        }
    }
}
