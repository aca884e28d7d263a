/*
 * Infomats, infomat groups and infomat actions, validated through DataAnnotations. Each editable
 * class also carries an OldState string that ScriptIgnore keeps out of JavaScriptSerializer
 * output.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class Infomat
    {
	    public const String EntityName = "Infomat";

        public Int32 ID { get; set; }

        /// <summary>
        /// Required never fails on a non-nullable Int32, so Range(1, …) does the real check: the
        /// default 0, meaning no group chosen, is rejected.
        /// </summary>
        [Required(ErrorMessage = "Вы должны выбрать группу инфоматов"), Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать группу инфоматов"), Display(Name = "Группа инфоматов")]
        public Int32 InfomatGroupID { get; set; }

        [Display(Name = "Группа инфоматов")]
        public String InfomatGroupName { get; set; }

        [MaxLength(256, ErrorMessage = "Название не может превышать 256 символов"), Display(Name = "Название")]
        public String Name { get; set; }

        public TimeSpan? IdleTime { get; set; }

        public InfomatStatus Status { get; set; }

        public Int32? CoordinateX { get; set; }

        public Int32? CoordinateY { get; set; }

        public Int32? Floor { get; set; }

        [ScriptIgnore]
        public String OldState { get; set; }
    }

    /// <summary>
    /// An infomat action, identified by a Guid key and carrying a display name.
    /// </summary>
    public class InfomatAction
    {
        public Guid ID { get; set; }

        public String Name { get; set; }
    }

    public class InfomatGroup
    {
		public const String EntityName = "InfomatGroup";

        public Int32 ID { get; set; }

        /// <summary>
        /// AllowEmptyStrings = false makes both null and empty names fail, and names longer than
        /// 256 characters fail too.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Вы должны указать название группы инфоматов"), MaxLength(256, ErrorMessage = "Название не может превышать 256 символов"), Display(Name = "Название групы")]
        public String Name { get; set; }

        [Display(Name = "Местоположение")]
        public Int32 PlaceID { get; set; }

        [Display(Name = "Местоположение")]
        public String PlaceName { get; set; }

        [ScriptIgnore]
        public String OldState { get; set; }
    }
}
