/*
 * Lookup row for a service route type: id and name.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
	public class ServiceRouteType
	{
		public Int32 Id { get; set; }
		public String Name { get; set; }
	}
}
