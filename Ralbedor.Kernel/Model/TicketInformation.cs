/*
 * Read model of one ticket: creation date, original and current service, status, place, sector,
 * optional window number and history entries. Every setter other than ID is internal, so only this
 * assembly fills the object.
 */
using System;
using System.Collections.Generic;

namespace Ralbedor.Kernel.Model
{

  public class TicketInformation
  {
    public long ID { get; set; }
    public DateTime CreateDate { get; internal set; }
    public string OriginalServiceName { get; internal set; }
    public string CurrentServiceName { get; internal set; }
    public string TicketNumber { get; internal set; }
    public string StatusName { get; internal set; }
    public bool IsActive { get; internal set; }
    public string PlaceName { get; internal set; }
    public string SectorFullName { get; internal set; }
    public int? WindowNumber { get; internal set; }

    public List<TicketHistoryItem> HistoryItems { get; internal set; }

    /// <summary>
    /// The list is created here, so a new object starts with an empty history rather than null.
    /// </summary>
    public TicketInformation()
    {
      HistoryItems = new List<TicketHistoryItem>();
    }
  }
}
