/*
 * Defines a window group and how it queues tickets, with validated limits on idle, waiting and
 * processing time, on returns to the queue and on hold-over blocking. Queue type is an enum whose
 * members carry Display names, and the group links to a place and to a work-shift group by ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
	/// <summary>
	/// Only values 1 and 2 exist, matching the Range(1, 2) check on QueueType, so a default 0 fails
	/// validation.
	/// </summary>
	public enum WindowGroupQueueType : int
	{
		[Display(Name = "Назначение на сектор")]
		Sector = 1,
		[Display(Name = "Назначение на окно")]
		Window = 2
	}

    public class WindowGroup
    {
        public const string EntityName = "WindowGroup";

        public int ID { get; set; }

        [Display(Name = "Наименование", Order=1)]
        [Required(
            AllowEmptyStrings=false,
            ErrorMessage="У группы окон должно быть наименование")]
        [MaxLength(
            50,
            ErrorMessage="Наименование не может быть больше 50 символов")]
        public String Name { get; set; }

        [Display(Name = "Местоположение", Order=2)]
        [Range(
            1,
            int.MaxValue,
            ErrorMessage="Вы должны указать местоположение")]
        [Required(ErrorMessage = "Вы должны указать местоположение")]
        public int PlaceID { get; set; }

        [Display(Name = "Местоположение", Order=2)]
        public String PlaceName { get; set; }

        /// <summary>
        /// Holds the free text labelled as the displayed caption; required, non-blank and at most
        /// 50 characters.
        /// </summary>
        [Display(Name = "Отображаемая надпись", Order=4)]
        [Required(
            AllowEmptyStrings=false,
            ErrorMessage="Должно быть заполнено поле \"Отображаемая надпись\".")]
        [MaxLength(
            50,
            ErrorMessage="Длина поля \"Отображаемая надпись\" не может быть больше 50 символов")]
        public String Type { get; set; }

        [Display(Name = "Роль в ОИБ", Order=5)]
        [MaxLength(
            50,
            ErrorMessage="Название роли в ОИБ не может быть больше 50 символов")]
        [Required(
            AllowEmptyStrings=false,
            ErrorMessage="У группы окон должна быть установлена роль в ОИБ")]
        public String SecurityRole { get; set; }

		[Display(Name="Тип очереди", Order=3)]
		[Range(1, 2, ErrorMessage = "Вы должны выбрать тип очереди")]
		public WindowGroupQueueType QueueType { get; set; }

		/// <summary>
		/// The three time limits are in seconds per their labels and must each be at least 1;
		/// HoldOverMinutes below counts minutes instead.
		/// </summary>
		[Display(Name="Максимальное время бездействия (сек)", Order=6)]
		[Range(1, Int32.MaxValue, ErrorMessage="Время бездействия должно быть больше 0")]
		public int MaxIdleTime { get; set; }

		[Display(Name = "Максимальное время ожидания (сек)", Order = 7)]
		[Range(1, Int32.MaxValue, ErrorMessage = "Время ожидания должно быть больше 0")]
		public int MaxWaitingTime { get; set; }

		[Display(Name = "Максимальное время обслуживания (сек)", Order = 8)]
		[Range(1, Int32.MaxValue, ErrorMessage = "Время обслуживания должно быть больше 0")]
		public int MaxProcessingTime { get; set; }

		/// <summary>
		/// Zero is allowed, so a group can permit no returns; 20 is the most.
		/// </summary>
		[Display(Name="Количество возвратов в очередь", Order=9)]
		[Range(0, 20, ErrorMessage = "Количество возвратов не может превышать 20 раз")]
		public int HoldOverCount { get; set; }

		/// <summary>
		/// Counted in minutes, from 1 up to 60.
		/// </summary>
		[Display(Name = "Время блокирования отложенного талона (мин)", Order = 10)]
		[Range(1, 60, ErrorMessage="Время блокирования должно быть не менее 1 и не более 60 минут")]
		public int HoldOverMinutes { get; set; }

		/// <summary>
		/// Range rejects the default 0; SessionName is only the matching display text.
		/// </summary>
		[Display(Name="Группа рабочих смен", Order=11)]
		[Range(1, Int32.MaxValue, ErrorMessage="Вы должны выбрать группу рабочих смен")]
		[Required(ErrorMessage = "Вы должны выбрать группу рабочих смен")]
        public int SessionID { get; set; }
        public String SessionName { get; set; }

		public String VoicePattern { get; set; }

        /// <summary>
        /// ScriptIgnore keeps this out of JavaScriptSerializer output.
        /// </summary>
        [ScriptIgnore]
        public String OldState { get; set; }
    }
}
