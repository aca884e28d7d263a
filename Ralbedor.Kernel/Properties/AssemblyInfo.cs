using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Ralbedor.Kernel.BusinessLogic")]
[assembly: InternalsVisibleTo("Ralbedor.Tests")]
