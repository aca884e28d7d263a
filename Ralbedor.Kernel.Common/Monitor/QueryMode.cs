/*
 * Four numbered query modes: window and sector, each with an Ext variant.
 */
namespace Ralbedor.Kernel.Common.Monitor
{
    public enum QueryMode
    {
        ExtWindow = 1,
        Window = 2,
        ExtSector = 3,
        Sector = 4
    }
}
