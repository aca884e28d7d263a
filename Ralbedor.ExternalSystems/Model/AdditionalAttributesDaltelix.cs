/*
 * Three named states with explicit, descending values 5, 4 and 3.
 */
using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
    public enum AdditionalAttributesDaltelix
    {
        Noneed = 5,

        Waiting = 4,

        Paid = 3
    }
}
