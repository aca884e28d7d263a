// Small replacement for WebActivatorEx (not on NuGet): runs the start methods that an assembly names with
// PreApplicationStartMethod before the application starts, and its ApplicationShutdownMethod methods at shutdown.
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;

[assembly: PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PreApplicationStartMethodAttribute : Attribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName) { Type = type; MethodName = methodName; }
        public Type Type { get; private set; }
        public string MethodName { get; private set; }
        public void InvokeMethod() { Type.GetMethod(MethodName).Invoke(null, null); }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ApplicationShutdownMethodAttribute : Attribute
    {
        public ApplicationShutdownMethodAttribute(Type type, string methodName) { Type = type; MethodName = methodName; }
        public Type Type { get; private set; }
        public string MethodName { get; private set; }
        public void InvokeMethod() { Type.GetMethod(MethodName).Invoke(null, null); }
    }

    public static class ActivationManager
    {
        static bool _started;

        public static void Run()
        {
            if (_started) return;
            _started = true;
            var assemblies = (HostingEnvironment.IsHosted ? BuildManager.GetReferencedAssemblies().Cast<Assembly>() : AppDomain.CurrentDomain.GetAssemblies()).Where(a => !a.IsDynamic).ToList();
            // Methods run in the order their attributes are found, with no Order property to sort
            // them as WebActivatorEx has, and there is no post-start stage.
            foreach (var attribute in assemblies.SelectMany(a => a.GetCustomAttributes(typeof(PreApplicationStartMethodAttribute), false)))
                ((PreApplicationStartMethodAttribute)attribute).InvokeMethod();
            if (HostingEnvironment.IsHosted)
                HostingEnvironment.RegisterObject(new Shutdown(assemblies.SelectMany(a => a.GetCustomAttributes(typeof(ApplicationShutdownMethodAttribute), false)).Cast<ApplicationShutdownMethodAttribute>().ToArray()));
        }

        sealed class Shutdown : IRegisteredObject
        {
            readonly ApplicationShutdownMethodAttribute[] _methods;
            public Shutdown(ApplicationShutdownMethodAttribute[] methods) { _methods = methods; }
            public void Stop(bool immediate)
            {
                foreach (var method in _methods) method.InvokeMethod();
                HostingEnvironment.UnregisterObject(this);
            }
        }
    }
}
