/*
 * TicketStallManager checks kiosk identifiers and passes each request to a TicketStallController
 * that it creates once and shares across its three operations. Each call opens its own
 * StoreConnectionType. Execute builds an execution context and runs the controller inside a
 * transaction. It commits or rolls back according to the success flag the controller sets, then
 * copies the context's outcome into the returned result. Exceptions raised inside that work become
 * a failed result instead of propagating.
 */
namespace Ralbedor.Kernel.BusinessLogic
{
    using Ralbedor.Kernel.Common.Data;
    using Ralbedor.Kernel.Controller;
    using Ralbedor.Kernel.Model;
    using System;
    using System.Diagnostics;

    public class TicketStallManager
    {
        /// <summary>
        /// Created once in the constructor and reused by every method of this instance.
        /// </summary>
        private readonly TicketStallController _controller;
        public TicketStallManager()
        {
            _controller = new TicketStallController();
        }

        public string UpdateLastActivity(int ticketStallID)
        {
            // Identifiers below 1, such as 0 or -5, are logged and rejected before any store
            // connection is created.
            if (ticketStallID < 1)
            {
                Trace.TraceError("Передан не корректный идентификатор киоска id={0}", ticketStallID);
                throw new Exception("Передан не корректный идентификатор киоска");
            }
            var storeConnectionType = new StoreConnectionType();
            return _controller.UpdateLastActivity(storeConnectionType, ticketStallID);
        }

        public TicketStallSettings GetSettings(int ticketStallID)
        {
            if (ticketStallID < 1)
            {
                Trace.TraceError("Попытка запросить настройки для киоска с невалидным идентификатором - {0}", ticketStallID);
                throw new ArgumentException("Передан не корректный идентификатор киоска", "turnstileID");
            }

            var storeConnectionType = new StoreConnectionType();
            return _controller.GetSettings(storeConnectionType, ticketStallID);
        }

        public TicketStallActionResult Execute(int ticketStallID, int serviceID, string entityID = null)
        {
            if (ticketStallID < 1)
            {
                Trace.TraceError("Попытка выполнить действия для киоска с невалидным идентификатором - {0}", ticketStallID);
                // This throw is outside the try block below, so an invalid identifier reaches the
                // caller rather than becoming a failed result.
                throw new ArgumentException("Передан не корректный идентификатор", "ticketStallID")
                {
                    Source = "TicketStallManager"
                };
            }

            Trace.TraceInformation("Выполнение действия для киоска - {0}, действие - {1}", ticketStallID, serviceID);
            var executionContext = new TicketStallExecutionContext
            {
                TicketStallID = ticketStallID,
                ServiceID = serviceID,
                EntityID = entityID
            };

            var result = new TicketStallActionResult();

            try
            {
                var storeConnectionType = new StoreConnectionType();
                using (var connection = storeConnectionType.CreateConnection())
                {
                    // The transaction is opened before the controller runs so all of its writes
                    // are kept or discarded together.
                    connection.BeginTransaction();

                    _controller.Execute(connection, executionContext);

                    // Whether to commit is decided by the IsSuccess flag the controller leaves on
                    // the context, not by whether an exception occurred.
                    if (executionContext.IsSuccess)
                    {
                        connection.CommitTransaction();
                    }
                    else
                    {
                        connection.RollbackTransaction();
                    }

                    result.CreateDate = executionContext.CreateDate;
                    result.IsSuccess = executionContext.IsSuccess;

                    result.Message = executionContext.ResultMessage;
                    result.TicketID = executionContext.TicketID;
                    result.Number = executionContext.TicketNumber;
                    result.Routes = executionContext.Routes;
                    result.ServiceName = executionContext.ServiceName;
                    result.TicketStallTypeName = executionContext.TicketStallTypeName;
                    // A ticket is printed only on success with no entity id; an entityID of null
                    // or "  " gives true, while "abc" gives false.
                    result.NeedPrintTicket = executionContext.IsSuccess && string.IsNullOrWhiteSpace(executionContext.EntityID);

                    if (!result.IsSuccess)
                    {
                        Trace.TraceError(result.Message);
                    }
                }

                // Logged only when the block finishes without an exception.
                Trace.TraceInformation("Завершение действия киоска - {0}, действие - {1}", ticketStallID, serviceID);
            }
            catch (Exception ex)
            {
                // The returned result carries only IsSuccess false and the exception message;
                // every other field keeps its default.
                Trace.TraceError(ex.Message);
                return new TicketStallActionResult
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }

            return result;
        }
    }
}
