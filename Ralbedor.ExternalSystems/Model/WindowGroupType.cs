/*
 * Service window groups; most values match the Place codes, and BankExt (40) has no Place
 * counterpart.
 */
using System;
using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
    public enum WindowGroupType
    {
		Single = 1,
		
		Dact = 2,

		Bank = 3,

		BankExt = 40,

		Test = 4,

		MedicalNarcology = 5,

		TestBuffer = 20,

		MedicalFluorography = 30,

		MedicalPhthisiatry = 31,

		MedicalDermatovenerology = 32,

		MedicalBiomaterial = 33,

		Patent = 7,
    }
}
