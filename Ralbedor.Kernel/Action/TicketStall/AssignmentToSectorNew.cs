/*
 * Issues a ticket according to the stage that is loaded for the requested service. It loads the
 * stage details through TicketStallExecutionContextExt. If the stage's destination type is Sector,
 * it picks the least busy sector; otherwise it picks the least busy window, both through
 * ServiceStageController. A target without open windows raises NoOpenWindowsException instead of
 * setting IsSuccess to false. After the target passes that check, it generates a number, creates
 * the ticket and fills the context with the ID, creation time, number, two routes and the message.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;

#endregion // using

namespace Ralbedor.Kernel.Action.TicketStall {
    /// <summary>
    /// Выдача талона на сектор. Новый алгоритм
    /// </summary>
    [Export(typeof(ITicketStallAction))]
    internal class AssignmentToSectorNew : ITicketStallAction {
        /// <summary>
        /// Static, so every instance of this action uses the same data and controller objects,
        /// which the static constructor creates once.
        /// </summary>
        private static TicketStallData _data;
        private static ServiceStageController _lessBusyController;

        static AssignmentToSectorNew() {
            _data = new TicketStallData();
            _lessBusyController = new ServiceStageController();
        }

        public System.Guid SystemID { get { return new System.Guid("25F96199-7EB6-4FD9-BDC3-65A2D267CC35"); } }

        public string Name { get { return "Назначение на сектор"; } }

        #region Методы

        public void Execute(IStoreConnection connection, ITicketStallExecutionContext context) {
            
            var ext = new TicketStallExecutionContextExt();
            ext.Load(connection, context.ServiceID);
            // ServiceStageID is nullable, and every later use reads .Value, so Load has to set a
            // stage ID or this method throws InvalidOperationException.
            context.ServiceStageID = ext.ServiceStageID;

            var sectorID = 0;
            var placeID = 0;

            // This stays null on the sector path, so only tickets sent to a window carry a window
            // ID.
            int? windowID = null;
            var sectorFullName = string.Empty;

            // Every destination type other than Sector goes through the window branch.
            if (ext.ServiceStageDestinationType == ServiceDestinationType.Sector) {
                var sector = _lessBusyController.GetLessBusySectorOrDefault(connection, ext.ServiceID, ext.ServiceStageID.Value);
                if (sector.OpenWindowCount == 0) {
                    throw new NoOpenWindowsException();
                }

                sectorID = sector.ID;
                placeID = sector.PlaceID;
                sectorFullName = sector.FullName;
            }
            else {
                var window = _lessBusyController.GetLessBusyWindowOrDefault(connection, ext.ServiceID, ext.ServiceStageID.Value);
                // Any window state other than Opened counts as no open window.
                if (window.State != Common.Window.WindowState.Opened) {
                    throw new NoOpenWindowsException();
                }

                windowID = window.ID;
                sectorID = window.SectorID;
                placeID = window.PlaceID;
                sectorFullName = window.SectorFullName;
            }

            // The number is generated only after the target check, so a thrown
            // NoOpenWindowsException uses up no ticket number.
            var ticketNumber = ext.GenerateNextNumber(connection);
            using (var ticketReader = _data.CreateTicket(connection, ticketNumber, ext.ServiceID, ext.ServiceStageID.Value, placeID, sectorID, windowID)) {
                ticketReader.Read();

                context.TicketID = ticketReader.GetValue<long>("ID");
                context.CreateDate = ticketReader.GetValue<System.DateTime>("CreateDate");
            }

            // A new list replaces any earlier routes. The first entry is the chosen sector and the
            // second is always the fixed label "Сектор П".
            context.Routes = new List<TicketStallRoute>();
            context.Routes.Add(new TicketStallRoute { SectorFullName = sectorFullName });
            context.Routes.Add(new TicketStallRoute { SectorFullName = "Сектор П" });

            // The context receives the number generated here by the extension object, not by the
            // context itself.
            context.TicketNumber = ticketNumber;
            context.IsSuccess = true;
            context.ResultMessage = string.Format("пройдите в {0}", sectorFullName);
        }

        #endregion // Методы
    }
}
