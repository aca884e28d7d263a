/*
 * Defines three serializable exceptions that report a ticket as refused, archived or not found.
 * Each carries the ticket id and an optional monitor id, and all three share one shape.
 * Constructors build the message from a fixed Russian-text prefix plus the id, and keep both ids
 * in read-only properties. GetObjectData writes the ids under the keys "TicketId" and "MonitorId",
 * and the protected deserialization constructor reads them back by those same keys.
 */
using System;
using System.Runtime.Serialization;

namespace Ralbedor.ExternalSystems.Controller
{
    [Serializable]
    public class TicketIsRefusedException : Exception
    {
        /// <summary>
        /// Set only by constructors; it stays 0 when the parameterless constructor is used.
        /// </summary>
        public Int64 TicketId { get; private set; }

        /// <summary>
        /// Null unless one of the constructors that takes a monitor id supplied it.
        /// </summary>
        public string MonitorId { get; private set; }
        
        public TicketIsRefusedException() : base() { }

        /// <summary>
        /// The message is the fixed prefix followed by the id, so ticket 42 yields the prefix plus
        /// "42"; MonitorId stays null.
        /// </summary>
        public TicketIsRefusedException(Int64 ticketID)
            : base("Талон отказан: " + ticketID.ToString())
        {
            TicketId = ticketID;
        }

        public TicketIsRefusedException(Int64 ticketID,string monitorId)
            : base("Талон отказан: " + ticketID.ToString())
        {
            TicketId = ticketID;
            this.MonitorId = monitorId;
        }

        public TicketIsRefusedException(Int64 ticketID,string monitorId, Exception innerException)
            : base("Талон отказан: " + ticketID.ToString(), innerException)
        {
            TicketId = ticketID;
            this.MonitorId = monitorId;
        }

        /// <summary>
        /// Rebuilds the exception from stored data; the key names must match those written in
        /// GetObjectData, or GetValue throws when a key is missing.
        /// </summary>
        protected TicketIsRefusedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            TicketId = (Int64)info.GetValue("TicketId", typeof(Int64));
            MonitorId = (string)info.GetValue("MonitorId",typeof(string));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call stores the message, inner exception and other Exception state before
            // the two extra values are added.
            base.GetObjectData(info, context);
            info.AddValue("TicketId", TicketId);
            // A null monitor id is stored as null and comes back as null on deserialization.
            info.AddValue("MonitorId", MonitorId);
        }
    }


    /// <summary>
    /// Same layout as TicketIsRefusedException, differing only in the message prefix.
    /// </summary>
    [Serializable]
    public class TicketInArchiveException : Exception
    {
        public Int64 TicketId { get; private set; }

        public string MonitorId { get; private set; }

        public TicketInArchiveException() : base() { }

        public TicketInArchiveException(Int64 ticketID)
            : base("Талон в архиве: " + ticketID.ToString())
        {
            TicketId = ticketID;
        }
        public TicketInArchiveException(Int64 ticketID,string monitorId)
            :base("Талон в архиве: " + ticketID.ToString())
        {
            TicketId = ticketID;
            this.MonitorId = monitorId;
        }
        public TicketInArchiveException(Int64 ticketID,string monitorId, Exception innerException)
            : base("Талон в архиве: " + ticketID.ToString(), innerException)
        {
            TicketId = ticketID;
            this.MonitorId = monitorId;
        }

        protected TicketInArchiveException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            TicketId = (Int64)info.GetValue("TicketId", typeof(Int64));
            MonitorId = (string)info.GetValue("MonitorId",typeof(string));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TicketId", TicketId);
            info.AddValue("MonitorId", MonitorId);
        }
    }

    /// <summary>
    /// Same layout again; the id and monitor id survive serialization through the same key names.
    /// </summary>
    [Serializable]
    public class TicketNotFoundException : Exception
    {
        public Int64 TicketId { get; private set; }

        public string MonitorId { get; private set; }

        public TicketNotFoundException() : base() { }

        public TicketNotFoundException(Int64 ticketID)
            : base("Талон не найден: " + ticketID.ToString())
        {
            TicketId = ticketID;

        }

        public TicketNotFoundException(Int64 ticketID,string monitorId)
            : base("Талон не найден: " + ticketID.ToString())
        {
            TicketId = ticketID;
            this.MonitorId = monitorId;
        }

        public TicketNotFoundException(Int64 ticketID,string monitorId, Exception innerException)
            : base("Талон не найден: " + ticketID.ToString(), innerException)
        {
            TicketId = ticketID;
            this.MonitorId = monitorId;
        }

        protected TicketNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            TicketId = (Int64)info.GetValue("TicketId", typeof(Int64));
            MonitorId = (string)info.GetValue("MonitorId", typeof(string));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TicketId", TicketId);
            info.AddValue("MonitorId", MonitorId);
        }
    }
}
