using System;
using System.Web;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Ticket;
using System.Linq.Expressions;


namespace Ralbedor.Consumer.WebApp.Models
{
    /// <summary>
    /// новый бизнесс-процесс
    /// </summary>
    public class NewProcessInfo
    {
        /// <summary>
        /// услуга
        /// </summary>
        public string Service
        {
            get;
            set;
        }

        /// <summary>
        /// зона
        /// </summary>
        public string Zone 
        {
            get;
            set;
        }

        /// <summary>
        /// сообщение
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// талон
        /// </summary>
        public string Ticket
        {
            get;
            set;
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public Int64 TicketId
        {
            // Defaults to zero when unset; nothing here ties it to the Ticket string.
            get;
            set;
        }

        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime CreationDate
        {
            // Defaults to DateTime.MinValue when never set, so an unset date is not
            // distinguishable by null.
            get;
            set;
        }

        /// <summary>
        /// Шаги
        /// </summary>
        public string[] Steps
        {
            // Null until assigned; readers must check before enumerating.
            get;
            set;
        }
    }
}
