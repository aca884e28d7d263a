/*
 * Wires Ninject into the ASP.NET pipeline. Before the application starts, Start registers the
 * per-request and Ninject HTTP modules and passes CreateKernel to the shared bootstrapper, which
 * builds the kernel. Stop runs at shutdown and tears that bootstrapper down. CreateKernel adds the
 * framework bindings first, then the application services, and disposes the kernel if any binding
 * step throws.
 */
using System;
using System.Web;
using Microsoft.Web.Infrastructure.DynamicModuleHelper;
using Ninject;
using Ninject.Modules;
using Ninject.Web;
using Ninject.Web.Common;
using WebActivatorEx;
using Ralbedor.Manager.WebApp.App_Start;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(NinjectWebCommon), "Start")]
[assembly: ApplicationShutdownMethod(typeof(NinjectWebCommon), "Stop")]

namespace Ralbedor.Manager.WebApp.App_Start
{
    public static class NinjectWebCommon 
    {
        private static readonly Bootstrapper bootstrapper = new Bootstrapper();

        /// <summary>
        /// Starts the application
        /// </summary>
        public static void Start() 
        {
            // Dynamic module registration is only allowed during pre-start, so Start must run from
            // the PreApplicationStartMethod attribute and not later in the application's life.
            DynamicModuleUtility.RegisterModule(typeof(OnePerRequestHttpModule));
            DynamicModuleUtility.RegisterModule(typeof(NinjectHttpModule));
            bootstrapper.Initialize(CreateKernel);
        }
        
        /// <summary>
        /// Stops the application.
        /// </summary>
        public static void Stop()
        {
            bootstrapper.ShutDown();
        }
        
        /// <summary>
        /// Creates the kernel that will manage your application.
        /// </summary>
        /// <returns>The created kernel.</returns>
        private static IKernel CreateKernel()
        {
            var kernel = new StandardKernel();
            try
            {
                // Resolving Func<IKernel> gives a delegate that reads the kernel through a
                // Bootstrapper only when it is invoked, not at binding time.
                kernel.Bind<Func<IKernel>>().ToMethod(ctx => () => new Bootstrapper().Kernel);
                kernel.Bind<IHttpModule>().To<HttpApplicationInitializationHttpModule>();

                RegisterServices(kernel);
                return kernel;
            }
            catch
            {
                // Disposing here keeps a half-built kernel from staying alive, and the bare throw
                // rethrows with the original stack trace.
                kernel.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Load your modules or register your services here!
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        private static void RegisterServices(IKernel kernel)
        {
        }        
    }
}
