/*
 * Checks device registration on the register board: a monitor ID known to the database is
 * redirected to its queue board page, while an unbound ID gets a page whose message says so.
 */
using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Controllers;
using Ralbedor.Tests.Admin;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.Consumer
{
    public class RegisterBoardTests
    {
        [Fact]
        public void DeviceRegistersAndIsRedirectedToItsPageOrToldItIsUnbound()
        {
            var place = new KernelPlace();
            // A unique name guarantees that no monitor is bound to it.
            string unknown = Setup.Unique("d");

            Assert.Equal("/QueueTable/Index/" + place.MonitorID, Assert.IsType<RedirectResult>(App.Controller<RegisterBoardController>().Index(place.MonitorID, "127.0.0.1", 5000)).Url);
            var page = App.Controller<RegisterBoardController>();
            Assert.IsType<ViewResult>(page.Index(unknown, "127.0.0.1", 5001));
            Assert.StartsWith("Устройство " + unknown + " не привязано", (string)page.ViewBag.Message);
        }
    }
}
