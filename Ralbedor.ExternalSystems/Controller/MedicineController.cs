using Ralbedor.ExternalSystems.Data;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;
using System;

namespace Ralbedor.ExternalSystems.Controller
{
    /// <summary>
    /// Контроллер для работы с зоной медецинского освидетельствования
    /// </summary>
    public class MedicineController
    {
        /// <summary>
        /// Слой доступа к данным зоны медицинского освидетельствования
        /// </summary>
        private MedicineData _data;

        /// <summary>
        /// Слой доступа к данным QMS
        /// </summary>
        private QMSData _qmsData;

        /// <summary>
        /// Создание экземпляра объекта
        /// </summary>
        public MedicineController()
        {
            _data = new MedicineData();
            _qmsData = new QMSData();
        }

        /// <summary>
        /// Установка факта успешной сдачи анализов
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ticketID"></param>
        public void SetSuccessOfAnalysis(IStoreConnectionType connectionType, Int64 ticketID)
        {
            // Both writes share one connection, which is disposed after the event is logged, even
            // when either call throws.
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                _data.SetSuccessOfAnalysis(connection, ticketID);

                // This runs only after the analysis is marked. If marking throws, no event is
                // written for the ticket.
                _qmsData.WriteDaltelixEvents(connection, ticketID, "Сдан анализ мочи", DALTELIXEventType.Medecine);
            }
        }
    }
}
