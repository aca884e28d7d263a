/*
 * Lists, loads, saves and deletes infomat groups, and logs each save and delete under the entity
 * name "InfomatGroup". Rows map to InfomatGroup along with their place id and place name. Save
 * checks the object's data annotations first and takes the previous state from the caller's
 * OldState instead of reading it back. Delete reads the group before removing it and logs a JSON
 * snapshot of its id and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using System.Data;
using System.ComponentModel.DataAnnotations;

namespace Ralbedor.Kernel.Admin.Controller
{
    public class InfomatGroupController
    {
        private InfomatGroupData _data;
        private CommonData _commonData;

        public InfomatGroupController()
        {
            _data = new InfomatGroupData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Returns an empty list when there are no groups.
        /// </summary>
        public List<InfomatGroup> GetList(IStoreConnectionType connectionType)
        {
            List<InfomatGroup> items = new List<InfomatGroup>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetList(connection))
                {
                    while (reader.Read())
                    {
                        var item = new InfomatGroup()
                        {
                            ID = reader.GetValue<int>("ID"),
                            Name = reader.GetValue<string>("Name"),
                            PlaceID = reader.GetValue<int>("PlaceID"),
                            PlaceName = reader.GetValue<string>("PlaceName")
                        };

                        items.Add(item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Throws when the id matches no row instead of returning null.
        /// </summary>
        public InfomatGroup Load(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.Load(connection, id))
                {
                    if (!reader.Read())
                    {
                        throw new Exception("Группа инфоматов с указанным идентификатором не найдена - " + id);
                    }
                    return new InfomatGroup()
                    {
                        ID = reader.GetValue<int>("ID"),
                        Name = reader.GetValue<string>("Name"),
                        PlaceID = reader.GetValue<int>("PlaceID"),
                        PlaceName = reader.GetValue<string>("PlaceName")
                    };
                }
            }
        }

        public void Save(IStoreConnectionType connectionType, InfomatGroup infomatGroup, string login)
        {
            if (infomatGroup == null)
            {
                throw new ArgumentNullException("infomatGroup", "Передан не инициализированный экземпляр группы инфоматов");
            }

            // A validation failure stops the save, and only the first message is rethrown.
            var validationContext = new ValidationContext(infomatGroup);
            var results = new List<ValidationResult>();
            var isValidShema = Validator.TryValidateObject(infomatGroup, validationContext, results);

            if (isValidShema)
            {
                using (var connection = connectionType.CreateConnection())
                {
                    // An id above zero counts as an update without checking the store. The logged
                    // previous state is whatever the caller put in OldState, which may be null.
                    var actionType = infomatGroup.ID > 0 ? ActionType.Update : ActionType.Create;

                    // The id returned by the data layer is written back onto the object, so the
                    // log entry carries it.
                    infomatGroup.ID = _data.Save(connection, infomatGroup);
                    _commonData.WriteLog(connection, "InfomatGroup", actionType, infomatGroup.ID.ToString(), login, null, infomatGroup.OldState);
                }
            }
            else
            {
                throw new Exception(results.First().ErrorMessage);
            }
        }

        public void Delete(IStoreConnectionType connectionType, int id, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                string state = null;
                using (var reader = _data.Load(connection, id))
                {
                    if (reader.Read())
                    {
                        // Only ID and Name are copied, so in the logged snapshot the place fields
                        // keep their default values.
                        InfomatGroup entity = new InfomatGroup()
                        {
                            ID = reader.GetValue<int>("ID"),
                            Name = reader.GetValue<string>("Name"),
                        };

                        var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        state = serializer.Serialize(entity);
                    }
                }

                // The snapshot was read before this delete. A missing row leaves the logged state
                // null.
                _data.Delete(connection, id);
                _commonData.WriteLog(connection, "InfomatGroup", ActionType.Delete, id.ToString(), login, null, state);
            }
        }
    }
}
