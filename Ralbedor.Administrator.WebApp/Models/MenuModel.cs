using System.Collections.Generic;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Administrator.WebApp.Models
{
    /// <summary>
    /// Модель меню: пункты, доступные пользователю, и префикс их адресов
    /// </summary>
    public class MenuModel
    {
        /// <summary>
        /// Prefix for the addresses of the menu items.
        /// </summary>
        public string MenuItemsPrefix { get; set; }

        public List<MenuItem> MenuItems { get; set; }
    }
}
