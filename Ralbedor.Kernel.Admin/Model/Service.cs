/*
 * Services offered through ticket stalls, together with the window-group route steps that belong
 * to them. Each Service ties together a stall action, an optional sub-action, a window group, a
 * place, a queue and a route type. Its ID fields use Range(1, …), so the default 0 counts as not
 * chosen. The name field beside each ID carries display text only, and OldState is hidden from
 * JavaScriptSerializer output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class Service
    {
	    public const String EntityName = "Service";

        public Int32 ID { get; set; }

        /// <summary>
        /// Required never fails on a non-nullable Guid, so Guid.Empty passes validation.
        /// </summary>
        [Required(ErrorMessage = "Должно быть установлено системное действие киоска"), Display(Name = "Системное действие киоска", Order = 2)]
        public Guid TicketStallActionID { get; set; }
        
        [Display(Name = "Системное действие киоска")]
        public String TicketStallActionName { get; set; }

        /// <summary>
        /// Nullable, so a service may have no sub-action.
        /// </summary>
        [Display(Name = "Вложенное системное действие киоска", Order = 3)]
        public Guid? SubTicketStallActionID { get; set; }

        [Display(Name = "Вложенное системное действие киоска")]
        public String SubTicketStallActionName { get; set; }

        [Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать группу окон"), Required(ErrorMessage = "Вы должны выбрать группу окон"), Display(Name = "Группа окон", Order = 4)]
        public Int32 WindowGroupID { get; set; }

        [Display(Name = "Назначить на группу окон")]
        public String WindowGroupName { get; set; }

        [Required(ErrorMessage = "Вы должны выбрать местоположение"), Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать местоположение"), Display(Name = "Местоположение", Order = 5)]
        public Int32 PlaceID { get; set; }

        [Display(Name = "Местоположение")]
        public String PlaceName { get; set; }

        [Display(Name = "Для действия необходимо сканирование")]
        public Boolean IsRequireScan { get; set; }

        /// <summary>
        /// Null and empty names fail, and so do names over 128 characters.
        /// </summary>
        [Display(Name = "Наименование", Order = 1), Required(AllowEmptyStrings = false, ErrorMessage = "У услуги должно быть наименование"), MaxLength(128, ErrorMessage = "Наименование не должно превышать 128 символов")]
        public String ServiceName { get; set; }

        [Display(Name = "Очередь", Order = 6), Required(ErrorMessage = "Вы должны выбрать очередь"), Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать очередь")]
        public Int32 QueueID { get; set; }

        [Display(Name = "Очередь")]
        public String QueueName { get; set; }

        /// <summary>
        /// As with the other IDs, the default 0 fails Range, so a route type must be picked.
        /// </summary>
        [Required(ErrorMessage = "Вы должны выбрать тип маршрутизации"), Display(Name = "Тип маршрутизации", Order = 7), Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать тип маршрутизации")]
        public Int32 ServiceRouteTypeId { get; set; }

        [Display(Name = "Тип маршрутизации")]
        public String ServiceRouteTypeName { get; set; }

        [Display(Name = "Услуга активна", Order = 8)]
        public Boolean IsActive { get; set; }

        /// <summary>
        /// Required cannot fail on an Int32, so an unset delay is just 0.
        /// </summary>
        [Display(Name = "Время задержки отображения талона в очереди", Order = 9), Required(ErrorMessage = "Необходимо указать время задержки отображения талона")]
        public Int32 TravelTime { get; set; }
        
        /// <summary>
        /// Route has no initializer, so it stays null until assigned, unlike
        /// TicketStallType.Services.
        /// </summary>
        [Display(Name = "Маршрут", Order = 10)]
        public List<ServiceRouteItem> Route { get; set; }

        [ScriptIgnore]
        public String OldState { get; set; }
    }

    /// <summary>
    /// One route step of a service, leading from one window group to another; both group ids must
    /// be at least 1.
    /// </summary>
    public class ServiceRouteItem
    {
        public Int32 ServiceId { get; set; }

        [Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать начальную группу окон")]
        public Int32 FromWindowGroupId { get; set; }

        [Display(Name = "Начальная группа окон")]
        public String FromWindowGroupName { get; set; }

        [Range(1, Int32.MaxValue, ErrorMessage = "Вы должны выбрать конечную группу окон")]
        public Int32 ToWindowGroupId { get; set; }

        [Display(Name = "Конечная группа окон")]
        public String ToWindowGroupName { get; set; }
    }
}
