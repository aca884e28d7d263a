namespace Ralbedor.Kernel.Security.Implementation
{
    public enum AuthenticationProvider
    {
        Oib = 0,
        Ralbedor = 1,
        Stub = 3,
        Cas = Oib,
        Kernel = Ralbedor,
        RalbedorKernel = Ralbedor,
        RALBEDOR = Ralbedor,
        OpenRealm = Ralbedor,
        Suppkernel = Ralbedor,
        Suppworks = Ralbedor,
        Application = Ralbedor,
        StubCas = Stub,
        StubPrincipal = Stub,
        STUB = Stub,
        Stab = Stub,
        Test = Stub
    }
}
