/*
 * Manages place records: listing, loading, creating, updating, deleting and reordering them, with
 * each change written to the change log through CommonData. Reads go through PlaceData readers,
 * and every row is turned into a Place by the single CreateEntity mapper, so a column change needs
 * an edit only there. Each write first loads the current row and serializes it to JSON with
 * JavaScriptSerializer, then performs the change, then logs it with that snapshot. The snapshot
 * stays null when no row was found or the place is new. Only SaveChangedOrder wraps its work in an
 * explicit transaction.
 */
namespace Ralbedor.Kernel.Admin.Controller
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Data;
    using Ralbedor.Kernel.Admin.Data;
    using Ralbedor.Kernel.Admin.Model;
    using Ralbedor.Kernel.Common.Data;

    /// <summary>
    /// Контроллер для работы с местоположениями
    /// </summary>
    public class PlaceController
    {
        /// <summary>
        /// Runs the place queries; shared by all methods.
        /// </summary>
        private PlaceData _data;
        /// <summary>
        /// Writes the change log entries for Delete, Save and SaveChangedOrder.
        /// </summary>
        private CommonData _commonData;

        /// <summary>
        /// Конструктор класса <see cref="PlaceController"/>
        /// </summary>
        public PlaceController()
        {
            _data = new PlaceData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Получает список местоположений
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <returns>Список местоположений</returns>
        public List<Place> GetList(IStoreConnectionType connectionType)
        {
            // Rows are mapped by CreateEntity in reader order; no rows gives an empty list.
            List<Place> list = new List<Place>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetList(connection))
            {
                while (reader.Read())
                {
                    list.Add(CreateEntity(reader));
                }
            }
            return list;
        }

        /// <summary>
        /// Удаляет информацию о местоположении, если местополжение не привязано ни к каким другим сущностям
        /// </summary>
        /// <param name="connectionType">Обект доступа к хранилищу данных БД</param>
        /// <param name="id">Идентификатор местоположения</param>
        public void Delete(IStoreConnectionType connectionType, int id, String login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                String json = null;
                // The snapshot is taken before the delete because the row is gone afterwards; if
                // no row matches id, json stays null.
                using (IDataReader reader = _data.Load(connection, id))
                {
                    if (reader.Read())
                    {
                        Place place = CreateEntity(reader);
                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        json = serializer.Serialize(place);
                    }
                }
                // Delete and log run even when the load found nothing, and no transaction is
                // opened, so they are separate statements on the same connection.
                _data.Delete(connection, id);
                _commonData.WriteLog(connection, "Place", ActionType.Delete, id.ToString(), login, null, json);
            }
        }

        /// <summary>
        /// Получает данные о местоположении по его идентификатору
        /// </summary>
        /// <param name="connectionType">Обект доступа к хранилищу данных БД</param>
        /// <param name="id">Идентификатор местоположения</param>
        /// <returns>Возвращает данные о местоположении</returns>
        public Place Load(IStoreConnectionType connectionType, int id)
        {
            Place place = null;
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.Load(connection, id))
            {
                // A missing id throws ArgumentException naming the id parameter instead of
                // returning null, so callers get either a full Place or an exception.
                if (!reader.Read())
                {
                    throw new ArgumentException("Местоположение с таким идентификатором не найдено - " + id, "id");
                }
                place = CreateEntity(reader);
            }
            return place;
        }

        /// <summary>
        /// Сохраняет (создает или обновляет) информацию о местоположении
        /// </summary>
        /// <param name="connectionType">Обект доступа к хранилищу данных БД</param>
        /// <param name="place">Информация о местоположении</param>
        public void Save(IStoreConnectionType connectionType, Place place, String login)
        {
            ValidationContext validationContext = new ValidationContext(place);
            List<ValidationResult> results = new List<ValidationResult>();
            // This TryValidateObject overload runs without validateAllProperties, so among
            // property attributes only Required ones are checked; failures are collected in
            // results.
            Boolean isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(place, validationContext, results);
            if (isValid)
            {
                using (IStoreConnection connection = connectionType.CreateConnection())
                {
                    // A null ID means a new place; any non-null ID, even 0, is treated as an
                    // update and triggers the snapshot load below.
                    Model.ActionType action = (place.ID != null ? Model.ActionType.Update : Model.ActionType.Create);
                    String json = null;
                    if (place.ID != null)
                    {
                        using (IDataReader reader = _data.Load(connection, (int)place.ID))
                        {
                            if (reader.Read())
                            {
                                Place old = CreateEntity(reader);
                                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                                json = serializer.Serialize(old);
                            }
                        }
                    }
                    // The data layer's return value becomes the ID, so after a create the caller's
                    // object carries the new key, which is then used as the log entity id.
                    place.ID = _data.Save(connection, place);
                    _commonData.WriteLog(connection, "Place", action, place.ID.ToString(), login, null, json);
                }
            }
            else
            {
                // Only the first validation message is reported; nothing has been written at this
                // point.
                throw new System.ApplicationException(results.First().ErrorMessage);
            }

        }

        /// <summary>
        /// Сохраняет изменения в порядке очерености местоположений
        /// </summary>
        /// <param name="connectionType">Обект доступа к хранилищу данных БД</param>
        /// <param name="changed">Список изменненных мест</param>
        public void SaveChangedOrder(IStoreConnectionType connectionType, List<Place> changed, String login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // All order updates and their log entries share one transaction, committed after
                // the last place; an empty list just begins and commits.
                connection.BeginTransaction();
                foreach (Place place in changed)
                {
                    String json = null;
                    // Casting the nullable ID throws InvalidOperationException for a place without
                    // ID, so every entry must be an existing place.
                    using (IDataReader reader = _data.Load(connection, (int)place.ID))
                    {
                        if (reader.Read())
                        {
                            Place old = CreateEntity(reader);
                            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                            json = serializer.Serialize(old);
                        }
                    }
                    // Only Order is written; the other fields of the passed Place are not used by
                    // this call.
                    _data.SaveChangedOrder(connection, (int)place.ID, place.Order);
                    // Each place gets its own log entry tagged "Change order", with its old row as
                    // the snapshot.
                    _commonData.WriteLog(connection, "Place", Model.ActionType.Update, place.ID.ToString(), login, "Change order", json);
                }
                connection.CommitTransaction();

            }
        }

        #region Protected

        /// <summary>
        /// The single mapping from a place row; MaxPeople is read as a nullable int, the other
        /// columns as non-nullable types.
        /// </summary>
        private static Place CreateEntity(IDataReader reader)
        {
            return new Place
            {
                ID = reader.GetValue<int>("ID"),
                Name = reader.GetValue<string>("Name"),
                MaxPeople = reader.GetValue<int?>("MaxPeople"),
                Order = reader.GetValue<int>("Order"),
                SecurityRole = reader.GetValue<string>("SecurityRole")
            };
        }

        #endregion
    }
}
