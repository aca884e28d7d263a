/*
 * Plugs an ASP.NET resource provider factory into System.Web.Compilation. Global providers are
 * created from a resource class name and local ones from a page's virtual path. Each call builds a
 * new DatabaseResourceProvider.
 */
using System.Globalization;
using System.Resources;
using System.Web.Compilation;

namespace Ralbedor.Kernel.Resources
{
    class DatabaseResourceProvider : IResourceProvider
    {
        /// <summary>
        /// Each instance has one of these two fields set and the other null, depending on which
        /// factory method created it.
        /// </summary>
        private string _className;
        private string _virtualPath;

        public DatabaseResourceProvider(string className, string virtualPath)
        {
            _className = className;
            _virtualPath = virtualPath;
        }

        public object GetObject(string resourceKey, CultureInfo culture)
        {
            return null;
        }

        public IResourceReader ResourceReader
        {
            get { return null; }
        }
    }

    public class DatabaseResourceProviderFactory : ResourceProviderFactory
    {
        public override IResourceProvider CreateGlobalResourceProvider(string className)
        {
            // Global resources have no virtual path, so null is passed for it.
            return new DatabaseResourceProvider(className, null);
        }

        public override IResourceProvider CreateLocalResourceProvider(string virtualPath)
        {
            return new DatabaseResourceProvider(null, virtualPath);
        }
    }
}
