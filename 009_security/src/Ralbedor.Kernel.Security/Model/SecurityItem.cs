namespace Ralbedor.Kernel.Security.Model
{
    /// <summary>
    /// Объект безопасности модуля
    /// </summary>
    public class SecurityItem
    {
        public int Id { get; set; }
        public int ModuleId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
