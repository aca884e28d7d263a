/*
 * Carries one entity's change history to the page: the entity name, the filter that selected the
 * rows, and the rows themselves.
 */
using System.Collections.Generic;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Administrator.WebApp.Models
{
    /// <summary>
    /// Модель страницы истории изменений сущности
    /// </summary>
    public class HistoryViewModel
    {
        public string EntityName { get; set; }

        public HistoryFilterModel Filter { get; set; }

        public List<EntityHistoryItem> Items { get; set; }
    }
}
