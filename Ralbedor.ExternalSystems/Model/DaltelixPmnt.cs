/*
 * Same names as AdditionalAttributesDaltelix, but Paid and Waiting values swapped.
 */
using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
    public enum DaltelixPmnt
    {
        NotSet = 0,
        Noneed = 5,
        Paid = 4,
        Waiting = 3,
    }
}
