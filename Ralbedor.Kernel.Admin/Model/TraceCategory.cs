/*
 * Lookup row for a trace category: numeric id and name.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
	public class TraceCategory
	{
		public Int32 ID { get; set; }

		public String Name { get; set; }
	}
}
