/*
 * Named session with a required work time and a time delta, both held as TimeSpan.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
	public class Session
	{
		public Int32 ID { get; set; }

		public String Name { get; set; }

		public TimeSpan RequireWorkTime { get; set; }

		public TimeSpan TimeDelta { get; set; }
	}
}
