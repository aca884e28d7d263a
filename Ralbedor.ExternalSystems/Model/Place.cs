/*
 * Explicit, non-contiguous place codes; most share numbers with same-kind WindowGroupType members,
 * and Exit sits at 1000.
 */
using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
    public enum Place
    {
		/// <summary>
		/// Zero, so an unassigned Place reads as NotSet.
		/// </summary>
		NotSet = 0,

		SingleWindow = 1,
		SingleWindowSelfMade = 6,
		
		Dactyloscopy = 2,

		Bank = 3,

		Test = 4,

		TestBuffer = 20,

		MedicalNarcology = 5,

		MedicalFluorography = 30,

		MedicalPhthisiatry = 31,

		MedicalDermatovenerology = 32,

		MedicalBiomaterial = 33,

		Patent = 7,

        BankBuffer = 8,

        CommonBuffer = 9,
        Exit = 1000,
    }
}
