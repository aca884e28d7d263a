// Small replacement for System.Web.Optimization (not on NuGet): bundles are named lists of files, and
// Scripts.Render / Styles.Render write one script or link tag for each file of the bundles (or paths) they are given.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public Bundle(string virtualPath) { Path = virtualPath; Files = new List<string>(); }
        public string Path { get; private set; }
        public List<string> Files { get; private set; }

        public Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle>
    {
        public Bundle GetBundleFor(string virtualPath)
        {
            return this.FirstOrDefault(b => string.Equals(b.Path, virtualPath, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class BundleTable
    {
        static readonly BundleCollection _bundles = new BundleCollection();
        public static BundleCollection Bundles { get { return _bundles; } }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return Tags.Render("<script src=\"{0}\"></script>", paths);
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return Tags.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
        }
    }

    static class Tags
    {
        public static IHtmlString Render(string format, string[] paths)
        {
            var html = new StringBuilder();
            foreach (var path in paths)
            {
                var bundle = BundleTable.Bundles.GetBundleFor(path);
                // Files are listed as given and always get one tag each, like the library in debug
                // mode: wildcards and {version} tokens are not expanded, and there is no single
                // minified bundle URL when optimizations are enabled.
                foreach (var file in bundle == null ? new List<string> { path } : bundle.Files)
                    html.AppendLine(string.Format(format, HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(file))));
            }
            return new HtmlString(html.ToString());
        }
    }
}
