/*
 * Model of a system module with required name and code, plus the roles, actions and security items
 * that belong to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ralbedor.Kernel.Security.Model
{
    /// <summary>
    /// Модуль системы со своими ролями, объектами безопасности и действиями
    /// </summary>
    public class Module
    {
        public int Id { get; set; }
        [Required(ErrorMessage = "Должно быть задано название модуля")]
        public string Name { get; set; }
        [Required(ErrorMessage = "Должен быть задан код модуля")]
        public string Code { get; set; }
        /// <summary>
        /// All three collections are initialised empty, so a new Module can be filled without null
        /// checks.
        /// </summary>
        public List<Role> Roles { get; set; } = new List<Role>();
        public List<Action> Actions { get; set; } = new List<Action>();
        public List<SecurityItem> SecurityItems { get; set; } = new List<SecurityItem>();
    }
}
