/*
 * A window group's totals, extending Window with a name, window counts and its sectors.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System.Collections.Generic;

    public class WindowGroupWindow : Window
    {
        public string Name { get; set; }

        public List<WindowSector> Sectors { get; set; }

        public int WindowCount { get; set; }

        public int WorkedWindows { get; set; }

        /// <summary>
        /// Sectors starts as an empty list, so items can be added without a null check.
        /// </summary>
        public WindowGroupWindow()
        {
            Sectors = new List<WindowSector>();
        }
    }
}
