/*
 * Builds failed completion arguments for the medical service call through their non-public
 * constructor, with a WebException as the error. It then invokes the manager's private completion
 * handler. The test passes as long as the handler deals with that error without throwing.
 */
using System;
using System.Net;
using System.Reflection;
using Ralbedor.Kernel.BusinessLogic;
using Services;
using Xunit;

namespace Ralbedor.Tests.BusinessLogic
{
    public class EmiasManagerTests
    {
        [Fact]
        public void FailedMedicineCallIsTracedByItsCompletionHandler()
        {
            var failed = (setVisitInfoCompletedEventArgs)Activator.CreateInstance(typeof(setVisitInfoCompletedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { null, new WebException("Сервис медицины недоступен"), false, 1L }, null);
            var completed = typeof(EmiasManager).GetMethod("emiasServiceService_setVisitInfoCompleted", BindingFlags.NonPublic | BindingFlags.Instance);

            completed.Invoke(new EmiasManager(), new object[] { null, failed });
        }
    }
}
