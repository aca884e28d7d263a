using System;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Kernel.Controller
{
    /// <summary>
    /// Регистрация устройств (мониторов) и поиск привязанного к устройству оборудования
    /// </summary>
    public class RegisterDeviceController
    {
        private RegisterDeviceData _data;

        public RegisterDeviceController()
        {
            _data = new RegisterDeviceData();
        }

        /// <summary>
        /// Записывает параметры устройства в журнал регистрации устройств
        /// </summary>
        public void Register(IStoreConnectionType connectionType, string deviceID, string ip, int? port)
        {
            // Opens and disposes its own connection on every call, so the registration write never
            // joins a caller's transaction.
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                _data.Register(connection, deviceID, ip, port);
            }
        }

        /// <summary>
        /// Ищет монитор устройства и возвращает ссылку перенаправления (null, если устройство ни к чему не привязано)
        /// </summary>
        public RegisterDeviceResult Find(IStoreConnectionType connectionType, string deviceID, string ip, int? port)
        {
            // If no monitor row is found the result is still returned, with RedirectUrl left null.
            // Only the first row is read.
            var result = new RegisterDeviceResult();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (var reader = _data.FindMonitor(connection, deviceID, ip, port))
            {
                if (reader.Read()) result.RedirectUrl = reader.GetValue<string>("RedirectUrl");
            }
            return result;
        }
    }
}
