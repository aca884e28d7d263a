/*
 * Sector record whose Display Order numbers its fields 1 to 4, with PlaceID and PlaceName both at
 * 4.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
	public class Sector
	{
	    public const String EntityName = "Sector";

		public Int32? ID { get; set; }

		[Display(Name = "Полное наименование", Order = 1)]
		public String FullName { get; set; }

		[Display(Name = "Префикс", Order = 2)]
		public String FirstName { get; set; }

		[Display(Name = "Обозначение сектора", Order = 3)]
		public String LastName { get; set; }

		/// <summary>
		/// Range(1, …) rejects the default 0, so a place must be chosen; Required alone would not
		/// catch an unset Int32.
		/// </summary>
		[Required(ErrorMessage = "Вы должны выбрать местоположение"), Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать местоположение"), Display(Name = "Местоположение", Order = 4)]
		public Int32 PlaceID { get; set; }

		[Display(Name = "Местоположение", Order = 4)]
		public String PlaceName { get; set; }
		
		[ScriptIgnore]
		public String OldState { get; set; }
	}
}
