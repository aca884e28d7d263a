/*
 * Reads and rewrites the reference data for display board types: the list of types and the
 * name/value attributes kept for each board type and place. Each method opens its own connection
 * from the given connection type, reads rows through MonitorTypeData with the GetValue extension
 * and maps them to model objects. SaveAttributes replaces the whole attribute set for one type and
 * place inside one transaction. Before that it compares the new set with the stored one, and when
 * a value differs it writes the previous set as JSON to the change log through CommonData.
 */
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
    /// <summary>
    /// Контроллер для работы с справочной информацией
    /// таблицы "MonitorType", "Place", "Sector"
    /// </summary>
    public class MonitorTypeController
    {
        /// <summary>
        /// Runs the board type queries; created once in the constructor and shared by every method.
        /// </summary>
        private MonitorTypeData _data;
        /// <summary>
        /// Writes change log entries; only SaveAttributes uses it.
        /// </summary>
        private CommonData _commonData;
        /// <summary>
        /// Конструктор класса <see cref="MonitorTypeController"/>
        /// </summary>
        public MonitorTypeController()
        {
            _data = new MonitorTypeData();
            _commonData = new CommonData();
        }
        /// <summary>
        /// Получает коллекцию типов табло
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <returns>Коллекция типов табло</returns>
        public List<MonitorType> GetViews(IStoreConnectionType connectionType)
        {
            // One MonitorType is added per row, so an empty result gives an empty list rather than
            // null.
            List<MonitorType> list = new List<MonitorType>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetViews(connection))
            {
                while (reader.Read())
                {
                    list.Add(new MonitorType
                    {
                        ID = reader.GetValue<Int32>("ID"),
                        Code = reader.GetValue<String>("Code"),
                        Description = reader.GetValue<String>("Description")
                    });
                }
            }
            return list;
        }
        /// <summary>
        /// Получает список атрибутов табло по месту и типу табло
        /// </summary>
        /// <param name="monitorTypeID">Идентификатор табло</param>
        /// <param name="placeID">Идентификатор места</param>
        /// <returns>Коллекция атрибутов табло</returns>
        public List<MonitorTypeAttribute> GetAttributes(IStoreConnectionType connectionType, int monitorTypeID, int placeID)
        {
            List<MonitorTypeAttribute> list = new List<MonitorTypeAttribute>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetAttributes(connection, monitorTypeID, placeID))
            {
                while (reader.Read())
                {
                    // Type is stored as an integer and cast to the enum; the cast does not check
                    // the value, so a number with no named member still yields an enum value.
                    list.Add(new MonitorTypeAttribute
                    {
                        Name = reader.GetValue<String>("Name"),
                        Value = reader.GetValue<String>("Value"),
                        Type = (MonitorTypeAttributeType)reader.GetValue<Int32>("Type"),
                    });
                }
            }
            return list;
        }
        /// <summary>
        /// Сохраняет атрибуты табло
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="monitorTypeID">Идентификатор табло</param>
        /// <param name="placeID">Идентификатор места</param>
        /// <param name="attributes">Коллекция атрибутов табло</param>
        public void SaveAttributes(IStoreConnectionType connectionType, int monitorTypeID, int placeID, List<MonitorTypeAttribute> attributes, String userLogin)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                connection.BeginTransaction();
                // The stored attributes are read before anything is cleared, because they are both
                // the base for the change check and the snapshot written to the log.
                List<MonitorTypeAttribute> old = GetAttributes(connection, monitorTypeID, placeID);
                // Проверка изменений
                Boolean hasChanges = false;
                foreach (MonitorTypeAttribute attribute in old)
                {
                    // Find matches by Name and returns the first match or null, and ?. turns a
                    // missing match into a null Value. Example: stored A="1" and new A="2" gives
                    // "1" != "2", so hasChanges is set; stored A=null with no A in the new list
                    // gives null == null, so no change. Only names in the stored list are walked,
                    // and the first mismatch ends the loop.
                    if (attribute.Value != attributes.Find(item => item.Name == attribute.Name)?.Value)
                    {
                        hasChanges = true;
                        break;
                    }
                }
                if (hasChanges)
                {
                    // The log payload holds both ids and the old attributes, for example
                    // MonitorTypeId 3 and PlaceID 7, with the entity id "3,7" built below.
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    String jsonAttrs = serializer.Serialize(new
                    {
                        MonitorTypeId = monitorTypeID,
                        PlaceID = placeID,
                        Attributes = old
                    });
                    _commonData.WriteLog(
                        connection,
                        "MonitorTypeAttributes",
                        ActionType.Update,
                        monitorTypeID + "," + placeID,
                        userLogin,
                        "entityId=monitorTypeID,placeId",
                        jsonAttrs);
                }
                // Delete-then-insert: every attribute in the new list is written again even when
                // nothing changed, while the log entry above is written only on a detected
                // difference.
                _data.ClearAttributes(connection, monitorTypeID, placeID);
                foreach (MonitorTypeAttribute attribute in attributes)
                {
                    _data.SaveAttribute(connection, monitorTypeID, placeID, attribute);
                }
                // Commit is reached only when every step above has completed without throwing.
                connection.CommitTransaction();
            }
        }
    }
}
