/*
 * Model of a module's security item; Name and Code carry Required validation messages that are
 * shown to the user.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralbedor.Kernel.Security.Model
{
    /// <summary>
    /// Объект безопасности модуля
    /// </summary>
    public class SecurityItem
    {
        public int Id { get; set; }
        public int ModuleId { get; set; }
        [Required(ErrorMessage = "Должно быть задано название объекта безопасности")]
        public string Name { get; set; }
        [Required(ErrorMessage = "Должен быть задан код объекта безопасности")]
        public string Code { get; set; }
    }
}
