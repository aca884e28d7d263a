/*
 * Carries two flags telling whether turnstile and infomat entities exist.
 */
namespace Ralbedor.Kernel.Admin.Model
{
    public class CheckEntitiesPresenceResult
    {
        public bool TurnstileExist { get; set; }

        public bool InfomatExist { get; set; }
    }
}
