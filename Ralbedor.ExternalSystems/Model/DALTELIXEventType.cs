/*
 * Three event kinds numbered from 1, so zero has no name.
 */
using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
    public enum DALTELIXEventType
    {
        DALTELIX = 1,
        Test = 2,
        Medecine = 3,
    }
}
