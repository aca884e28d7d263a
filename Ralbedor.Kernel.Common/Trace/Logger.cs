using System;

namespace Ralbedor.Kernel.Common.Trace
{
    /// <summary>
    /// Запись ошибок в трассировку (её сохраняет в журнал <see cref="TraceController"/>)
    /// </summary>
    public static class Logger
    {
        public static void Error(string message)
        {
            System.Diagnostics.Trace.TraceError(message);
        }

        public static void Error(string message, Exception exception)
        {
            // Concatenation writes the exception's ToString, which includes type, message and
            // stack trace.
            System.Diagnostics.Trace.TraceError(message + ": " + exception);
        }
    }
}
