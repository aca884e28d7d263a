#region using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Model;

#endregion // using

namespace Ralbedor.Kernel.Action.TicketStall {
    [Export(typeof(ITicketStallAction))]
    public class CreateRoute : ITicketStallAction {
        #region struct

        private struct sectorInfo { internal int ID; internal string Name; }

        private struct windowGroupInfo { internal int ID; internal int PlaceID; internal string PlaceName; }
        
        #endregion // struct

        private TicketStallData _data;
        private WindowQueueController _windowQueueController;

        public CreateRoute() {
            _data = new TicketStallData();
            _windowQueueController = new WindowQueueController();
        }

        public System.Guid SystemID {
            get { return new System.Guid("2060E4B7-08AA-4FB9-8689-032F4AF84D4C"); }
        }

        public string Name {
            get { return "Назначение на группу окон"; }
        } 

        public void Execute(IStoreConnection storeConnection, ITicketStallExecutionContext executionContext) {
            // -1 means the group has no open window.
            var sectorID = _windowQueueController.GetLessBusyWindowGroupSector(storeConnection, executionContext.WindowGroupID);
            var routePlaceName = string.Empty;
            var routeSectorFullName = string.Empty;
            
            if (sectorID == -1) {
                executionContext.IsSuccess = false;
                executionContext.ResultMessage = "Нет открытых окон";
                return;
            }

            executionContext.Routes = new List<TicketStallRoute>();
            // First route starts with empty names. They are filled from the created ticket row at
            // 699.
            executionContext.Routes.Add(new TicketStallRoute { 
                PlaceName = routePlaceName, 
                SectorFullName = routeSectorFullName, 
                SectorID = sectorID,
                PlaceID = executionContext.PlaceID
            });

            var sectorList = new Dictionary<int, List<sectorInfo>>();
            var windowGroupList = new Dictionary<int, windowGroupInfo>();

            using (var routeReader = _data.GetRoutes(storeConnection, executionContext.ServiceID)) {
                while (routeReader.Read()) {
                    var windowGroup = new windowGroupInfo();
                    windowGroup.ID = routeReader.GetValue<int>("ToWindowGroupID");
                    windowGroup.PlaceName = routeReader.GetValue<string>("PlaceName");
                    windowGroup.PlaceID = routeReader.GetValue<int>("PlaceID");

                    // Keyed by source group, so each group has at most one next group. A second
                    // row for the same source throws.
                    windowGroupList.Add(routeReader.GetValue<int>("FromWindowGroupID"), windowGroup);
                }

                routeReader.NextResult();
                while (routeReader.Read()) {
                    var windowGroupID = routeReader.GetValue<int>("ToWindowGroupID");
                    if (!sectorList.ContainsKey(windowGroupID)) {
                        sectorList.Add(windowGroupID, new List<sectorInfo>());
                    }

                    var sector = new sectorInfo();
                    sector.ID = routeReader.GetValue<int>("SectorID");
                    sector.Name = routeReader.GetValue<string>("SectorFullName");
                    
                    // Sectors are grouped by target window group, for the membership check at 672.
                    sectorList[windowGroupID].Add(sector);
                }
            }

            var startWindowGroupID = executionContext.WindowGroupID;

            //для пульта выбора подачи, сектор определяется по типу и для этого присылается сектор 0
            if (executionContext.ServiceRouteType == ServiceRouteType.RouteSecondWindowGroupBusysSectorAndCommonSectors) { sectorID = 0; } 

            var routeList = new List<TicketStallRoute>();
            while (true) {
                // On a miss, FirstOrDefault on a dictionary returns a pair with key 0, which ends
                // the loop. Group IDs must therefore be positive, and the chain must not cycle, or
                // the loop never ends.
                var nextWindowGroup = windowGroupList.FirstOrDefault(n => n.Key == startWindowGroupID);
                if (nextWindowGroup.Key <= 0) { break; }

                var route = new TicketStallRoute { 
                    StartWindowGroupID = startWindowGroupID, 
                    ToWindowGroupID = nextWindowGroup.Value.ID,
                    PlaceName = nextWindowGroup.Value.PlaceName,
                    SectorFullName = routeSectorFullName,
                    SectorID = sectorID,
                    PlaceID = nextWindowGroup.Value.PlaceID
                };

                // Throws if the target group has no sector rows.
                var sectorInfoList = sectorList[nextWindowGroup.Value.ID];
                // The previous sector is kept when it also belongs to the next group, unless the
                // route type asks for busy sectors. Sector 0 always forces a fresh pick.
                if (!sectorInfoList.Exists(n => n.ID == sectorID) || executionContext.ServiceRouteType == ServiceRouteType.RouteBusySectors) {
                    sectorID = _windowQueueController.GetLessBusyWindowGroupSector(storeConnection, nextWindowGroup.Value.ID);
                    if (sectorID == -1) {
                        executionContext.IsSuccess = false;
                        executionContext.ResultMessage = "Нет открытых окон";
                        // No ticket is created here, but Routes keeps the entries already added.
                        return;
                    }

                    route.SectorID = sectorID;
                    route.SectorFullName = sectorList[nextWindowGroup.Value.ID].First(n => n.ID == sectorID).Name;

                    var lastRoute = executionContext.Routes[executionContext.Routes.Count - 1];
                    // Shown routes get a hop only when the sector changes. routeList keeps every
                    // hop for writing.
                    if (lastRoute.SectorID != sectorID) {
                        executionContext.Routes.Add(route);
                    }
                }

                routeList.Add(route);
                startWindowGroupID = nextWindowGroup.Value.ID;
            }

            // CreateTicket below is passed executionContext.TicketNumber, so the number is
            // generated first.
            executionContext.GenerateNextNumber(storeConnection);
            using (var ticketReader = _data.CreateTicket(storeConnection, executionContext.TicketNumber, 
                executionContext.ServiceID, executionContext.WindowGroupID,
                null, executionContext.PlaceID, executionContext.Routes[0].SectorID)
            ) {
                ticketReader.Read();
                executionContext.Routes[0].SectorFullName = ticketReader.GetValue<string>("SectorFullName");
                executionContext.Routes[0].PlaceName = ticketReader.GetValue<string>("PlaceName");
                executionContext.TicketID = ticketReader.GetValue<long>("ID");
                executionContext.CreateDate = ticketReader.GetValue<System.DateTime>("CreateDate");
            }

            executionContext.ResultMessage = string.Format("пройдите в {0}", executionContext.Routes[0].SectorFullName);

            // Hops need TicketID, so they are written only after the ticket exists. This includes
            // hops left out of Routes.
            for (var index = 0; index < routeList.Count; index++) {
                var route = routeList[index];
                _data.WriteRoute(storeConnection, executionContext.TicketID, route.StartWindowGroupID, route.ToWindowGroupID, route.SectorID);
            }

            // Set only after every hop is written.
            executionContext.IsSuccess = true;
        }
    }
}
