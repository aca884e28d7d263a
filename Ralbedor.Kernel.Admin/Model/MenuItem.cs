/*
 * One menu entry: id, optional parent id, URL, display name, tooltip, sort order and a permissions
 * string.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
	public class MenuItem
	{
		public Int32 Id { get; set; }
        public Int32? ParentId { get; set; }
		public String Url { get; set; }
		public String Name { get; set; }
		public String Tooltip { get; set; }
		public Int32 Order { get; set; }
		public String Permissions { get; set; }
	}
}
