namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Класс описывает атрибуты оборудования
    /// </summary>
    public class QueueAttribute
    {
        /// <summary>
        /// A plain name/value pair; neither value is checked, so either may be null.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
