using System;
using System.ComponentModel.Composition;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Интерфейс описывает действия окна
    /// </summary>
    public interface IWindowAction
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        Guid SystemID { get; }
        /// <summary>
        /// Наименование
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Метод выполнения действия
        /// </summary>
        void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext);
    }
}
