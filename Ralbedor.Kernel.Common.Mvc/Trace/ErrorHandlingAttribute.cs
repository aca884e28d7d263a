using System;
using System.Web.Mvc;

namespace Ralbedor.Kernel.Common.Trace
{
    /// <summary>
    /// Represents an attribute that is used to handle an exception thrown by an action method
    /// and to send related informations to the standard .NET's TraceListeners.
    /// </summary>
    public class ErrorHandlingAttribute : HandleErrorAttribute
    {
        public override void OnException(ExceptionContext filterContext)
        {
            if (filterContext != null && filterContext.Exception != null)
            {
                // Stack trace can be null, so placeholders keep the trace line complete.
                System.Diagnostics.Trace.TraceError("{0}: {1} - {2}",
                    filterContext.Exception.GetType().FullName,
                    filterContext.Exception.Message ?? "(no message)",
                    filterContext.Exception.StackTrace ?? "(no stack)");
            }

            // Runs whether or not anything was traced, so the standard HandleErrorAttribute
            // handling still applies.
            base.OnException(filterContext);
        }
    }
}
