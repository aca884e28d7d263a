/*
 * Describes one service window: its number, window group, sector, display board address and
 * display mode, plus live fields such as current operator, login date, idle time, current ticket
 * number and state. Validation attributes guard the chosen IDs, and the Order values on Display
 * set field order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class Window
    {
        public const string EntityName = "Window";

        public int ID { get; set; }

        /// <summary>
        /// An unset group stays 0 and fails the lower bound of 1.
        /// </summary>
        [Range(
            1,
            int.MaxValue,
            ErrorMessage="Вы должны выбрать группу окон")]
        public int WindowGroupID { get; set; }

        [Display(Name="Номер", Order=1)]
        [Required(ErrorMessage = "Вы должны указать номер окна")]
        public int Number { get; set; }

        [Display(Name = "Сектор", Order = 2)]
        [Required(ErrorMessage = "Вы должны выбрать сектор")]
        [Range(
            1,
            int.MaxValue,
            ErrorMessage="Вы должны выбрать сектор")]
        public int SectorID { get; set; }

        [Display(Name = "Сектор")]
        public String SectorFullName { get; set; }

        [Display(Name = "Текущий оператор")]
        public String CurrentOperator { get; set; }

        [Display(Name = "Дата открытия окна")]
        public DateTime? LoginDate { get; set; }

        [Display(Name = "IP адрес табло", Order=3)]
        [MaxLength(
            15,
            ErrorMessage="Адрес не может быть длиннее 15 символов"
            )]
        public String IP { get; set; }

        [Display(Name = "Порт табло", Order=4)]
        public int? Port { get; set; }

        /// <summary>
        /// Nullable Guid, so a window may have no display provider; the name below is only display
        /// text.
        /// </summary>
        [Display(Name = "Провайдер отображения на табло",Order=5)]
        public Guid? WindowMonitorSystemID { get; set; }
        [Display(Name = "Провайдер отображения на табло")]
        public String WindowMonitorSystemName { get; set; }

        [Display(Name="Режим отображения на табло",Order=6)]
        [Required(ErrorMessage = "Вы должны выбрать режим отображения")]
        [Range(
            1,
            int.MaxValue,
            ErrorMessage="Вы должны выбрать режим отображения")]
        public Int32 WindowShowModeID { get; set; }

        [Display(Name = "Режим отображения на табло")]
        public String WindowShowModeName { get; set; }

        public TimeSpan? IdleTime { get; set; }

        public String CurrentTicketNumber { get; set; }

        public WindowState State { get; set; }


        [ScriptIgnore]
        public String OldState { get; set; }
    }

    /// <summary>
    /// Values run from Closed = 1 to OverdrawProcessing = 7, each Overdraw member directly
    /// following its plain counterpart.
    /// </summary>
    public enum WindowState : int
    {
        Closed = 1,
        Open,
        OverdrawOpen,
        Waiting,
        OverdrawWaiting,
        Processing,
        OverdrawProcessing
    }
}
