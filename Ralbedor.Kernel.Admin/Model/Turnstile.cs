/*
 * Describes one turnstile for the admin model, with DataAnnotations rules on its fields and
 * Display names for them. It carries both an integer Uid and a string ID whose length must be 12
 * or 13 characters, with null, empty and blank values rejected. The group and monitor references
 * sit beside display-only text such as TurnstileGroupName and Status. OldState is marked
 * ScriptIgnore, so JavaScriptSerializer leaves it out of JSON.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class Turnstile
    {

        public Turnstile()
        {

        }

        public const string EntityName = "Turnstile";

        public int Uid { get; set; }

        /// <summary>
        /// Идентификатор турникета
        /// </summary>
        [Display(Name = "Идентификатор турникета")]
        [Required(
            AllowEmptyStrings = false,
            ErrorMessage = "Должен быть задан идентификатор турникета")]
        [MinLength(
            12,
            ErrorMessage = "Идентификатор турникета не может быть меньше 12 сиволов"
            )]
        [MaxLength(
            13,
            ErrorMessage = "Идентификатор турникета не может превышать 13 символов")]
        public String ID { get; set; }

        [Display(Name = "Название турникета")]
        [MaxLength(
            256,
            ErrorMessage = "Название не может превышать 256 символов")]
        public String Name { get; set; }

        /// <summary>
        /// An unset group stays 0, which the lower bound of 1 rejects with the group-required
        /// message.
        /// </summary>
        [Range(
            1,
            int.MaxValue,
            ErrorMessage = "Вы должны задать группу турникетов")]
        public int TurnstileGroupID { get; set; }

        [Display(Name = "Группа турникетов")]
        public String TurnstileGroupName { get; set; }

        /// <summary>
        /// Required with AllowEmptyStrings false rejects null, empty and whitespace-only values; at
        /// most 20 characters.
        /// </summary>
        [Display(Name = "Идентификатор табло турникета")]
        [Required(
            AllowEmptyStrings=false,
            ErrorMessage="Должен быть задан идентификатор табло")]
        [MaxLength(
            20,
            ErrorMessage = "Идентификатор табло не может превышать 20 символов")]
        public String MonitorID { get; set; }

        [Display(Name = "IP адрес")]
        public String IP { get; set; }

        [Display(Name = "Номер порта")]
        public Int32? Port { get; set; }

        public TimeSpan? MonitorIdleTime { get; set; }

        public TunrstileMonitorStatus MonitorStatus { get; set; }

        public int StatusId { get; set; }

        public Boolean ShowInFailureList { get; set; }

        [Display(Name="Статус турникета")]
        public String Status { get; set; }

        [ScriptIgnore]
        public String OldState { get; set; }
    }

    /// <summary>
    /// Work and Available are both 1; DontWork and Inactive are both 2.
    /// </summary>
    public enum TunrstileMonitorStatus : int
    {
        Work = 1,
        DontWork,
        Available = Work,
        Inactive = DontWork
    }
}
