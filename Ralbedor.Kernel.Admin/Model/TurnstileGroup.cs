/*
 * Describes a turnstile group that links a From place to a To place and optionally to a window
 * group, with validation on the name and both place IDs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class TurnstileGroup
    {
        public const string EntityName = "TurnstileGroup";

        public int ID { get; set; }

        [Display(Name = "Наименование", Order = 1)]
        [Required(
            AllowEmptyStrings = false, 
            ErrorMessage = "Должно быть заполнено наименование.")]
        [MaxLength(
            126,
            ErrorMessage="Наименование не должно быть длиннее 126 символов.")]
        public String Name { get; set; } 

        /// <summary>
        /// An unset place stays 0, which the Range lower bound of 1 rejects; ToPlaceID below
        /// follows the same rule.
        /// </summary>
        [Display(Name="Из местоположения", Order=2)]
        [Range(
            1,
            int.MaxValue,
            ErrorMessage="Вы должны выбрать местоположение \"Откуда\"")]
        [Required(ErrorMessage = "Вы должны выбрать местоположение \"Откуда\"")]
        public Int32 FromPlaceID { get; set; }

        /// <summary>
        /// Display-only text carried beside FromPlaceID; it has no validation rules.
        /// </summary>
        [Display(Name="Из местоположения", Order=2)]
        public String FromPlaceName { get; set; }

        [Display(Name = "В местоположение", Order = 3)]
        [Required(ErrorMessage = "Вы должны выбрать местоположение \"Куда\"")]
        [Range(
            1,
            int.MaxValue,
            ErrorMessage="Вы должны выбрать местоположение \"Куда\"")]
        public Int32 ToPlaceID { get; set; }

        [Display(Name = "В местоположение", Order = 3)]
        public String ToPlaceName { get; set; }

        /// <summary>
        /// Nullable, so a group may have no window group.
        /// </summary>
        public Int32? WindowGroupID { get; set; }

        public String WindowGroupName { get; set; }

        /// <summary>
        /// Left out of JavaScriptSerializer output by ScriptIgnore.
        /// </summary>
        [ScriptIgnore]
        public String OldState { get; set; }
    }
}
