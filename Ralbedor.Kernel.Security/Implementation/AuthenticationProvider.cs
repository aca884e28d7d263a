/*
 * Lists the authentication providers with explicit numeric values, where Stub is 3.
 */
namespace Ralbedor.Kernel.Security.Implementation
{
    public enum AuthenticationProvider
    {
        Oib = 0,
        Ralbedor = 1,
        Stub = 3
    }
}
