/*
 * Checks the UDP packets AndroidForMinix sends to a voice box listening on a loopback socket.
 * These are a speak packet with a header and UTF-8 text, cut when the text is too long, and an
 * empty reload packet.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ralbedor.Kernel.Common.Monitor;
using Ralbedor.Kernel.Common.Monitor.SpeakProvider;
using Xunit;

namespace Ralbedor.Tests.Common
{
    public class SpeakProviderTests
    {
        [Fact]
        public void SpeakSendsAnnouncementPacketToVoiceBox()
        {
            using (var box = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                box.Client.ReceiveTimeout = 5000;
                var port = ((IPEndPoint)box.Client.LocalEndPoint).Port;
                // The monitor without a port must not stop the packet from reaching the one with a
                // port.
                var monitors = new List<SpeakingMonitor>
                {
                    new SpeakingMonitor { IPAdress = "127.0.0.1", Port = null },
                    new SpeakingMonitor { IPAdress = "127.0.0.1", Port = port }
                };

                new AndroidForMinix().Speak(monitors, "Талон А001, окно 2");

                IPEndPoint from = null;
                var packet = box.Receive(ref from);
                var text = Encoding.UTF8.GetBytes("Талон А001, окно 2");
                // The third header byte is the UTF-8 byte count of the text that follows.
                Assert.Equal(new byte[] { 0xAF, 1, (byte)text.Length }, new[] { packet[0], packet[1], packet[2] });
                Assert.Equal("Талон А001, окно 2", Encoding.UTF8.GetString(packet, 3, packet.Length - 3));

                new AndroidForMinix().Speak(monitors, new string('я', 200));
                packet = box.Receive(ref from);
                // 200 two-byte letters would need 400 bytes. The text is cut to 127 letters, which
                // is 254 bytes, so the count still fits in one byte.
                Assert.Equal(254, packet[2]);
                Assert.Equal(new string('я', 127), Encoding.UTF8.GetString(packet, 3, packet.Length - 3));
            }
        }

        [Fact]
        public void ReloadSendsEmptyReloadPacket()
        {
            using (var box = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                box.Client.ReceiveTimeout = 5000;
                var port = ((IPEndPoint)box.Client.LocalEndPoint).Port;

                new AndroidForMinix().Reload(new SpeakingMonitor { IPAdress = "127.0.0.1", Port = port });

                IPEndPoint from = null;
                // Reload sends only a three-byte header with a zero length.
                Assert.Equal(new byte[] { 0xAF, 2, 0 }, box.Receive(ref from));
            }
        }
    }
}
