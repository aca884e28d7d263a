/*
 * Ticket stall type with its display timings, its view and the ordered list of services it shows,
 * validated through DataAnnotations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class TicketStallType
    {
	    public const String EntityName = "TicketStallType";

        public TicketStallType() 
        {
            // Starts Services as an empty list, so items can be added without a null check. A
            // later assignment can still set it to null.
            Services = new List<TicketStallService>();
        }

        public Int32 ID { get; set; }

        [Display(Name = "Описание"), Required(AllowEmptyStrings = false, ErrorMessage = "У группы киосков должно быть описание")]
        public String Name { get; set; }
        
        /// <summary>
        /// Only values from 5 to 30 seconds pass, so the default 0 fails and the value must be set.
        /// </summary>
        [Display(Name = "Время отображения сообщений (сек)"), Range(5, 30, ErrorMessage = "Диапазон времени отображения сообщений должен быть в пределах от 5 до 30 секунд")]
        public Int32 WindowCloseTimeout { get; set; }

        [Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать Тип отображения"), Required(ErrorMessage = "Вы должны выбрать тип отображения"), Display(Name = "Тип отображения")]
        public Int32 TicketStallViewID { get; set; }

        public String TicketStallViewName { get; set; }

        /// <summary>
        /// Must be at least 1 second, so the default 0 fails.
        /// </summary>
        [Range(1, Int32.MaxValue, ErrorMessage = "Необходимо задать время до возврата на стартовый экран"), Display(Name = "Время до возврата на стартовый экран (сек)")]
        public Int32 IdleTimeout { get; set; }

        [Display(Name = "Список услуг")]
        public List<TicketStallService> Services { get; set; }
		
		[ScriptIgnore]
		public String OldState { get; set; }
    }

	public class TicketStallService
	{
		public Int32 ServiceID { get; set; }

		[Display(Name = "Услуга")]
		public String Name { get; set; }

		/// <summary>
		/// Sort position of the service within its stall type.
		/// </summary>
		[Display(Name = "Порядок отображения")]
		public Int32 Order { get; set; }
	}
}
