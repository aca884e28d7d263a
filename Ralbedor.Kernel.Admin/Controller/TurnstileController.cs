/*
 * Reads and writes turnstile records for the admin store and keeps an audit trail of changes. The
 * two list methods take the server's current time and an idle limit in seconds from the leading
 * result sets. They then mark each turnstile's monitor Inactive or Available from how long ago it
 * last reported. Delete and Save rebuild the stored turnstile with CreateEntity, turn it into JSON
 * through GetState and pass it with the login to CommonData.WriteLog. Save also stops when CheckID
 * reports the turnstile ID as taken, before storing anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
	/// <summary>
	/// Kонтроллер обработки данных связанных с турникетом
	/// </summary>
	public class TurnstileController
	{
		/// <summary>
		/// объект для работы с турникетами в БД
		/// </summary>
		private readonly TurnstileData _data;
		/// <summary>
		/// Writes the audit entries after Delete and Save.
		/// </summary>
		private readonly CommonData _commonData;

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public TurnstileController()
		{
			_data= new TurnstileData();
			_commonData= new CommonData();
		}

		///<summary>
		/// Загрузка списка турникетов из базы данных
		/// </summary>
		/// <param name="connectionType">Строка подключения</param>
		/// <param name="turnstileGroupID">Каждый турникет принадлежит к определенной группе(все магаданские, все корякские и т.п.)</param>
		/// <returns></returns>
		public List<Turnstile> GetList(IStoreConnectionType connectionType, int turnstileGroupID)
		{
			var result= new List<Turnstile>();
			using(var connection= connectionType.CreateConnection())
			using(var reader= _data.GetList(connection, turnstileGroupID))
			{
				//Текущее время сервера
				reader.Read();
				// Server time from the first result set; idle times are measured against it, not
				// the local clock.
				var currentTime= reader.GetValue<DateTime>("CurrentTime");

				//Максимальное время бездействия турникетов
				reader.NextResult();
				reader.Read();
				// The limit is stored as text; Convert.ToInt32 throws FormatException on a
				// non-numeric value.
				var maxIdleTime= Convert.ToInt32(reader.GetValue<string>("Value"));

				//Выбираем список турникетов вместе с вычисляваемыми полями маркирующими состояние
				reader.NextResult();
				// MonitorIdleTime is set in the initializer for every row, so reading its Value
				// for the status never meets null; with a 120 s limit a monitor last heard 150 s
				// ago is Inactive and one heard exactly 120 s ago stays Available.
				while(reader.Read())
				{
					//готовим очередную запись о турникете   
					var turnstile= new Turnstile
					{
						ID = reader.GetValue<string>("ID"),
						Uid = reader.GetValue<int>("UID"),
						Name = reader.GetValue<string>("Name"),
						TurnstileGroupID = reader.GetValue<int>("TurnstileGroupID"),
						TurnstileGroupName = reader.GetValue<string>("TurnstileGroupName"),
						MonitorID = reader.GetValue<string>("MonitorID"),
						StatusId = reader.GetValue<int>("TurnstileStatusID"),
						Status = reader.GetValue<string>("TurnstileStatusName"),
						MonitorIdleTime = currentTime.Subtract(reader.GetValue<DateTime>("LastActivityMonitor")),
						IP = reader.GetValue<string>("IP"),
						Port = reader.GetValue<int?>("Port"),
					};

					//вычисляем статус монитора турникета
					turnstile.MonitorStatus = turnstile.MonitorIdleTime.Value.TotalSeconds > maxIdleTime ? TunrstileMonitorStatus.Inactive : TunrstileMonitorStatus.Available;

					result.Add(turnstile);
				}
			}
			return result;
	    }

        public List<Turnstile> GetFailureList(IStoreConnectionType connectionType)
        {
            var result = new List<Turnstile>();
            using (var connection = connectionType.CreateConnection())
            using (var reader = _data.GetFailureList(connection))
            {
                //Текущее время сервера
                reader.Read();
                // In the failure list the current time and the limit share the first row.
                var currentTime = reader.GetValue<DateTime>("CurrentTime");

                //Максимальное время бездействия турникетов
                var maxIdleTime = reader.GetValue<int?>("MaxIdleTime");
                // A null limit stops the call before any turnstile is read.
                if (!maxIdleTime.HasValue)
                    throw new ApplicationException("Не найдена константа максимального время отклика от табло турникета");

                //Выбираем список турникетов вместе с вычисляваемыми полями маркирующими состояние
                reader.NextResult();
                // UID is not read here, so these entries keep the model's default Uid.
                while(reader.Read())
                {
                    //готовим очередную запись о турникете   
                    var turnstile = new Turnstile
                    {
                        ID = reader.GetValue<string>("ID"),
                        Name = reader.GetValue<string>("Name"),
                        TurnstileGroupID = reader.GetValue<int>("TurnstileGroupID"),
                        TurnstileGroupName = reader.GetValue<string>("TurnstileGroupName"),
                        MonitorID = reader.GetValue<string>("MonitorID"),
                        StatusId = reader.GetValue<int>("TurnstileStatusID"),
                        Status = reader.GetValue<string>("TurnstileStatusName"),
                        MonitorIdleTime = currentTime.Subtract(reader.GetValue<DateTime>("LastActivityMonitor")),
                        IP = reader.GetValue<string>("IP"),
                        Port = reader.GetValue<int?>("Port"),
					};

                    //вычисляем статус монитора турникета
                    turnstile.MonitorStatus = turnstile.MonitorIdleTime.Value.TotalSeconds > maxIdleTime ? TunrstileMonitorStatus.Inactive : TunrstileMonitorStatus.Available;

                    result.Add(turnstile);
                }
            }
            return result;
        }

		/// <summary>
		/// Удаление турникета
		/// </summary>
		/// <param name="connectionType"></param>
		/// <param name="uid">Идентификатор турникета</param>
		/// <param name="login">Логин</param>
        public void Delete(IStoreConnectionType connectionType, int uid, string login)
        {
            //Для аудита
            string oldState = null;
            // Old state is captured before the delete; if no row matches, oldState stays null and
            // the delete and log still run.
            using (var connection = connectionType.CreateConnection())
            {
                using (var reader = _data.Load(connection, uid))
                    if (reader.Read())
                    {
                        var turnstile = CreateEntity(reader);
                        oldState = GetState(turnstile);
                    }
                // Deletes by the numeric UID, not by the string ID.
                _data.Delete(connection, uid);
                //Аудит
                _commonData.WriteLog(connection, "Turnstile", ActionType.Delete, uid.ToString(), login, null, oldState);
            }
        }

		/// <summary>
		/// Получение свойств указанного турникета
		/// </summary>
		/// <param name="connectionType">Строка подключения</param>
        /// <param name="uid"></param>
        /// <returns>Возвращает свойства указанного турникета</returns>
        public Turnstile Load(IStoreConnectionType connectionType, int uid)
        {
            // There is no range check on uid here; a missing row raises the exception below.
            using (var connection = connectionType.CreateConnection())
            using (var reader = _data.Load(connection, uid))
            {
                if (!reader.Read())
                    throw new Exception("Турникет с таким идентификатором не найден - " + uid);

                var turnstile = CreateEntity(reader);
                turnstile.ShowInFailureList = reader.GetValue<bool>("ShowInFailure");
                return turnstile;
            }
        }

		/// <summary>
		/// Создание нового турникета
		/// </summary>
		/// <param name="connectionType">Строка подключения</param>
		/// <param name="turnstile">Свойства нового турникета</param>
		/// <param name="login">Логин</param>
        public void Save(IStoreConnectionType connectionType, Turnstile turnstile, string login)
        {
            if (turnstile == null)
                throw new ArgumentNullException("turnstile", "Передан не инициализированный экземпляр турникета");

            //инициализация контекста проверки сущности
            var context = new ValidationContext(turnstile);
            var results = new List<ValidationResult>();
            // Without the validateAllProperties flag, property checks are limited to Required
            // attributes.
            var valid = Validator.TryValidateObject(turnstile, context, results);
            if (valid)
            {
                using (var connection = connectionType.CreateConnection())
                {
                    #region Проверка ID турникета
                    // CheckID receives the string ID and the current Uid; when it reports a match
                    // the save stops before the audit read or any write.
                    var exists = _data.CheckID(connection, turnstile.ID, turnstile.Uid);
                    if (exists)
                        throw new ArgumentException("Такой идентификатор турникета уже есть в системе!", "turnstile");
                    #endregion

		            //Аудит
		            var action = turnstile.Uid > 0 ? ActionType.Edit : ActionType.Add;
		            string oldState= null;
		            // A Uid above 0 marks an edit; the stored row is mapped and serialized so the
		            // log holds the state before the change, or null if the row is gone.
		            if(turnstile.Uid > 0)
		            {
			            using(var reader= _data.Load(connection, turnstile.Uid))
				            if(reader.Read())
				            {
					            oldState= GetState(CreateEntity(reader));
				            }
		            }

                    // The store returns the Uid, which for an add replaces 0 and is what the audit
                    // entry records.
                    turnstile.Uid = _data.Save(connection, turnstile);

		            //Аудит
		            _commonData.WriteLog(connection, "Turnstile", action, turnstile.Uid.ToString(), login, null, oldState);
                }
            }
            else
                throw new Exception(results.First().ErrorMessage);
        }

		//загрузка турникета из ридера
		private static Turnstile CreateEntity(System.Data.IDataReader reader)
		{
			// Maps the stored columns but not MonitorIdleTime or MonitorStatus, which come from
			// activity and are filled only by the list methods.
			return new Turnstile
			{
				ID= reader.GetValue<string>("ID"),
				Uid = reader.GetValue<int>("UID"),
				Name = reader.GetValue<string>("Name"),
				TurnstileGroupID = reader.GetValue<int>("TurnstileGroupID"),
				TurnstileGroupName = reader.GetValue<string>("TurnstileGroupName"),
				MonitorID = reader.GetValue<string>("MonitorID"),
				StatusId = reader.GetValue<int>("TurnstileStatusID"),
				Status = reader.GetValue<string>("TurnstileStatusName"),
				IP = reader.GetValue<string>("IP"),
				Port = reader.GetValue<int?>("Port"),
				ShowInFailureList = reader.GetValue<bool>("ShowInFailure"),
			};
	    }

		//удаляем вычесляемые свойства для аудита
		public static string GetState(Turnstile turnstile)
		{
			var serializer= new JavaScriptSerializer();
			var result= serializer.Serialize(turnstile);
			// Removes MonitorIdleTime, StatusId, MonitorStatus and Status from the JSON; entities
			// from CreateEntity have no idle time, written as ,"MonitorIdleTime":null and caught
			// by the null alternative, and dropping StatusId and Status leaves no status in the
			// audit state.
			var regex= new Regex("(,[\"]MonitorIdleTime[\"]:(([{].+[\"]TotalSeconds[\"]:\\d+[}])|null))|(,[\"]StatusId[\"]:\\d+)|(,[\"]MonitorStatus[\"]:\\d+)|(,[\"]Status[\"]:[\"].+[\"])");
			result= regex.Replace(result, "");
			return result;
		}
	}
}
