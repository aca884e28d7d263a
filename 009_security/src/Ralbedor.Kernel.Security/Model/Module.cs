using System.Collections.Generic;

namespace Ralbedor.Kernel.Security.Model
{
    /// <summary>
    /// Модуль системы со своими ролями, объектами безопасности и действиями
    /// </summary>
    public class Module
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public List<Role> Roles { get; set; } = new List<Role>();
        public List<Action> Actions { get; set; } = new List<Action>();
        public List<SecurityItem> SecurityItems { get; set; } = new List<SecurityItem>();
    }
}
