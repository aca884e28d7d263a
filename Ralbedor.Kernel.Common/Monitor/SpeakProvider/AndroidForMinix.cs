/*
 * Sends speech and reload commands to monitors as single UDP datagrams. Each packet is the byte
 * 0xAF, a type byte (1 for speech, 2 for reload), a one-byte length and at most 255 bytes of UTF-8
 * text. Monitors without a port are skipped. Send failures are only traced, so one unreachable
 * monitor does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace Ralbedor.Kernel.Common.Monitor.SpeakProvider
{
    public class AndroidForMinix : ISpeakProvider
    {
        public void Speak(List<SpeakingMonitor> monitors, string message)
        {
            // The packet is built once and sent unchanged to every monitor.
            var packet = _getPacket("1", message);
            for (int i = 0; i < monitors.Count; i++)
            {
                SpeakingMonitor monitor = monitors[i];
                if (monitor.Port != null)
                {
                    _send(packet, monitor.IPAdress, monitor.Port.Value);
                }
            }
        }

        public void Reload(SpeakingMonitor monitor)
        {
            if (monitor.Port != null)
            {
                _send(_getPacket("2", string.Empty), monitor.IPAdress, monitor.Port.Value);
            }
        }

        private byte[] _getPacket(string type, string message)
        {
            var result = new List<byte>();
            result.Add(0xAF);
            result.Add(byte.Parse(type));
            var buffer = Encoding.UTF8.GetBytes(message);
            // длина сообщения в пакете — один байт: длинное сообщение обрезается по границе символа
            int length = Math.Min(buffer.Length, byte.MaxValue);
            // Steps back over UTF-8 continuation bytes (10xxxxxx) so the cut never splits a
            // character. For example, 150 two-byte Cyrillic letters give 300 bytes; byte 255 is a
            // continuation byte, so the length drops to 254.
            while (length < buffer.Length && (buffer[length] & 0xC0) == 0x80)
                length--;
            result.Add(Convert.ToByte(length));
            result.AddRange(new ArraySegment<byte>(buffer, 0, length));
            return result.ToArray();
        }

        private void _send(byte[] packet, string hostName, int port)
        {
            try
            {
                using (UdpClient client = new UdpClient())
                {
                    client.Send(packet, packet.Length, hostName, port);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
        }
    }
}
