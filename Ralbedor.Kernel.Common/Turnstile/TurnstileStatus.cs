using System.ComponentModel.DataAnnotations;

namespace Ralbedor.Kernel.Common.Turnstile
{
    /// <summary>
    /// Values start at 1, so an unset status of 0 matches no member; the Display names are the
    /// user-facing texts.
    /// </summary>
    public enum TurnstileStatus
    {
        /// <summary>
        ///Рабочее состояние — открыт всегда
        /// </summary>
        [Display(Name = "Всегда открыт")]
        Open = 1,

        /// <summary>
        ///Рабочее состояние — закрыт всегда
        /// </summary>
        [Display(Name = "Всегда закрыт")]
        Close = 2,

        /// <summary>
        ///Рабочее состояние — стандарт.
        /// </summary>
        [Display(Name = "Работает в штатном режиме")]
        Normal = 3,

        /// <summary>
        ///Рабочее состояние — не работает.
        /// </summary>
        [Display(Name = "Не работает")]
        Dead = 4
    }
}
