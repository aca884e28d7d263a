using System.Collections.Generic;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Administrator.WebApp.Models
{
    /// <summary>
    /// Модель атрибутов типа табло для местоположения
    /// </summary>
    public class MonitorTypeViewModel
    {
        public int MonitorTypeId { get; set; }

        public int PlaceId { get; set; }

        /// <summary>
        /// Attributes of the MonitorTypeId type for the PlaceId location.
        /// </summary>
        public List<MonitorTypeAttribute> Attributes { get; set; }
    }
}
