/*
 * Ticket stall record and the ticket stall action lookup, which has a Guid key and a name.
 * OldState is hidden from JavaScriptSerializer output.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
	public class TicketStall
	{
	    public const String EntityName = "TicketStall";

		public Int32 ID { get; set; }

		/// <summary>
		/// Range(1, …) makes the default 0 fail, so a stall type must be chosen.
		/// </summary>
		[Range(1, Int32.MaxValue, ErrorMessage = "Вы должны указать тип киосков")]
		public Int32 TicketStallTypeID { get; set; }

		public String TicketStallTypeName { get; set; }

		/// <summary>
		/// Both null and empty descriptions fail validation.
		/// </summary>
		[Required(AllowEmptyStrings = false, ErrorMessage = "Вы должны указать описание киоска"), Display(Name = "Описание киоска")]
		public String Description { get; set; }

		public TicketStallStatus Status { get; set; }

		public TimeSpan IdleTime { get; set; }
		
		[ScriptIgnore]
		public String OldState { get; set; }
	}

	public class TicketStallAction
	{
		public Guid SystemID { get; set; }

		public String Name { get; set; }
	}
}
