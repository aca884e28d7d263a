/*
 * Passes ticket routing changes to TicketRouteData. Each call opens its own store connection from
 * the supplied connection type and disposes it before returning. Single-ticket updates (sector,
 * window, clearing both, completion mode) run without an explicit transaction. CreateRoutes writes
 * a whole list of routes inside one transaction.
 */
using System.Collections.Generic;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Controller
{
	public class TicketRouteController
	{
		private TicketRouteData _data;

		public TicketRouteController()
		{
			_data = new TicketRouteData();
		}

		public string SetRouteSector(IStoreConnectionType connectionType, long ticketID, int fromWindowGroupID,
			int toWindowGroupID, int? sectorID)
		{
			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				return _data.SetRouteSector(connection, ticketID, fromWindowGroupID, toWindowGroupID, sectorID);
			}
		}

		public string SetRouteWindow(IStoreConnectionType connectionType, long ticketID, int fromWindowGroupID,
			int toWindowGroupID, int? windowID)
		{
			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				return _data.SetRouteWindow(connection, ticketID, fromWindowGroupID, toWindowGroupID, windowID);
			}
		}

		public void ClearWindowAndSector(IStoreConnectionType connectionType, long ticketID, int fromWindowGroupID, int toWindowGroupID)
		{
			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				_data.ClearWindowAndSector(connection, ticketID, fromWindowGroupID, toWindowGroupID);				
			}
		}

		public void UpdateRouteCompleteMode(
			IStoreConnectionType connectionType,
			long ticketID,
			int toWindowGroupID,
			TicketRouteCompleteMode completeMode)
		{
			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				_data.UpdateRouteCompleteMode(connection, ticketID, toWindowGroupID, completeMode);
			}
		}

		public void CreateRoutes(IStoreConnectionType connectionType, long ticketID, List<TicketRoute> ticketRoutes)
		{
			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				// All routes share one transaction. If WriteRoute throws, CommitTransaction is
				// never reached and the connection is disposed without a commit. An empty list
				// still begins and commits an empty transaction.
				connection.BeginTransaction();

				foreach (var route in ticketRoutes)
				{
					_data.WriteRoute(connection, ticketID, route);
				}

				connection.CommitTransaction();
			}
		} 
	}
}
