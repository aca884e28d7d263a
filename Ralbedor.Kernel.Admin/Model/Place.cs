/*
 * Location record with validation for its name, people limit, sort order and security role.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
	public class Place
	{
	    public const String EntityName = "Place";

		public Int32? ID { get; set; }

		[Display(Name = "Наименование")]
		[MaxLength(50, ErrorMessage = "Наименование не должно быть длиннее 50 символов."),
         Required(AllowEmptyStrings = false, ErrorMessage = "Наименование должно быть заполнено.")]
		public String Name { get; set; }

		/// <summary>
		/// Range ignores null, so an empty limit is allowed. A limit of 0 is also allowed; only
		/// negative values fail.
		/// </summary>
		[Display(Name = "Лимит")]
		[Range(0, Int32.MaxValue, ErrorMessage = "Значение не должно быть отрицательным!")]
		public Int32? MaxPeople { get; set; }

		/// <summary>
		/// Required cannot fail on a non-nullable Int32, so an unset order simply stays 0.
		/// </summary>
		[Display(Name = "Порядок сортировки")]
		[Required(ErrorMessage = "Должен быть указан порядок сортировки.")]
		public Int32 Order { get; set; }

		/// <summary>
		/// Both null and empty roles fail, and so do roles over 50 characters.
		/// </summary>
		[Display(Name = "Роль в системе безопасности")]
		[Required(AllowEmptyStrings = false, ErrorMessage = "У местоположения должна быть установлена роль в системе безопасности"),
		MaxLength(50, ErrorMessage = "Название роли в системе безопасности не может быть больше 50 символов")]
		public String SecurityRole { get; set; }
		
		[ScriptIgnore]
		public String OldState { get; set; }
	}
}
