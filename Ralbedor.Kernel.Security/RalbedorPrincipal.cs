/*
 * Principal built from a user's login, name parts, role list and permission list. Roles are
 * answered by an exact match against that list.
 */
using System.Collections.Generic;
using System.Security.Principal;

namespace Ralbedor.Kernel.Security
{
    /// <summary>
    /// Пользователь, вошедший через модуль аутентификации Ralbedor, с его ролями и полномочиями
    /// </summary>
    public class RalbedorPrincipal : IPrincipal
    {
        private readonly List<string> _roles;

        public RalbedorPrincipal(string login, string firstName, string lastName, string middleName, List<string> roles, List<string> permissions)
        {
            // GenericIdentity throws for a null login, and for an empty login it reports
            // IsAuthenticated as false.
            Identity = new GenericIdentity(login, "Ralbedor");
            FirstName = firstName;
            LastName = lastName;
            MiddleName = middleName;
            // The list is stored as a reference, not copied, so later changes by the caller show
            // up in IsInRole. A null list makes IsInRole throw.
            _roles = roles;
            Permissions = permissions;
        }

        public IIdentity Identity { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string MiddleName { get; private set; }

        /// <summary>
        /// Полномочия вида "Объект:Действие"
        /// </summary>
        public List<string> Permissions { get; private set; }

        public bool IsInRole(string role)
        {
            // List.Contains compares strings ordinally, so role names are case-sensitive.
            return _roles.Contains(role);
        }
    }
}
