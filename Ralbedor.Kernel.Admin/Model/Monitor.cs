/*
 * Display board settings, validated with DataAnnotations; OldState is excluded from
 * JavaScriptSerializer output by ScriptIgnore.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class Monitor
    {
	    public const String EntityName = "Monitor";

        /// <summary>
        /// The key is a string, entered as an identifier or a MAC address, and it must be present.
        /// </summary>
        [Required(ErrorMessage = "Должен быть установлен идентификатор табло"), Display(Name = "Идентификатор или MAC адрес")]
        public String ID { get; set; }

        public Int32 UID { get; set; }

        /// <summary>
        /// Range starts at 0 here, so the default 0 passes. SectorID and MonitorTypeID start at 1
        /// and reject an unset 0.
        /// </summary>
        [Range(0, Int32.MaxValue, ErrorMessage = "Вы должны выбрать режим получения данных для табло")]
        public Int32 QueueModeID { get; set; }

        [Display(Name = "Режим выборки данных")]
        public String QueueModeName { get; set; }

        [Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать сектор")]
        public Int32 SectorID { get; set; }

        [Display(Name = "Сектор")]
        public String SectorFullName { get; set; }  

        /// <summary>
        /// Both window fields are nullable, so a monitor need not be tied to a window.
        /// </summary>
        public Int32? WindowID { get; set; }

        public Int32? WindowNumber { get; set; }

        [Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать тип отображения табло")]
        public Int32 MonitorTypeID { get; set; }

        [Display(Name = "Тип отображения")]
        public String MonitorTypeName { get; set; }

        public TimeSpan IdleTime { get; set; }

        public MonitorStatus Status { get; set; }

        [Display(Name = "IP адрес")]
        public String IP { get; set; }

        [Display(Name = "Номер порта")]
        public Int32? Port { get; set; }

        [Display(Name = "Звук")]
        public Boolean Speak { get; set; }

        public String PlaceName { get; set; }

        public Boolean ShowInFailureList { get; set; }

        [ScriptIgnore]
        public String OldState { get; set; }
    }
}
