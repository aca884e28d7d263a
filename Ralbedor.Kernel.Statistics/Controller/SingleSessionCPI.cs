/*
 * Plain record pairing an item's ID and name with one integer value.
 */
using Ralbedor.Kernel.Statistics.Model;

namespace Ralbedor.Kernel.Statistics.Controller
{
    public class SingleSessionCPI 
    {
        public int ItemID { get; set; }
        public string ItemName { get; set; }
        public int ItemValue { get; set; }
    }
}
