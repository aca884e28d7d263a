using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ralbedor.Kernel.BusinessLogic
{
    /// <summary>
    /// Класс описывает функционал связанный с очередью и мониторами где выводится информация о порядке обслуживания
    /// </summary>
    public class QueueManager
    {
        /// <summary>
        /// Получить список талонов отображаемый на эл табло
        /// </summary>
        /// <param name="monitorID">Идентификатор группы окон операторов</param>
        /// <returns></returns>
        public List<QueueTicket> GetList(string monitorID)
        {
            if (String.IsNullOrWhiteSpace(monitorID))
                throw new ArgumentException("Передан некорректный идентификатор группы окон операторов");

            WindowQueueController controller = new WindowQueueController();
            return controller.GetList(new StoreConnectionType(), monitorID);
        }

        /// <summary>
        /// Получить конфигурацию и атрибуты для монитора
        /// </summary>
        /// <param name="monitorID"></param>
        /// <returns></returns>
        public WindowGroupMonitorInfo GetMonitorSettings(string monitorID)
        {
            // Null, empty or whitespace-only IDs are rejected before any connection is opened, and
            // the value is traced first.
            if (String.IsNullOrWhiteSpace(monitorID))
            {
                Trace.TraceInformation("Передан некорректный идентификатор монитора ID={0}", monitorID);
                throw new ArgumentException("Передан некорректный идентификатор монитора", "monitorID");
            }

            WindowGroupMonitorInfo result = null;

            // Both reads share one connection, which is disposed when the block exits, including
            // when either read throws.
            using (IStoreConnection connection = new StoreConnectionType().CreateConnection())
            {
                WindowQueueController controller = new WindowQueueController();
                result = controller.GetMonitorSettings(connection, monitorID);

                // Attributes are looked up by the monitor type and place from the settings just
                // read, so this call must follow that one.
                result.Attributes = controller.GetMonitorAttributes(connection, result.MonitorTypeID, result.PlaceID);
            }
            return result;
        }
    }
}
