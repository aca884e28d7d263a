/*
 * Drives a window display over UDP by sending two packets per call: the fixed fullBrightness
 * packet, then an 11-byte text packet whose bytes 3 to 9 carry a 7-character window and ticket
 * line. Show and Blink write the same text into the shared message buffer and send identical
 * packets, while Clear sends the all-spaces clearDisplay packet instead. The class is exported
 * through MEF as an IWindowMonitorController and told apart from other monitors by its fixed
 * SystemID.
 */
using Ralbedor.Kernel.Controller;
using System;
using System.ComponentModel.Composition;
using System.Net.Sockets;

namespace Ralbedor.Kernel.BusinessLogic.Controller
{
    /// <summary>
    /// Монитор вывода информации на окно - 1-я реализация
    /// </summary>
    [Export(typeof(IWindowMonitorController))]
    public class WindowMonitorType1 : IWindowMonitorController
    {
        public Guid SystemID
        {
            get { return new Guid("95933E7E-E84B-4FFB-8B48-4C257C2228C9"); }
        }

        /// <summary>
        /// Максимальная яркость
        /// </summary>
        private readonly byte[] fullBrightness;
        /// <summary>
        /// Очистить поле экрана
        /// </summary>
        private readonly byte[] clearDisplay;
        /// <summary>
        /// Unlike the two readonly arrays, this buffer is rewritten by every Show and Blink call,
        /// so it holds the text sent last.
        /// </summary>
        private byte[] message;

        public WindowMonitorType1()
        {
            fullBrightness = new byte[] { 0xFF, 0x42, 0xFF, 0xFF, 0x0F };
            clearDisplay = new byte[] { 0xFF, Convert.ToByte('S'), Convert.ToByte('1'), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), 0x0F };
            // Bytes 0 to 2 and byte 10 stay fixed; only indices 3 to 9 are overwritten with text.
            message = new byte[] { 0xFF, Convert.ToByte('S'), Convert.ToByte('1'), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), Convert.ToByte(' '), 0x0F };
        }

        public void BlinkInformation(string ip, int port, string windowNumber, string number)
        {
            // The window is padded to 2 and the ticket to 4, with a space between, giving at least
            // 7 characters: window "3" and ticket "15" give " 3   15". Longer input is cut to its
            // first 7 characters, so window "123" with ticket "4567" sends "123 456".
            var text = string.Format("{0} {1}", windowNumber.PadLeft(2,' '), number.PadLeft(4, ' '));
            // Convert.ToByte throws OverflowException for characters above code 255, such as
            // Cyrillic letters.
            for (var i = 0; i < 7; i++)
                message[i + 3] = Convert.ToByte(text[i]);

            // Both packets go in order on one client, fullBrightness first.
            sendMessageByUdp(ip, port, fullBrightness, message);
        }

        public void ShowInformation(string ip, int port, string windowNumber, string number)
        {
            var text = string.Format("{0} {1}", windowNumber.PadLeft(2, ' '), number.PadLeft(4, ' '));
            for (var i = 0; i < 7; i++)
                message[i + 3] = Convert.ToByte(text[i]);

            sendMessageByUdp(ip, port, fullBrightness, message);
        }

        public void ClearInformation(string ip, int port)
        {
            sendMessageByUdp(ip, port, fullBrightness, clearDisplay);
        }

        private void sendMessageByUdp(string ipAddress, int port, params byte[][] packets)
        {
            if (packets == null)
            {
                return;
            }

            // This constructor fixes the remote host, so Send needs no endpoint.
            using (var udpClient = new UdpClient(ipAddress, port))
            {
                foreach (var packet in packets)
                {
                    udpClient.Send(packet, packet.Length);
                }
            }
        }

        /// <summary>
        /// Opens the named serial port and writes the packets in order; a null packet array sends
        /// nothing.
        /// </summary>
        private void sendMessageByCOM(string port, params byte[][] packets)
        {
            if (packets == null)
            {
                return;
            }

            using (var serialPort = new System.IO.Ports.SerialPort(port))
            {
                serialPort.Open();
                foreach (var packet in packets)
                {
                    serialPort.Write(packet, 0, packet.Length);
                }
                serialPort.Close();
            }
        }

        /// <summary>
        /// Writes each packet to the TCP stream and flushes after each one.
        /// </summary>
        private void sendMessageByTcp(string ipAddress, int port, params byte[][] packets)
        {
            if (packets == null)
            {
                return;
            }
            using (var tcpClient = new TcpClient(ipAddress, port))
            using (var stream = tcpClient.GetStream())
            {
                foreach (var packet in packets)
                {
                    stream.Write(packet, 0, packet.Length);
                    stream.Flush();
                }
            }
        }
    }
}
