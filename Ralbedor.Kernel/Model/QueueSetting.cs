using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Класс описывающий счетчик для нумерации талонов
    /// </summary>
    public class QueueSetting
    {
        /// <summary>
        /// Наименование счетчика
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Префикс счетчика
        /// </summary>
        public string Prefix { get; private set; }
        /// <summary>
        /// Values are stored as given, null included; the private setters keep them fixed after
        /// construction.
        /// </summary>
        public QueueSetting(string name, string prefix)
        {
            Name = name;
            Prefix = prefix;
        }
    }
}
