/*
 * Manages the kiosk type reference data: listing types, loading one with its services, saving,
 * deleting and listing the available views. Load reads the type row from the first result set and
 * the attached services from the second. Delete and Save run inside a transaction on their
 * connection. They reload the existing type through Load to serialize its prior state, change the
 * store, and write an audit entry through CommonData.WriteLog before committing. Save stores the
 * type first so its returned ID can be used when each service is added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Script.Serialization;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
	/// <summary>
	/// Контроллер обработки справочника видов устройств киосков
	/// </summary>
	public class TicketStallTypeController
	{
		/// <summary>
		/// Store access for kiosk types, their services and views.
		/// </summary>
		private readonly TicketStallTypeData _data;
        /// <summary>
        /// Writes the audit entries for Delete and Save.
        /// </summary>
        private readonly CommonData _commonData;

		public TicketStallTypeController()
		{
			_data= new TicketStallTypeData();
            _commonData = new CommonData();
		}

		public List<TicketStallType> GetList(IStoreConnectionType connectionType)
		{
			var result= new List<TicketStallType>();
			using(var connection= connectionType.CreateConnection())
			using(var reader= _data.GetList(connection))
			{
				// Each row carries the view ID and the view name next to the type's own fields.
				while(reader.Read())
				{
					var ticketStallType= new TicketStallType
					{
						ID= reader.GetValue<int>("ID"),
						Name= reader.GetValue<string>("Name"),
						WindowCloseTimeout = reader.GetValue<int>("WindowCloseTimeOut"),
						TicketStallViewID= reader.GetValue<int>("TicketStallViewID"),
						TicketStallViewName= reader.GetValue<string>("TicketStallViewName"),
					};
					result.Add(ticketStallType);
				}
			}
			return result;
		}

        /// <summary>
        /// Удаление типа киоска
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="id">Идентификатор удаляемого типа киоска</param>
        /// <param name="login">Логин</param>
        public void Delete(IStoreConnectionType connectionType, int id, string login)
        {
            using (var connection = connectionType.CreateConnection())
            {

                //Аудит
                try
                {
                    // The transaction covers loading, deleting and logging, so a failure in any of
                    // them rolls back the delete as well.
                    connection.BeginTransaction();
                    // Load throws for an ID below 1 or an unknown type, which sends control to the
                    // rollback before anything is deleted.
                    var oldValue = Load(connection, id);
                    var serializer = new JavaScriptSerializer();
                    // The whole model including its service list is serialized; no computed fields
                    // are stripped here as in the kiosk and turnstile controllers.
                    var oldState = serializer.Serialize(oldValue);

                    _data.Delete(connection, id);

                    //Аудит
                    _commonData.WriteLog(connection, "TicketStallType", ActionType.Delete, id.ToString(), login, null, oldState);
                    connection.CommitTransaction();
                }
                catch (Exception)
                {
                    connection.RollbackTransaction();
                    // Rethrown after the rollback so the caller still sees the original error.
                    throw;
                }
            }
        }

        /// <summary>
        /// Получение свойств указанного типа киосков
        /// </summary>
        /// <param name="connectionType">Строка подключения</param>
        /// <param name="id">Идентификатор типа киосков</param>
        /// <returns>Возвращает свойства указанного типа киосков</returns>
        public TicketStallType Load(IStoreConnectionType connectionType, int id)
        {
            // IDs start at 1; only a message is passed, so the exception carries no parameter
            // name.
            if (id < 1)
                throw new ArgumentException("Передан не корректный идентификатор типа киосков - " + id);

            var result = new TicketStallType();
            using (var connection = connectionType.CreateConnection())
            {
                using (var reader = _data.Load(connection, id))
                {
                    if (!reader.Read())
                        throw new Exception("Указанный тип киоска не найден - " + id);

                    //Вынимаем данные для заполнения модели
                    result.ID = reader.GetValue<int>("ID");
                    result.Name = reader.GetValue<string>("Name");
                    result.WindowCloseTimeout = reader.GetValue<int>("WindowCloseTimeout");
                    result.TicketStallViewID = reader.GetValue<int>("TicketStallViewID");
                    result.TicketStallViewName = reader.GetValue<string>("TicketStallViewName");
                    // IdleTimeout is read only here and is absent from GetList.
                    result.IdleTimeout = reader.GetValue<int>("IdleTimeout");

                    // The second result set holds the services of this type; an empty set leaves
                    // Services as it was created.
                    reader.NextResult();

                    // Rows are appended in the order the reader returns them, and each keeps its
                    // own Order value.
                    while (reader.Read())
                        result.Services.Add(new TicketStallService()
                            {
                                ServiceID = reader.GetValue<int>("ServiceID"),
                                Name = reader.GetValue<string>("ServiceName"),
                                Order = reader.GetValue<int>("Order")
                            });
                }
                // Returned after the reader is disposed but still inside the connection's using
                // block.
                return result;
            }
        }

        /// <summary>
        /// Создание нового типа киосков
        /// </summary>
        /// <param name="connectionType">Строка подключения</param>
        /// <param name="ticketStallType"></param>
        /// <param name="login">Логин</param>
        public void Save(IStoreConnectionType connectionType, TicketStallType ticketStallType, string login)
        {
            if (ticketStallType == null)
                throw new ArgumentNullException("ticketStallType", "Передан не инициализированный экземпляр типа киосков");

            var context = new ValidationContext(ticketStallType);
            var results = new List<ValidationResult>();
            // Without the validateAllProperties flag only Required attributes on properties are
            // checked, unlike the kiosk Save.
            var valid = Validator.TryValidateObject(ticketStallType, context, results);
            if (valid)
            {
                using (var connection = connectionType.CreateConnection())
                {
                    // Begun before the old state is loaded so the read, the save, the services and
                    // the log run in one transaction.
                    connection.BeginTransaction();

                    //Аудит
                    var action = ticketStallType.ID > 0 ? ActionType.Edit : ActionType.Add;
                    string oldState = null;
                    if (ticketStallType.ID > 0)
                    {
                        // An ID above 0 marks an edit; the stored version is loaded to record what
                        // it was before the change.
                        var oldValue = Load(connection, ticketStallType.ID);
                        var serializer = new JavaScriptSerializer();
                        oldState = serializer.Serialize(oldValue);
                    }

                    // The returned ID replaces 0 on an add, and the services below are linked to
                    // it.
                    ticketStallType.ID = _data.Save(connection, ticketStallType);
                    //Добавление сервисов
                    if (ticketStallType.Services != null)
                    {
                        foreach (TicketStallService item in ticketStallType.Services)
                        {
                            // Each service in the model is added through AddService with the saved
                            // type ID; a null collection adds none.
                            _data.AddService(connection, ticketStallType.ID, item);
                        }
                    }

                    //Аудит
                    _commonData.WriteLog(connection, "TicketStallType", action, ticketStallType.ID.ToString(), login, null, oldState);

                    // Committed only after the log entry, so the audit record and the change are
                    // stored together.
                    connection.CommitTransaction();
                }
            }
            else
                throw new Exception(results.First().ErrorMessage);
        }

        /// <summary>
        /// Lists the kiosk views read from the store as ID and name pairs.
        /// </summary>
        public List<TicketStallView> GetViews(IStoreConnectionType connectionType)
        {
            var result = new List<TicketStallView>();
            using (var connection = connectionType.CreateConnection())
            {
                using (var reader = _data.GetViews(connection))
                {
                    while (reader.Read())
                    {
                        var ticketStallView = new TicketStallView
                        {
                            ID = reader.GetValue<int>("ID"),
                            Name = reader.GetValue<string>("Name")
                        };
                        result.Add(ticketStallView);
                    }
                }
            }
            return result;
        }
	}
}
