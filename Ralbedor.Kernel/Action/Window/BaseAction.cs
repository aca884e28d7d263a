/*
 * Base for window actions. Subclasses must implement Execute, while ExecutionCompleted is an
 * optional hook that receives a ticket history ID.
 */
#region using

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Model;
#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    public abstract class BaseAction {
        #region Методы

        public abstract void Execute(IStoreConnection connection, IWindowExecutionContext executionContext);

        /// <summary>
        /// The empty default means overriding is optional and subclasses do not need to call the
        /// base method.
        /// </summary>
        public virtual void ExecutionCompleted(IStoreConnection connection, IWindowExecutionContext context, int ticketHistoryID) {

        }
        #endregion // Методы
    }
}
