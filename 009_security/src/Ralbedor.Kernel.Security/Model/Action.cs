using System.Collections.Generic;

namespace Ralbedor.Kernel.Security.Model
{
    /// <summary>
    /// Действие над объектом безопасности и роли, которым оно разрешено
    /// </summary>
    public class Action
    {
        public int Id { get; set; }
        public int SecurityItemId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string SecurityItemName { get; set; }
        public List<Role> Roles { get; set; } = new List<Role>();
    }
}
