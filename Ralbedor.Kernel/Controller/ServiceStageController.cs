/*
 * Loads stage data through ServiceStageData and turns each row into a model object. GetNextStage
 * reads one row and throws when there is none. The two selection methods first read every row into
 * a list and dispose the reader, and only then pick a result. A stage that has rows always yields
 * a result, and one with no rows throws ServiceStageHasNotSectorException. The connection is
 * passed in by the caller and is not disposed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Window;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Kernel.Controller
{
    /// <summary>
    /// Очереди (этапы) услуги и выбор наименее загруженного сектора или окна очереди
    /// </summary>
    public class ServiceStageController
    {
        private ServiceStageData _data;

        public ServiceStageController()
        {
            _data = new ServiceStageData();
        }

        /// <summary>
        /// Возвращает очередь услуги, следующую за указанной
        /// </summary>
        public ServiceStage GetNextStage(IStoreConnection connection, int serviceID, int serviceStageID)
        {
            using (var reader = _data.GetNextStage(connection, serviceID, serviceStageID))
            {
                // A missing next stage is an error rather than a null result, so callers never get
                // an empty ServiceStage.
                if (!reader.Read()) throw new ServiceStageConnotNextNotFound(serviceID, serviceStageID);

                // The integer IDs are cast straight to the enums, so a value the enum does not
                // define passes through unchecked.
                return new ServiceStage
                {
                    ID = reader.GetValue<int>("ID"),
                    Name = reader.GetValue<string>("Name"),
                    TimeOfHistory = reader.GetValue<int>("TimeOfHistory"),
                    CompletationType = (ServiceStageCompletationType)reader.GetValue<int>("CompletationTypeID"),
                    DestinationType = (ServiceDestinationType)reader.GetValue<int>("DestinationTypeID"),
                    MaxWaitingTime = reader.GetValue<int>("MaxWaitingTime"),
                    MaxExecutingTime = reader.GetValue<int>("MaxExecutingTime")
                };
            }
        }

        /// <summary>
        /// Возвращает наименее загруженный сектор очереди с открытыми окнами, а если открытых нет - первый сектор очереди
        /// </summary>
        public LessBusySector GetLessBusySectorOrDefault(IStoreConnection connection, int serviceID, int serviceStageID)
        {
            var sectors = new List<LessBusySector>();
            using (var reader = _data.GetSectors(connection, serviceID, serviceStageID))
            {
                while (reader.Read())
                {
                    sectors.Add(new LessBusySector
                    {
                        ID = reader.GetValue<int>("ID"),
                        FullName = reader.GetValue<string>("FullName"),
                        PlaceID = reader.GetValue<int>("PlaceID"),
                        PlaceName = reader.GetValue<string>("PlaceName"),
                        WindowCount = reader.GetValue<int>("WindowCount"),
                        OpenWindowCount = reader.GetValue<int>("OpenWindowCount")
                    });
                }
            }
            // No sectors at all is the only case that throws; a stage whose windows are all closed
            // still returns a sector.
            if (sectors.Count == 0) throw new ServiceStageHasNotSectorException(serviceID, serviceStageID);

            // The first row in reader order that has at least one open window is chosen, so the
            // busyness ranking depends on how the data command orders its rows. For rows A (0
            // open), B (2 open), C (5 open), the result is B; if every count is 0, it is A.
            return sectors.FirstOrDefault(n => n.OpenWindowCount > 0) ?? sectors[0];
        }

        /// <summary>
        /// Возвращает открытое окно очереди с наименьшим числом ожидающих, а если открытых нет - первое окно очереди
        /// </summary>
        public LessBusyWindow GetLessBusyWindowOrDefault(IStoreConnection connection, int serviceID, int serviceStageID)
        {
            var windows = new List<LessBusyWindow>();
            using (var reader = _data.GetWindows(connection, serviceID, serviceStageID))
            {
                while (reader.Read())
                {
                    windows.Add(new LessBusyWindow
                    {
                        ID = reader.GetValue<int>("ID"),
                        Number = reader.GetValue<int>("Number"),
                        SectorID = reader.GetValue<int>("SectorID"),
                        SectorFullName = reader.GetValue<string>("SectorFullName"),
                        PlaceID = reader.GetValue<int>("PlaceID"),
                        PlaceName = reader.GetValue<string>("PlaceName"),
                        State = (WindowState)reader.GetValue<int>("State"),
                        PeopleCount = reader.GetValue<int>("PeopleCount")
                    });
                }
            }
            // With no windows the method throws ServiceStageHasNotSectorException.
            if (windows.Count == 0) throw new ServiceStageHasNotSectorException(serviceID, serviceStageID);

            // Only Opened windows are ranked by PeopleCount. OrderBy is stable, so a tie keeps
            // reader order. For W1 closed with 0 people, W2 open with 4 and W3 open with 2, the
            // result is W3. If none is open, W1 is returned whatever its state.
            return windows.Where(n => n.State == WindowState.Opened).OrderBy(n => n.PeopleCount).FirstOrDefault() ?? windows[0];
        }
    }
}
