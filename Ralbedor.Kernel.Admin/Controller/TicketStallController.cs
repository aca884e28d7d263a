/*
 * Reads kiosk records from the admin store into TicketStall models and writes changes back with an
 * audit trail. The two list methods take the server's current time and the allowed idle limit from
 * the leading result sets. They then mark each kiosk Inactive or Available from how long ago it
 * was last active. Delete and Save capture the prior state as JSON through GetState before
 * changing the store, then pass it with the login to CommonData.WriteLog. CreateEntity is the
 * shared mapping of the basic columns used by Delete and Load.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using System;
using System.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
	/// <summary>
	/// Контроллер выполняющий обработку данных связанных с киосками
	/// </summary>
	public class TicketStallController
	{
		/// <summary>
		/// Store access for kiosk rows; its readers return the result sets consumed below.
		/// </summary>
		private readonly TicketStallData _data;
		/// <summary>
		/// Used only to write audit log entries after a delete or save.
		/// </summary>
		private readonly CommonData _commonData;

		public TicketStallController()
		{
			_data= new TicketStallData();
			_commonData= new CommonData();
		}

		public List<TicketStall> GetList(IStoreConnectionType connectionType, int ticketStallTypeID)
		{
			// Type IDs start at 1, so zero or negative values are rejected before any connection
			// is opened.
			if(ticketStallTypeID < 1)
				throw new ArgumentException("Передан не корректный идентификатор типа киоска - " + ticketStallTypeID, "ticketStallTypeID");

			var result= new List<TicketStall>();
			using(var connection= connectionType.CreateConnection())
			using(var reader= _data.GetList(connection, ticketStallTypeID))
			{
				//текущее время
				reader.Read();
				// Server time from the first result set, so idle time is measured against the
				// store clock and not the local machine.
				var currentTime= reader.GetValue<DateTime>("CurrentTime");

				//максимальное время бездействия киосков
				reader.NextResult();
				if(!reader.Read())
					throw new Exception("В системе не установлена константа максимально отсутствия отклика от киоска");
				// The limit is stored as text in seconds; a non-numeric value makes
				// Convert.ToInt32 throw FormatException.
				var maxIdleTime= Convert.ToInt32(reader.GetValue<string>("Value"));

				reader.NextResult();
				while(reader.Read())
				{
					var ticketStall= new TicketStall{
						ID= reader.GetValue<int>("ID"),
						TicketStallTypeID= reader.GetValue<int>("TicketStallTypeID"),
						Description= reader.GetValue<string>("Description")
					};

					//вычисляем статус киоска
					var lastActivity= reader.GetValue<DateTime>("LastActivity");
					ticketStall.IdleTime= currentTime.Subtract(lastActivity);
					// Strictly greater: with a 60 second limit, a kiosk last active at 11:59:00
					// when the server reports 12:00:00 is exactly 60 s idle and stays Available,
					// while 61 s makes it Inactive.
					ticketStall.Status= ticketStall.IdleTime.TotalSeconds > maxIdleTime ? TicketStallStatus.Inactive : TicketStallStatus.Available;

					result.Add(ticketStall);
				}
			}
			return result;		
		}

		public List<TicketStall> GetFailureList(IStoreConnectionType connectionType)
		{
			var result= new List<TicketStall>();
			using(var connection= connectionType.CreateConnection())
			using(var reader= _data.GetFailureList(connection))
			{
				//текущее время
				reader.Read();
				// Unlike GetList, the current time and the idle limit come from the same first
				// row, the limit as a nullable column.
				var currentTime= reader.GetValue<DateTime>("CurrentTime");

				//максимальное время бездействия киосков
				var maxIdleTime= reader.GetValue<int?>("MaxIdleTime");
				if(!maxIdleTime.HasValue)
					throw new Exception("В системе не установлена константа максимально отсутствия отклика от киоска");

				reader.NextResult();
				while(reader.Read())
				{
					var ticketStall= new TicketStall{
						ID= reader.GetValue<int>("ID"),
						TicketStallTypeID= reader.GetValue<int>("TicketStallTypeID"),
						TicketStallTypeName= reader.GetValue<string>("TicketStallTypeName"),
						Description= reader.GetValue<string>("Description")
					};

					//вычисляем статус киоска
					var lastActivity= reader.GetValue<DateTime>("LastActivity");
					ticketStall.IdleTime= currentTime.Subtract(lastActivity);
					// The limit was checked for a value above, so this lifted comparison never
					// sees null.
					ticketStall.Status= ticketStall.IdleTime.TotalSeconds > maxIdleTime ? TicketStallStatus.Inactive : TicketStallStatus.Available;

					result.Add(ticketStall);
				}
			}
			return result;		
		}

		public void Delete(IStoreConnectionType connectionType, int ticketStallID, string login)
		{
			if(ticketStallID < 1)
				throw new ArgumentException("Передан не корректный идентификатор киоска - " + ticketStallID, "ticketStallID");

			using(var connection= connectionType.CreateConnection())
			{
                //Для аудита
			    string oldState = null;
                // The old state is read before deleting; when no row is found oldState stays null
                // and the delete and log still run.
                using(var reader = _data.Load(connection, ticketStallID))
                    if (reader.Read())
                    {
                        var ticketStall = CreateEntity(reader);
                        oldState = GetState(ticketStall);
				    }
                // The log entry records the stall ID as text together with the state captured
                // above.
                _data.Delete(connection, ticketStallID);
                //Аудит
                _commonData.WriteLog(connection, "TicketStall", ActionType.Delete, ticketStallID.ToString(), login, null, oldState);
			}
		}

		public TicketStall Load(IStoreConnectionType connectionType, int ticketStallID)
		{
			if(ticketStallID < 1)
				throw new ArgumentException("Передан не корректный идентификатор киоска - " + ticketStallID, "ticketStallID");

			using(var connection= connectionType.CreateConnection())
            using(var reader= _data.Load(connection, ticketStallID))
			{
                if(!reader.Read())
                    throw new Exception("киоск с указанным идентификатором не найден - " + ticketStallID);

				var ticketStall= CreateEntity(reader);
				// TicketStallTypeName is read only here, so states built from Load carry it while
				// those built straight from CreateEntity in Delete do not.
				ticketStall.TicketStallTypeName= reader.GetValue<string>("TicketStallTypeName");
				return ticketStall;
			}
		}

		public void Save(IStoreConnectionType connectionType, TicketStall ticketStall, string login)
		{
			var context= new ValidationContext(ticketStall);
			var results= new List<ValidationResult>();
			// The final true validates all property attributes, not just Required ones; only the
			// first error message is thrown.
			var valid= Validator.TryValidateObject(ticketStall, context, results, true);
			if(valid)
			{
				using(var connection= connectionType.CreateConnection())
				{
					//Аудит
					var action= ticketStall.ID > 0 ? ActionType.Edit : ActionType.Add;
					string oldState= null;
					if(ticketStall.ID > 0)
					{
						// For an existing stall the stored version is loaded through Load so the
						// log can hold what it was before the edit.
						var oldValue= Load(connection, ticketStall.ID);
						oldState= GetState(oldValue);
					}

					// The store returns the ID, which for an add replaces 0 so the log entry and
					// the caller see the new key.
					ticketStall.ID= _data.Save(connection, ticketStall);

					//Аудит
					_commonData.WriteLog(connection, "TicketStall", action, ticketStall.ID.ToString(), login, null, oldState);
				}
			}
            else
				throw new Exception(results.First().ErrorMessage);
		}

		//загрузка киоска из ридера
		private static TicketStall CreateEntity(IDataReader reader)
		{
			return new TicketStall{
                        ID = reader.GetValue<int>("ID"),
						TicketStallTypeID= reader.GetValue<int>("TicketStallTypeID"),
						Description= reader.GetValue<string>("Description")
			};	
		}

		//удаляем вычесляемые свойства для аудита
		public static string GetState(TicketStall ticketStall)
		{
			var serializer= new JavaScriptSerializer();
			var result= serializer.Serialize(ticketStall);
			// Drops IdleTime and Status, which are computed from activity and not stored; for
			// instance a fragment ,"Status":1 is removed, as the serializer writes enums as
			// numbers.
			var regex= new Regex("(,[\"]IdleTime[\"]:[{].+[\"]TotalSeconds[\"]:\\d+[}]|(,[\"]Status[\"]:\\d+))");
			result= regex.Replace(result, "");
			return result;
		}
	}
}
