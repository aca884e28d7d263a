/*
 * Model of a module role, together with its module name for display.
 */
using System.Collections.Generic;

namespace Ralbedor.Kernel.Security.Model
{
    /// <summary>
    /// Роль модуля
    /// </summary>
    public class Role
    {
        public int Id { get; set; }
        public int ModuleId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string ModuleName { get; set; }
        /// <summary>
        /// Unlike the other list properties in this model, Actions starts as null until it is
        /// assigned.
        /// </summary>
        public List<Action> Actions { get; set; }
    }
}
