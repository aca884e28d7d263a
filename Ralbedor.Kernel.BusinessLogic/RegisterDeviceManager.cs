/*
 * Validates a device registration request, stores it through RegisterDeviceController and returns
 * the record found for the same device ID, IP and port.
 */
using Ralbedor.Kernel.BusinessLogic.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Model;
using System;
using System.Diagnostics;


namespace Ralbedor.Kernel.BusinessLogic
{
    /// <summary>
    /// Бизнес-логика регистрации устройства
    /// </summary>
    public class RegisterDeviceManager
    {
        #region fields

        /// <summary>
        /// Контроллер регистрации устройства
        /// </summary>
        private RegisterDeviceController _controller;

        #endregion

        #region constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        public RegisterDeviceManager()
        {
            _controller = new RegisterDeviceController();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Регистрация устройства
        /// </summary>
        /// <param name="deviceID">Идентификатор устройства</param>
        /// <param name="ip">Ип адресс устройства</param>
        /// <param name="port">Порт устройства</param>
        /// <returns></returns>
        public RegisterDeviceResult Register(string deviceID, string ip, int? port)
        {
            string message = string.Empty;

            // A null, empty or whitespace device ID is traced and thrown before any database call.
            if (String.IsNullOrWhiteSpace(deviceID))
            {
                message = "Передан не корректный идентификатор устройства";
                Trace.TraceError(message);
                throw new Exception(message);
            }


            if (!string.IsNullOrWhiteSpace(ip))
            {
                if (ip.Length < 7 || ip.Length > 15)
                {
                    message = string.Format("Передан не корректный ИП адресс - {0}", ip);
                    Trace.TraceError(message);
                    throw new Exception(message);
                }
            }

            // Register writes through StoreLogConnectionType. Find then runs through
            // StoreConnectionType with the same three arguments, and its result is what the caller
            // receives.
            _controller.Register(new StoreLogConnectionType(null), deviceID, ip, port);

            return _controller.Find(new StoreConnectionType(null), deviceID, ip, port);
        }

        #endregion
    }
}
