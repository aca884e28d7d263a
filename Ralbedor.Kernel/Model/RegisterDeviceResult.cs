namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// RedirectUrl has an internal setter, so only this assembly fills it.
    /// </summary>
    public class RegisterDeviceResult
    {
        /// <summary>
        /// Предоставляет ссылку перенаправления
        /// </summary>
        public string RedirectUrl { get; internal set; }
    }
}
