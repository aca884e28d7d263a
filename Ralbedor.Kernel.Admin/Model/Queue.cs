/*
 * Queue settings validated with DataAnnotations. QueueData.Save sends the id, name, prefix, start
 * and end values and reset time to the database.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class Queue
    {
	    public const String EntityName = "Queue";

        public Int32? ID { get; set; }

        [Display(Name = "Наименование"), Required(AllowEmptyStrings = false, ErrorMessage = "У очереди должно быть наименование")]
        public String QueueName { get; set; }

        /// <summary>
        /// MaxLength(1) only limits length: a null or empty prefix passes, while "AB" fails.
        /// </summary>
        [DisplayName("Префикс для очереди"), MaxLength(1, ErrorMessage = "Префикс должен состоять из одной буквы")]
        public String QueuePrefix { get; set; }

        [DisplayName("Стартовое значение")]
        public Int32 StartValue { get; set; }

        [DisplayName("Заключительное значение")]
        public Int32 EndValue { get; set; }

        public DateTime NextResetTime { get; set; }

        /// <summary>
        /// Kept out of JavaScriptSerializer output, like OldState.
        /// </summary>
        [ScriptIgnore]
        public Boolean CanRemove { get; set; }

        [ScriptIgnore]
        public String OldState { get; set; }
    }
}
