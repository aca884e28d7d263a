using Services;
using System.Diagnostics;

namespace Ralbedor.Kernel.BusinessLogic
{
    /// <summary>
    /// Менеджер работы с сервисом ВИС ЕМИАС
    /// </summary>
    public class EmiasManager
    {
        #region fields

        /// <summary>
        /// Сервис ВИС ЕМИАС
        /// </summary>
        private EmiasServiceService _service;

        #endregion

        #region constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        public EmiasManager()
        {
            _service = new EmiasServiceService();
            _service.setVisitInfoCompleted += new Services.setVisitInfoCompletedEventHandler(emiasServiceService_setVisitInfoCompleted);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Заведение карточки в медицине по талону
        /// </summary>
        /// <param name="ticketID">Идентификатор талона</param>
        public void Registration(long ticketID)
        {
            Trace.TraceInformation("Заведение карточки в медицине ticketID={0}", ticketID);
            var request = new SendVisitInfoRequestType();
            request.ticketId = ticketID.ToString();
            // The call returns at once and the answer comes to the Completed handler, with
            // ticketID passed as user state. Failures never reach the caller and are only traced.
            _service.setVisitInfoAsync(request, ticketID);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Событие - обработка результа вызова удаленного метода
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">аргументы, содержат результат работы сервиса</param>
        private void emiasServiceService_setVisitInfoCompleted(object sender, Services.setVisitInfoCompletedEventArgs e)
        {
            // Result is read only when Error is null, because its getter rethrows the stored
            // error.
            if (e.Error == null && e.Result != null && e.Result.result.code != "OK")
                Trace.TraceError("Сервис медицины отработал с ошибкой - {0}", e.Result.result.errorDescr);

            if (e.Error != null)
                Trace.TraceError("Сервис медицины отработал с ошибкой - {0}", e.Error.Message);
        }

        #endregion
    }
}
