namespace Ralbedor.Kernel.Action.Window {
    /// <summary>
    /// Дополнительный параметр действия окна
    /// </summary>
    public interface IActionParameter {
    }

    /// <summary>
    /// Параметр отказа: причина отказа и комментарий оператора
    /// </summary>
    public class RefuseParameter : IActionParameter {
        /// <summary>
        /// Идентификатор причины отказа
        /// </summary>
        public int TicketRefuseReasonID { get; set; }

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment { get; set; }
    }
}
