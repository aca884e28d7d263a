/*
 * Reads and clears trace records and lists trace categories from the store. GetList passes its
 * filters to TraceData unchanged and maps each row to a TraceItem. GetCategoryList puts a leading
 * entry with ID 0 before the stored categories.
 */
using System;
using System.Collections.Generic;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
	public class TraceController
	{
		private readonly TraceData _data;

		public TraceController()
		{
			_data= new TraceData();
		}

		/// <summary>
		/// Очистка таблицы трейса
		/// </summary>
		public void Clear(IStoreConnectionType connectionType)
		{
			// The connection lives only for the clear call.
			using(var connection= connectionType.CreateConnection())
				_data.Clear(connection);
		}

		/// <summary>
		/// The category, the ID range, the text pattern and the count go to the store unchanged;
		/// how they filter is decided there.
		/// </summary>
		public List<TraceItem> GetList(IStoreConnectionType connectionType, int categoryID, int startID, int? endID, string stringPattern, int count)
		{
			var result= new List<TraceItem>();
			using(var connection= connectionType.CreateConnection())
			using(var reader= _data.GetList(connection, categoryID, startID, endID, stringPattern, count))
			{
				while(reader.Read())
				{
					var traceItem= new TraceItem
					{
					   ID= reader.GetValue<int>("ID"),
					   Source= reader.GetValue<string>("SourceName"),
					   CategoryName= reader.GetValue<string>("CategoryName"),
					   MethodName= reader.GetValue<string>("MethodName"),
					   CreateDate= reader.GetValue<System.DateTime>("CreateDate"),
					   ThreadID= reader.GetValue<int>("ThreadID"),
					   Message= reader.GetValue<string>("Message"),
					};
					result.Add(traceItem);
				}
			}
			return result;
		}
		
		public List<TraceCategory> GetCategoryList(IStoreConnectionType connectionType)
		{
			var result= new List<TraceCategory>();
			using(var connection= connectionType.CreateConnection())
			using(var reader= _data.GetCategoryList(connection))
			{
				while(reader.Read())
				{
					var traceCategory= new TraceCategory
					{
					   ID= reader.GetValue<int>("ID"),
					   Name= reader.GetValue<string>("CategoryName"),
					};
					result.Add(traceCategory);
				}
			}
			
			// Inserted at index 0 after the store rows so it heads the list; its label means all
			// categories.
			result.Insert(0, new TraceCategory{ID= 0, Name= "Все категории"});
			return result;
		}
	}
}
