using Ralbedor.Kernel.Model;

namespace Ralbedor.Operator.WebApp.Models
{
    /// <summary>
    /// Окно оператора: рабочее место, которое страница передаёт с каждым действием
    /// </summary>
    public class WindowModel
    {
        /// <summary>
        /// Идентификатор окна
        /// </summary>
        public int WindowId { get; set; }

        /// <summary>
        /// Оператор окна
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Настройки окна
        /// </summary>
        public WindowSettings Window { get; set; }
    }
}
