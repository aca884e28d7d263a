/*
 * Lookup row for a monitor queue mode: numeric id, system name and description.
 */
namespace Ralbedor.Kernel.Admin.Model
{
	public class MonitorQueueMode
	{
		public int ID { get; set; }

		public string SystemName { get; set; }

		public string Description { get; set; }
	}
}
