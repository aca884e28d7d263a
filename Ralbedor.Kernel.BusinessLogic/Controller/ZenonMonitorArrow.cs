/*
 * Variant of ZenonMonitor that shows an arrow in place of the window number; ClearInformation and
 * all packet building come from the base class.
 */
using Ralbedor.Kernel.Controller;
using System;
using System.ComponentModel.Composition;
using System.Net.Sockets;

namespace Ralbedor.Kernel.BusinessLogic.Controller
{
    /// <summary>
    /// Монитор вывода информации на окно - монитор фирмы Зенон, выводит только стрелку
    /// </summary>
    [Export(typeof(IWindowMonitorController))]
    public class ZenonMonitorArrow : ZenonMonitor, IWindowMonitorController
    {
        public override Guid SystemID
        {
            get { return new Guid("9F143681-CFDA-4D25-9835-2FDA81F141E4"); }
        }

        public override void BlinkInformation(string ip, int port, string windowNumber, string number)
        {
            // The window number is ignored. "->" is padded to "-> ", so column 0 gets the arrow
            // shaft, column 1 the arrow head and column 2 stays blank, and the ticket is
            // right-aligned in columns 4 to 7.
            var data = ZenonMonitor._getString("->", number);
            using (var client = new UdpClient())
            {
                client.Send(data, data.Length, ip, port);
            }
        }

        public override void ShowInformation(string ip, int port, string windowNumber, string number)
        {
            var data = ZenonMonitor._getString("->", number);
            using (var client = new UdpClient())
            {
                client.Send(data, data.Length, ip, port);
            }
        }
    }
}
