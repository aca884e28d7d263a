/*
 * Model of a system user, with password state and assigned roles. Login is the only field marked
 * required for validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ralbedor.Kernel.Security.Model
{
    /// <summary>
    /// Пользователь системы
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        [Required(ErrorMessage = "Должна быть задана учётная запись")]
        public string Login { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        /// <summary>
        /// Holds plain text until UserData.Save hashes it; when left null or empty, Save sends a
        /// null password parameter instead.
        /// </summary>
        public string Password { get; set; }
        public string OldPassword { get; set; }
        public DateTime PasswordLastChanged { get; set; }
        public int? PasswordPeriod { get; set; }
        public bool PasswordNeedReset { get; set; }
        public bool IsActive { get; set; }
        public List<Role> Roles { get; set; } = new List<Role>();
    }
}
