/*
 * Turns statistics enums into Russian display names and formats durations for the manager's pages.
 * Names come from arrays indexed by the enum's integer value, and any value past the end of an
 * array falls back to the enum's own name.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Kernel.Statistics.Model;

namespace Ralbedor.Manager.WebApp.Extensions
{
    /// <summary>
    /// Отображение показателей статистики на страницах менеджера
    /// </summary>
    public static class ManagerExtensions
    {
        /// <summary>
        /// The position of each name must match the numeric value of its PlaceWindowAction member.
        /// Inserting or reordering an entry here shifts every name that follows it.
        /// </summary>
        private static readonly string[] _actionNames = { "Открытие окна", "Закрытие окна", "Перерыв", "Возобновление работы", "Закрытие окна системой",
            "Вызов следующего", "Начало обслуживания", "Завершение обслуживания", "Отказ", "Вызов талона", "Отложен в очередь", "Отложен в окно",
            "Отказ менеджером", "Отложен в очередь менеджером", "Вызов отложенного" };

        private static readonly string[] _idleStatusNames = { "Ожидание", "Превышено ожидание", "Простой", "Превышен простой", "Обслуживание", "Превышено обслуживание" };

        /// <summary>
        /// Название действия в истории окна
        /// </summary>
        public static string GetName(this PlaceWindowAction action)
        {
            return (int)action < _actionNames.Length ? _actionNames[(int)action] : action.ToString();
        }

        /// <summary>
        /// Название состояния работы окна
        /// </summary>
        public static string GetName(this PlaceWindowIdleStatus status)
        {
            // A value at or beyond the array length, for example 6, is shown by its enum name
            // instead of a Russian label.
            return (int)status < _idleStatusNames.Length ? _idleStatusNames[(int)status] : status.ToString();
        }

        /// <summary>
        /// Время в виде ч:мм:сс (или мм:сс, если меньше часа)
        /// </summary>
        public static IHtmlString GetTimeForManager(this TimeSpan time)
        {
            // TotalHours is used rather than Hours, so days are folded into the hour count. For
            // example, 1 h 5 min 3 s gives "1:05:03", 26 h gives "26:00:00", and 59 min 7 s gives
            // "59:07". Fractions of a second are dropped.
            return MvcHtmlString.Create(time.TotalHours >= 1d
                ? string.Format("{0}:{1:00}:{2:00}", Math.Floor(time.TotalHours), time.Minutes, time.Seconds)
                : string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds));
        }
    }
}
