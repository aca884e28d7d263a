/*
 * Voices a ticket call: it loads the speaking settings for a ticket and window, fills the voice
 * template, wraps the text in one byte packet and sends that packet by UDP to each speaking
 * monitor that has a port. A WindowException while loading settings ends the call silently. Send
 * errors are only traced per monitor, so one unreachable monitor does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Kernel.BusinessLogic.Controller
{
    /// <summary>
    /// Менеджер озвучки талонов
    /// </summary>
    public class SpeakingMonitorManager
    {
        #region fields

        private WindowController _windowController;

        #endregion

        #region constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        public SpeakingMonitorManager()
        {
            _windowController = new WindowController();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Озвучить талон
        /// </summary>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="windowID">Идентификато окна</param>
        public void Speak(long ticketID, int windowID)
        {
            try
            {
                // A WindowException thrown here is swallowed by the catch below, so nothing is
                // spoken and the caller sees no error.
                var speakingSettings = _windowController.GetSpeakingSettings(new StoreConnectionType(null), ticketID, windowID);
                // The template gets the ticket number as {0} and the window number as {1}.
                string text = string.Format(speakingSettings.VoiceMessage, speakingSettings.TicketNumber, speakingSettings.WindowNumber);
                // The packet is built once and the same bytes go to every monitor.
                byte[] bytes = GetPacket(text);
                for (int i = 0; i < speakingSettings.SpeakingMonitors.Count; i++)
                {
                    SpeakingMonitor speakingMonitor = speakingSettings.SpeakingMonitors[i];
                    if (speakingMonitor.Port != null)
                        Send(bytes, speakingMonitor.IPAdress, speakingMonitor.Port.Value);
                }
            }
            catch (WindowException)
            {
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Получить пакет согласно протоколу
        /// </summary>
        /// <param name="message">Текст озвучки</param>
        /// <returns></returns>
        private byte[] GetPacket(string message)
        {
            var list = new List<byte>();
            // Layout: two fixed bytes, one length byte, then the UTF-8 text.
            list.Add(0xAF);
            list.Add(0x01);
            // The length counts UTF-8 bytes, not characters. "A12" gives length 3 and the packet
            // AF 01 03 41 31 32, but each Cyrillic letter takes two bytes, so 130 Cyrillic letters
            // make 260 bytes and Convert.ToByte throws OverflowException, which Speak rethrows.
            var messageBytes = Encoding.UTF8.GetBytes(message);
            // Send the number of bytes of the message
            list.Add(Convert.ToByte(messageBytes.Length));
            list.AddRange(messageBytes);

            return list.ToArray();
        }

        /// <summary>
        /// Послать пакет по UDP
        /// </summary>
        /// <param name="packet">Пакет</param>
        /// <param name="hostName">Имя хоста</param>
        /// <param name="port">Порт</param>
        private void Send(byte[] packet, string hostName, int port)
        {
            try
            {
                using (var udpClient = new UdpClient())
                    udpClient.Send(packet, packet.Length, hostName, port);
            }
            catch (Exception e)
            {
                // The exception is only traced and not rethrown, so Speak goes on to the next
                // monitor.
                Trace.TraceError(e.Message);
            }
        }

        #endregion

    }
}
