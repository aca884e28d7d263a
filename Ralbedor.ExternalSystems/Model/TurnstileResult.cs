/*
 * Carries one turnstile check outcome: success flag, message, monitor, display case key, unpaid
 * service groups and an optional target place. Only CaseKind has a public setter; the rest are set
 * within the assembly.
 */
using System.CodeDom.Compiler;

using System.Collections.Generic;
using System.Linq;
namespace Ralbedor.ExternalSystems.Model
{
    public class TurnstileResult
    {
        public TurnstileResult()
        {
            // A result whose CaseKind is never assigned reports redlight.
            this.CaseKind = TurnstileDisplayCase.Error;
        }

        public bool IsSuccess { get; internal set; }

        public string Message { get; internal set; }

        public string MonitorID { get; internal set; }

        public string CaseKind { get; set;}

        public List<WindowGroupType> NotPaidServices { get; internal set; }

        public bool MedicineNotPaid
        {
            get
            {
                // A null list means nothing unpaid; otherwise any of the five medical groups gives
                // true, e.g. [Bank, MedicalBiomaterial].
                if (this.NotPaidServices == null)
                    return false;
                else
                 return this.NotPaidServices.Any(r =>
                r == WindowGroupType.MedicalDermatovenerology
                ||r == WindowGroupType.MedicalPhthisiatry 
                || r == WindowGroupType.MedicalBiomaterial 
                || r == WindowGroupType.MedicalFluorography
                || r == WindowGroupType.MedicalNarcology);
            }
        }

        public bool TestNotPaid
        {
            get 
            {
                // Same null rule; only Test and TestBuffer count, so [Bank, TestBuffer] gives
                // true.
                if (this.NotPaidServices == null)
                    return false;
                else
                    return 
                        this.NotPaidServices.Any(r => r == WindowGroupType.Test || r == WindowGroupType.TestBuffer);
            }
        }

        public Place? GoTo { get; internal set; }
    }
}
