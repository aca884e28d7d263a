/*
 * A history filter with a kind, a day count, a start and an optional end.
 */
using System;
using System.Web;

namespace Ralbedor.Administrator.WebApp.Models
{
    public class HistoryFilterModel
    {
        public FilterKind Kind { get; set; }
        public int Days { get; set; }
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }
    }
}
