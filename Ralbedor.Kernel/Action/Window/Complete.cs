#region using

using System;

using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;

#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    internal class Complete : BaseAction {

        private static ServiceStageController _serviceStageController;

        private WindowData _data;
        private WindowQueueController _windowQueueController;

        static Complete() {
            _serviceStageController = new ServiceStageController();
        }

        #region Конструктор
        public Complete() {
            _data = new WindowData();
            _windowQueueController = new WindowQueueController();
        }
        #endregion // Конструктор

        #region Методы

        public override void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext) {
            #region Анализ данных

            if (executionContext.WindowCurrentTicketID == null) { throw new WindowException(WindowException.HAS_NOT_ACTIVE_TICKET); }
            if (executionContext.WindowCurrentTicketID.Value != executionContext.TicketID.Value) { throw new WindowException(WindowException.YOU_WORKING_WITH_ANATHER_TICKET, executionContext.WindowCurrentTicketID.Value); }
            if (executionContext.TicketStatus != TicketStatus.WindowProcessing) { throw new WindowException(WindowException.TICKET_HAVE_TO_WINDOW_PROCESSING_STATUS, executionContext.TicketID); }

            #endregion // Анализ данных

            var resultTicketStatus = TicketStatus.Walking;
            int? sectorID = null;
            int? windowID = null;
            int placeID = 0;
            int? serviceStageID = null;


            if (!executionContext.IsNewAlg) {
                if (executionContext.ToWindowGroupID != null) {
                    if (executionContext.QueueType == WindowQueueType.SingleServiceByQueue) {
                        windowID = _windowQueueController.GetLessBusyWindow(storeConnection, executionContext.ToWindowGroupID.Value);
                    }
                    else {
                        if (executionContext.ToSectorID != null) {
                            sectorID = executionContext.ToSectorID;
                        }
                        else {
                            sectorID = _windowQueueController.GetLessBusyWindowGroupSector(storeConnection, executionContext.ToWindowGroupID.Value);
                        }
                    }
                }

                switch (executionContext.ServiceRouteType) {
                    case ServiceRouteType.WithoutRouteWithArchive:
                        resultTicketStatus = TicketStatus.Archive;
                        break;
                    case ServiceRouteType.RouteWithCommonSectors:
                    case ServiceRouteType.RouteBusySectors:
                    case ServiceRouteType.RouteSecondWindowGroupBusysSectorAndCommonSectors:
                        if (executionContext.ToWindowGroupID == null)
                            resultTicketStatus = TicketStatus.Archive;
                        break;
                }

                _data.Complete(storeConnection, executionContext.TicketID.Value,
                    (int)resultTicketStatus, executionContext.ToWindowGroupID, windowID, sectorID);
            }
            else { //new alg
                executionContext.ToWindowGroupID = null;
                windowID = null;
                sectorID = null;
                placeID = executionContext.PlaceID;

                switch (executionContext.CurrentServiceStage.CompletationType) {
                    case ServiceStageCompletationType.StayInPlace:
                        resultTicketStatus = TicketStatus.Walking;
                        break;

                    case ServiceStageCompletationType.NextStage:
                        resultTicketStatus = TicketStatus.Walking;

                        var nextServiceStage = _serviceStageController.GetNextStage(storeConnection,
                            executionContext.TicketServiceID, executionContext.CurrentServiceStage.ID);
                        serviceStageID = nextServiceStage.ID;
                        executionContext.ActionParameter = serviceStageID;

                        if (nextServiceStage.DestinationType == ServiceDestinationType.Sector) {
                            var sector = _serviceStageController.GetLessBusySectorOrDefault(storeConnection,
                                executionContext.TicketServiceID, nextServiceStage.ID);
                            sectorID = sector.ID;
                            placeID = sector.PlaceID;
                        }
                        else {
                            var window = _serviceStageController.GetLessBusyWindowOrDefault(storeConnection,
                                executionContext.TicketServiceID, nextServiceStage.ID);
                            sectorID = window.SectorID;
                            windowID = window.ID;
                            placeID = window.PlaceID;
                        }
                        break;

                    case ServiceStageCompletationType.ToArchive:
                        resultTicketStatus = TicketStatus.Archive;
                        break;
                }

                _data.Complete(storeConnection,
                    executionContext.TicketID.Value, (int)resultTicketStatus, executionContext.ToWindowGroupID, windowID, sectorID, placeID, serviceStageID);
            }

            executionContext.TicketStatus = resultTicketStatus;
            executionContext.IsSuccess = true;
            executionContext.Message = string.Format("Обслуживание талона № {0} завершено", executionContext.TicketNumber);
        }

        public override void ExecutionCompleted(IStoreConnection connection, IWindowExecutionContext context, int ticketHistoryID) {
            if (context.IsNewAlg && context.CurrentServiceStage.CompletationType == ServiceStageCompletationType.NextStage) {
                var ticketHistoryData = new TicketHistoryData();
                ticketHistoryData.WriteSystemAction(connection, context.TicketServiceID, Convert.ToInt32(context.ActionParameter),
                    context.TicketID.Value, TicketAction.SetWindowGroupFromRoute, context.TicketWindowGroupID);
            }
        }
        #endregion // Методы
    }
}
