// Small replacement for Ninject (not on NuGet): the kernel interface and the generic Get extension that
// resolve a registered service; implementations of IKernel do the resolving.
using System;

namespace Ninject
{
    public interface IKernel
    {
        object Get(Type service);
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel)
        {
            return (T)kernel.Get(typeof(T));
        }
    }
}
