/*
 * Manages services: listing them, loading one with its route, saving, and listing route types.
 * Load reads two result sets from one reader, the service row first and its route items second.
 * Save relies on that same Load to capture the stored state as JSON before writing. Save runs
 * inside one transaction: it stores the service row, attaches every route item to the returned ID
 * and adds each one, then writes the change log entry through CommonData and commits. Every
 * service row is mapped by CreateService, which also carries the names of the linked action,
 * window group, place, queue and route type.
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
    /// Контроллер для работы с услугами
    /// </summary>
    public class ServiceController
    {
        /// <summary>
        /// Runs the service and route queries; shared by all methods.
        /// </summary>
        private ServiceData _data;
        /// <summary>
        /// Writes the change log entry in Save.
        /// </summary>
        private CommonData _commonData;

        /// <summary>
        /// Конструктор класса <see cref="ServiceController"/>
        /// </summary>
        public ServiceController()
        {
            _data = new ServiceData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Получает информацию об услугах
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <returns>Информация об услугах</returns>
        public List<Service> GetList(IStoreConnectionType connectionType)
        {
            List<Service> services = new List<Service>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetList(connection))
            {
                while (reader.Read())
                {
                    // One Service per row; Route is not filled here, only Load reads route items.
                    services.Add(CreateService(reader));
                }
            }
            return services;
        }

        /// <summary>
        /// Загружает данные об услуги по ее идентификатору
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="id">Идентификатор услуги</param>
        /// <returns>Данные об услуги</returns>
        public Service Load(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.Load(connection, id))
            {
                if (!reader.Read())
                {
                    // An unknown id throws ArgumentException.
                    throw new ArgumentException("Услуга с указанным идентификатором в БД не найдена");
                }
                Service service = CreateService(reader);
                // The second result set holds the route items. When there is none, Route keeps the
                // Service object's initial value; when it exists but has no rows, Route is an
                // empty list.
                if (reader.NextResult())
                {
                    service.Route = new List<ServiceRouteItem>();
                    while (reader.Read())
                    {
                        ServiceRouteItem item = new ServiceRouteItem
                            {
                                ServiceId = id,
                                FromWindowGroupId = reader.GetValue<Int32>("FromWindowGroupID"),
                                FromWindowGroupName = reader.GetValue<String>("FromWindowGroupName"),
                                ToWindowGroupId = reader.GetValue<Int32>("ToWindowGroupID"),
                                ToWindowGroupName = reader.GetValue<String>("ToWindowGroupName")
                            };
                        service.Route.Add(item);
                    }
                }
                return service;
            }
        }

        /// <summary>
        /// Сохраняет (создает или обновляет) информацию об услуге
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="service">Информация об услуге</param>
        public void Save(IStoreConnectionType connectionType, Service service, String login)
        {
            // Without validateAllProperties only Required property attributes are checked; on
            // failure no connection is opened and nothing is written.
            ValidationContext validationContext = new ValidationContext(service);
            List<ValidationResult> results = new List<ValidationResult>();
            Boolean isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(service, validationContext, results);
            if (isValid)
            {
                using (IStoreConnection connection = connectionType.CreateConnection())
                {
                    // An ID above zero means update, otherwise create; the same test decides
                    // whether the old row is loaded.
                    ActionType action = (service.ID > 0 ? ActionType.Update : ActionType.Create);
                    connection.BeginTransaction();
                    String old = null;
                    if (service.ID > 0)
                    {
                        // The old service, with its route, is loaded on the open connection and
                        // serialized before Save, so the log receives the prior state.
                        Service oldEntity = Load(connection, service.ID);
                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        old = serializer.Serialize(oldEntity);
                    }
                    // Save returns the ID, which is new for a create; the route items below need
                    // it, so they must be added after this call.
                    service.ID = _data.Save(connection, service);
                    // A null Route is treated as an empty list; each item gets the saved service
                    // ID before being added, overwriting any ServiceId the caller set.
                    foreach (ServiceRouteItem item in service.Route ?? new List<ServiceRouteItem>())
                    {
                        item.ServiceId = service.ID;
                        _data.AddRouteItem(connection, item);
                    }

                    // The log entry is written on every save, changed or not; old is null for a
                    // create.
                    _commonData.WriteLog(connection, "Service", action, service.ID.ToString(), login, null, old);
                    connection.CommitTransaction();
                }
            }
            else
            {
                // Only the first validation message is reported, as a plain Exception.
                throw new Exception(results.First().ErrorMessage);
            }
        }

        /// <summary>
        /// Получить список типов маршрутов
        /// </summary>
        /// <param name="id">Идентификатор услуги</param>
        /// <returns>Список типов маршрутов</returns>
        public List<ServiceRouteType> GetRouteTypes(IStoreConnectionType connectionType, int? id = null)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                List<ServiceRouteType> routeTypes = new List<ServiceRouteType>();
                // The optional id is passed to the data layer unchanged, null included.
                using (IDataReader reader = _data.GetRouteTypes(connection, id))
                {
                    while (reader.Read())
                    {
                        routeTypes.Add(new ServiceRouteType
                        {
                            Id = reader.GetValue<Int32>("ID"),
                            Name = reader.GetValue<String>("Name")
                        });
                    }
                    // The return sits inside both using blocks; disposal still runs, first the
                    // reader, then the connection.
                    return routeTypes;
                }
            }
        }

        /// <summary>
        /// Maps one service row. The Sub properties are read from the ExtTicketStallAction columns,
        /// and SubTicketStallActionID is the only nullable Guid.
        /// </summary>
        private static Service CreateService(IDataReader reader)
        {
            return new Service
            {
                ID = reader.GetValue<int>("ID"),
                TicketStallActionID = reader.GetValue<Guid>("TicketStallActionID"),
                TicketStallActionName = reader.GetValue<String>("TicketStallActionName"),
                SubTicketStallActionID = reader.GetValue<Guid?>("ExtTicketStallActionID"),
                SubTicketStallActionName = reader.GetValue<String>("ExtTicketStallActionName"),
                WindowGroupID = reader.GetValue<int>("WindowGroupID"),
                WindowGroupName = reader.GetValue<String>("WindowGroupName"),
                PlaceID = reader.GetValue<int>("PlaceID"),
                PlaceName = reader.GetValue<String>("PlaceName"),
                IsRequireScan = reader.GetValue<Boolean>("IsRequireScan"),
                ServiceName = reader.GetValue<string>("ServiceName"),
                QueueID = reader.GetValue<int>("QueueID"),
                QueueName = reader.GetValue<String>("QueueName"),
                IsActive = reader.GetValue<Boolean>("IsActive"),
                TravelTime = reader.GetValue<int>("TravelTime"),
                ServiceRouteTypeId = reader.GetValue<int>("ServiceRouteTypeID"),
                ServiceRouteTypeName = reader.GetValue<String>("ServiceRouteTypeName")
            };
        }
    }
}
