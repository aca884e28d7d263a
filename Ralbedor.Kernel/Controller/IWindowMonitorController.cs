using System;

namespace Ralbedor.Kernel.Controller
{
    /// <summary>
    /// Интерфейс контроллера мониторов
    /// </summary>
    public interface IWindowMonitorController
    {
        /// <summary>
        /// Системный идентификатор монитора
        /// </summary>
        Guid SystemID { get; }
        /// <summary>
        /// Операция отображения вызванного на окно талона
        /// </summary>
        /// <param name="windowNumber">Номер окна</param>
        /// <param name="number">Номер вызванного талона</param>
        void BlinkInformation(string ip, int port, string windowNumber, string number);
        /// <summary>
        /// Операция отображения номера окна.
        /// </summary>
        /// <param name="windowNumber"></param>
        void ShowInformation(string ip, int port, string windowNumber, string number);
        /// <summary>
        /// Операция очищения вывода на мониторе
        /// </summary>
        void ClearInformation(string ip, int port);
    }
}
