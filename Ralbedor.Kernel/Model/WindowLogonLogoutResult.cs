using System;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает результат входа в систему или выхода из системы сотрудника
    /// </summary>
    public class WindowLogonLogoutResult
    {
        /// <summary>
        /// Тип окна
        /// </summary>
        public WindowShowMode ShowMode { get; internal set; }

        /// <summary>
        /// IP-адрес монитора окней
        /// </summary>
        public string IP { get; internal set; }
        /// <summary>
        /// Номер порта монитора окна
        /// </summary>
        public int? Port { get; internal set; }
        /// <summary>
        /// Идентификатор монитора окна
        /// </summary>
        public Guid? SystemMonitorID { get; internal set; }
        /// <summary>
        /// Номер окна
        /// </summary>
        public string WindowNumber { get; internal set; }
    }
}
