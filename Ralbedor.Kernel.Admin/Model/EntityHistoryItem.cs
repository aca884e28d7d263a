/*
 * One history record: which entity, by name and string id, had which action, by which login and
 * when, plus the entity's state as text.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
    public class EntityHistoryItem
    {
        public Int32 Id { get; set; }
        public String EntityName { get; set; }
        public ActionType ActionType { get; set; }
        public String EntityId { get; set; }
        public String Login { get; set; }
        public DateTime ActionDate { get; set; }
        public String EntityState { get; set; }
    }

}
