using System;
using System.ComponentModel.Composition;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Интерфейс описывает действие выдачи талона
    /// </summary>
    public interface ITicketStallAction
    {
        /// <summary>
        /// Системный идентификатор
        /// </summary>
        Guid SystemID { get; }
        /// <summary>
        /// Наименование
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Метод выполнения действия
        /// </summary>
        void Execute(IStoreConnection storeConnection, ITicketStallExecutionContext executionContext);
    }
}
