/*
 * Reads and saves sectors, each tied to a place. The full list, the per-place list and the single
 * load all open a connection, read rows from SectorData and map them to Sector objects; GetList
 * maps inline, the other two through CreateSector with the same columns. Save validates the sector
 * with data annotations and stores it. It writes a change log entry through CommonData only when
 * the sector is new or its JSON form differs from the one stored before.
 */
namespace Ralbedor.Kernel.Admin.Controller
{
    using Ralbedor.Kernel.Admin.Data;
    using Ralbedor.Kernel.Admin.Model;
    using Ralbedor.Kernel.Common.Data;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Data;
    using System.Linq;
    
    /// <summary>
    /// Контроллер для работы с секторами
    /// </summary>
    public class SectorController
    {
        /// <summary>
        /// Runs the sector queries; shared by all methods.
        /// </summary>
        private SectorData _data;
        /// <summary>
        /// Writes the change log entry in Save.
        /// </summary>
        private CommonData _commonData;

        public SectorController()
        {
            _data = new SectorData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Получает список секторов
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <returns>Список секторов</returns>
        public List<Sector> GetList(IStoreConnectionType connectionType)
        {
            List<Sector> list = new List<Sector>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetList(connection))
            {
                while (reader.Read())
                {
                    // Same column mapping as CreateSector, so a column change must be made in both
                    // places.
                    list.Add(new Sector
                    {
                        ID = reader.GetValue<Int32>("ID"),
                        FullName = reader.GetValue<String>("FullName"),
                        FirstName = reader.GetValue<String>("FirstName"),
                        LastName = reader.GetValue<String>("LastName"),
                        PlaceID = reader.GetValue<Int32>("PlaceID"),
                        PlaceName = reader.GetValue<String>("PlaceName")
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Получает список секторов по месту
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="placeID">Идентификатор места</param>
        /// <returns>Список секторов по месту</returns>
        public List<Sector> GetPlaceSectors(IStoreConnectionType connectionType, int placeID)
        {
            List<Sector> sectors = new List<Sector>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetPlaceSectors(connection, placeID))
            {
                while (reader.Read())
                {
                    sectors.Add(CreateSector(reader));
                }
            }
            return sectors;
        }

        /// <summary>
        /// Загружает данные о секторе по идентификатору
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="id">Идентификатор сектора</param>
        /// <returns>Данные о секторе по идентификатору</returns>
        public Sector Load(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.Load(connection, id))
            {
                if (!reader.Read())
                {
                    // A missing sector throws ApplicationException rather than returning null.
                    throw new ApplicationException("Сектор с идентификатором=" + id + " не найден");
                }
                return CreateSector(reader);
            }
        }

        /// <summary>
        /// Сохраняет (создает или обновляет) информацию о секторе
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="sector">Информация о секторе</param>
        public void Save(IStoreConnectionType connectionType, Sector sector, String login)
        {
            if (sector == null)
            {
                throw new ArgumentNullException("sector", "Передан не инициализированный экземпляр сектора");
            }
            ValidationContext validationContext = new ValidationContext(sector);
            List<ValidationResult> results = new List<ValidationResult>();
            Boolean isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(sector, validationContext, results);
            if (isValid)
            {
                using (IStoreConnection connection = connectionType.CreateConnection())
                {
                    // An ID above zero means update; null, zero or a negative ID means create,
                    // since a null nullable compared with > yields false.
                    ActionType action = (sector.ID > 0 ? ActionType.Update : ActionType.Create);
                    String old = null;
                    if (action == ActionType.Update)
                    {
                        // The stored row is read and serialized before Save overwrites it; this
                        // JSON is both the log snapshot and the baseline for the change check.
                        Sector oldEntity = Load(connection, (int)sector.ID);
                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        old = serializer.Serialize(oldEntity);
                    }
                    // The sector is saved whether or not it changed, and no transaction is opened.
                    sector.ID = _data.Save(connection, sector);
                    Boolean hasChanges = true;
                    if (action == ActionType.Update)
                    {
                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        String newValue = serializer.Serialize(sector);
                        // Change detection is a plain string comparison of the whole serialized
                        // object, display fields such as PlaceName included. For example, an
                        // incoming object with PlaceName null against a stored name differs and is
                        // logged even if only that field differs.
                        if (newValue == old)
                        {
                            hasChanges = false;
                        }
                    }
                    if (hasChanges)
                    {
                        _commonData.WriteLog(connection, "Sector", action, sector.ID.ToString(), login, null, old);
                    }
                }
            }
            else
            {
                // Only the first validation message is reported, as a plain Exception.
                throw new Exception(results.First().ErrorMessage);
            }
        }
        /// <summary>
        /// Maps one sector row; used by GetPlaceSectors and Load.
        /// </summary>
        private static Sector CreateSector(IDataReader reader)
        {
            return new Sector
            {
                ID = reader.GetValue<Int32>("ID"),
                FullName = reader.GetValue<String>("FullName"),
                FirstName = reader.GetValue<String>("FirstName"),
                LastName = reader.GetValue<String>("LastName"),
                PlaceID = reader.GetValue<Int32>("PlaceID"),
                PlaceName = reader.GetValue<String>("PlaceName")
            };
        }
    }
}
