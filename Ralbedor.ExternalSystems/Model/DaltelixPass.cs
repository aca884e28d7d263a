/*
 * Four outcome states numbered 1 to 4; zero has no name.
 */
using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
    public enum DaltelixPass
    {
        Waiting = 1,
        Passed = 2,
        Failed = 3,
        Interrupted = 4,
    }
}
