using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Ralbedor.Kernel.BusinessLogic")]
[assembly: InternalsVisibleTo("Ralbedor.ExternalSystems")]
[assembly: InternalsVisibleTo("Ralbedor.Tests")]
