using System;
using System.Collections.Generic;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
	/// <summary>
	/// Контроллер обработки справочника действий выполняемых для киоска
	/// </summary>
	public class TicketStallActionController
	{
		private readonly TicketStallActionData _data;

		public TicketStallActionController()
		{
			_data= new TicketStallActionData();
		}

		/// <summary>
		/// Получение списка действий выполняемых для киоска
		/// </summary>
		/// <returns>Возвращает список действий выполняемых для киоска</returns>
		public List<TicketStallAction> GetList(IStoreConnectionType connectionType)
		{
			// An empty list, never null, is returned when no rows come back.
			var result= new List<TicketStallAction>();

			// Nested using blocks dispose in reverse order, so the reader closes before the
			// connection it reads from, which stays open for the whole loop.
			using(var connection= connectionType.CreateConnection())
			using(var reader= _data.GetList(connection))
			{
				while(reader.Read())
				{
					var action= new TicketStallAction
					{
						SystemID= reader.GetValue<Guid>("SystemID"),
						Name= reader.GetValue<string>("Name"),
					};

					result.Add(action);
				}
			}

			return result;
		}
	}
}
