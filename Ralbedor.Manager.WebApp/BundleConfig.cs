/*
 * Holds the bundle registration hook; it adds no script or style bundles.
 */
using System.Web;
using System.Web.Optimization;

namespace Ralbedor.Manager.WebApp
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {

        }
    }
}
