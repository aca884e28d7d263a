/*
 * Pairs a ticket's 64-bit ID with its number as a string.
 */
namespace Ralbedor.Kernel.Admin.Model
{
    public class TurnstileTicket
    {
        public long ID { get; set; }
        public string Number { get; set; }
    }
}
