// Small replacement for Ninject with Ninject.Web.Common (not on NuGet): the kernel resolves bindings
// (To<T>, ToMethod, ToConstant) and builds unbound concrete classes through their constructors, resolving the
// arguments; the bootstrapper hands the kernel to MVC as its dependency resolver. Only the members Ralbedor calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ninject.Activation;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        object Get(Type service);
        bool CanResolve(Type service);
    }

    public class StandardKernel : IKernel
    {
        readonly Dictionary<Type, Func<IContext, object>> _bindings = new Dictionary<Type, Func<IContext, object>>();

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingToSyntax<T>(this);
        }

        internal void Add(Type service, Func<IContext, object> factory)
        {
            // Binding the same type again replaces the earlier binding, whereas Ninject keeps both
            // and throws ActivationException when Get finds more than one match.
            _bindings[service] = factory;
        }

        public bool CanResolve(Type service)
        {
            return _bindings.ContainsKey(service) || (!service.IsAbstract && !service.IsInterface && !service.IsPrimitive && service != typeof(string));
        }

        public object Get(Type service)
        {
            Func<IContext, object> factory;
            if (_bindings.TryGetValue(service, out factory))
                return factory(new Context(this));
            if (!CanResolve(service))
                throw new ActivationException("No binding for " + service.FullName);
            var constructor = service.GetConstructors()
                .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                throw new ActivationException("No constructor of " + service.FullName + " can be satisfied");
            // Each argument is resolved by a recursive Get, and there is no cycle check, so two
            // classes that need each other overflow the stack instead of failing with Ninject's
            // cyclical-dependency ActivationException.
            return constructor.Invoke(constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        public void Dispose()
        {
            // Only the bindings are dropped: objects the kernel has built are not disposed, as
            // Ninject's kernel does on disposal.
            _bindings.Clear();
        }

        sealed class Context : IContext
        {
            public Context(IKernel kernel) { Kernel = kernel; }
            public IKernel Kernel { get; private set; }
        }

        sealed class BindingToSyntax<T> : IBindingToSyntax<T>
        {
            readonly StandardKernel _kernel;
            public BindingToSyntax(StandardKernel kernel) { _kernel = kernel; }
            public void To<TImplementation>() where TImplementation : T { _kernel.Add(typeof(T), c => _kernel.Get(typeof(TImplementation))); }
            public void ToMethod(Func<IContext, T> method) { _kernel.Add(typeof(T), c => method(c)); }
            public void ToConstant(T value) { _kernel.Add(typeof(T), c => value); }
        }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel)
        {
            return (T)kernel.Get(typeof(T));
        }
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        void To<TImplementation>() where TImplementation : T;
        void ToMethod(Func<IContext, T> method);
        void ToConstant(T value);
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule { }
}

namespace Ninject.Web
{
}

namespace Ninject.Web.Common
{
    public class Bootstrapper
    {
        static IKernel _kernel;

        public IKernel Kernel
        {
            get { return _kernel; }
        }

        public void Initialize(Func<IKernel> createKernelCallback)
        {
            _kernel = createKernelCallback();
            DependencyResolver.SetResolver(new NinjectDependencyResolver(_kernel));
        }

        public void ShutDown()
        {
            if (_kernel != null)
                _kernel.Dispose();
            _kernel = null;
        }
    }

    public class NinjectDependencyResolver : IDependencyResolver
    {
        readonly IKernel _kernel;

        public NinjectDependencyResolver(IKernel kernel)
        {
            _kernel = kernel;
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return _kernel.CanResolve(serviceType) ? _kernel.Get(serviceType) : null;
            }
            catch (ActivationException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var service = GetService(serviceType);
            return service == null ? new object[0] : new[] { service };
        }
    }

    public class OnePerRequestHttpModule : IHttpModule
    {
        /// <summary>
        /// Init is empty, so objects in request scope are not released at the end of each request
        /// as the library's module does.
        /// </summary>
        public void Init(HttpApplication application) { }
        public void Dispose() { }
    }

    public class NinjectHttpModule : IHttpModule
    {
        public void Init(HttpApplication application) { }
        public void Dispose() { }
    }

    public class HttpApplicationInitializationHttpModule : IHttpModule
    {
        public void Init(HttpApplication application) { }
        public void Dispose() { }
    }
}
