/*
 * Thin data-access wrappers over stored procedures in the tic schema for ticket stalls. Each
 * method gets a command from the connection's NextCommand, binds its arguments as typed parameters
 * and runs it. Every method but WriteRoute hands the open reader back, and the caller must read
 * and dispose it; WriteRoute runs with ExecuteNonQuery and returns nothing. No method keeps state
 * between calls.
 */
using System.Data;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Data
{
  internal class TicketStallData
  {
    internal IDataReader GetSettings(IStoreConnection storeConnection, int ticketStallID)
    {
      using (IDbCommand cmd = storeConnection.NextCommand("tic.TicketStallData_GetSettings"))
      {
        cmd.AddParameter("@TicketStallID", SqlDbType.Int, ticketStallID);

        return cmd.ExecuteReader();
      }
    }

    internal IDataReader GetHistory(IStoreConnection connection, int ticketStallID, string number)
    {
      using (IDbCommand cmd = connection.NextCommand("tic.TicketStallData_GetHistory"))
      {
        cmd.AddParameter("@TicketStallID", SqlDbType.Int, ticketStallID);
        // The number is bound as VarChar text rather than an integer, so a value such as 0007
        // keeps its leading zeros.
        cmd.AddParameter("@Number", SqlDbType.VarChar, number);
        return cmd.ExecuteReader();
      }
    }

    /// <summary>
    /// Works with a window group; windowID is nullable and is passed through as given.
    /// </summary>
    internal IDataReader CreateTicket(IStoreConnection connection, string number, int serviceID, int windowGroupID, int? windowID, int placeID, int sectorID)
    {
      using (IDbCommand cmd = connection.NextCommand("tic.TicketStallData_CreateTicket"))
      {
        cmd.AddParameter("@Number", SqlDbType.VarChar, number);
        cmd.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
        cmd.AddParameter("@WindowID", SqlDbType.Int, windowID);
        cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);
        cmd.AddParameter("@SectorID", SqlDbType.Int, sectorID);
        cmd.AddParameter("@ServiceID", SqlDbType.Int, serviceID);
        return cmd.ExecuteReader();
      }
    }

    /// <summary>
    /// Even this update returns a reader, so the caller must dispose it like the others.
    /// </summary>
    internal IDataReader UpdateLastActivity(IStoreConnection connection, int ticketStallID)
    {
      using (IDbCommand cmd = connection.NextCommand("tic.TicketStallData_UpdateLastActivity"))
      {
        cmd.AddParameter("@TicketStallID", SqlDbType.Int, ticketStallID);
        return cmd.ExecuteReader();
      }
    }

    internal IDataReader GetRoutes(IStoreConnection connection, int serviceID)
    {
      using (IDbCommand cmd = connection.NextCommand("tic.TicketStallData_GetRoutes"))
      {
        cmd.AddParameter("@ServiceID", SqlDbType.Int, serviceID);
        return cmd.ExecuteReader();
      }
    }

    /// <summary>
    /// Records one route step for a ticket; the ticket ID is bound as BigInt to match its long
    /// type.
    /// </summary>
    internal void WriteRoute(IStoreConnection connection, long ticketID, int fromWindowGroupID, int toWindowGroupID, int toSectorID)
    {
      using (IDbCommand cmd = connection.NextCommand("tic.TicketStallData_WriteRoute"))
      {
        cmd.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
        cmd.AddParameter("@FromWindowGroupID", SqlDbType.Int, fromWindowGroupID);
        cmd.AddParameter("@ToWindowGroupID", SqlDbType.Int, toWindowGroupID);
        cmd.AddParameter("@ToSectorID", SqlDbType.Int, toSectorID);

        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Differs from the other overload by taking serviceStageID and putting the nullable windowID
    /// last. When every argument is a plain int, both overloads apply, so pass windowID as int? or
    /// use named arguments to choose one.
    /// </summary>
    internal IDataReader CreateTicket(IStoreConnection connection, string ticketNumber, int serviceID, int serviceStageID, int placeID, int sectorID, int? windowID)
    {
      using (IDbCommand cmd = connection.NextCommand("tic.TicketStallData_CreateTicketExt"))
      {
        cmd.AddParameter("@TicketNumber", SqlDbType.VarChar, ticketNumber);
        cmd.AddParameter("@PlaceID", SqlDbType.Int, placeID);
        cmd.AddParameter("@ServiceID", SqlDbType.Int, serviceID);
        cmd.AddParameter("@ServiceStageID", SqlDbType.Int, serviceStageID);
        cmd.AddParameter("@SectorID", SqlDbType.Int, sectorID);
        cmd.AddParameter("@WindowID", SqlDbType.Int, windowID);

        return cmd.ExecuteReader();
      }
    }
  }
}
