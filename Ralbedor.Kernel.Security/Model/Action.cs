/*
 * Model of one action on a security item, with validation messages for name and code and the roles
 * that are allowed the action.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ralbedor.Kernel.Security.Model
{
    /// <summary>
    /// Действие над объектом безопасности и роли, которым оно разрешено
    /// </summary>
    public class Action
    {
        public int Id { get; set; }
        public int SecurityItemId { get; set; }
        [Required(ErrorMessage = "Должно быть задано название действия")]
        public string Name { get; set; }
        [Required(ErrorMessage = "Должен быть задан код действия")]
        public string Code { get; set; }
        public string SecurityItemName { get; set; }
        /// <summary>
        /// Starts as an empty list, so code can add to it without a null check.
        /// </summary>
        public List<Role> Roles { get; set; } = new List<Role>();
    }
}
