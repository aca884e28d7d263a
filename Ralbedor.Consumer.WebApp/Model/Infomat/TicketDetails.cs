/*
 * Builds the state an infomat screen shows for one ticket: completion flags for each service zone,
 * payment display modes, and a single "next action" string. A static table, built once, maps a
 * place and an InfomatMessageType to a message template. initialize copies payment and pass states
 * from the inherited context into public fields and works out the medical-cabinet flags.
 * getNextAction branches on the infomat's place into one place-specific helper. That helper either
 * routes the visitor to a sector and window or asks _switchNextZone for the next zone type, which
 * is then looked up in the table. BlinkZone is written along the way.
 */
using System.Collections.Generic;
using System.Web;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Consumer.WebApp.Model.Infomat
{
    public class TicketDetails : BaseTicketInfo
    {
        /// <summary>
        /// Outer key is a place, inner key a message type. Several places share one inner
        /// dictionary instance, so adding an entry to it changes all of them. Indexing a place or
        /// type that was never added throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<Place, Dictionary<InfomatMessageType, string>> _gotoNextZoneMessages = new Dictionary<Place, Dictionary<InfomatMessageType, string>>();

        /// <summary>
        /// Runs once per AppDomain. The SingleWindow table must be filled first because later
        /// tables copy its WindowAndWait, Window, Sector, Turnstile and Exit entries.
        /// Dictionary.Add throws on a repeated key, so each place may be added only once.
        /// </summary>
        static TicketDetails()
        {
            _gotoNextZoneMessages.Add(Place.SingleWindow, new Dictionary<InfomatMessageType, string>());
            var gotoNextZoneMessages = _gotoNextZoneMessages[Place.SingleWindow];
            gotoNextZoneMessages.Add(InfomatMessageType.GotoDact, RS.INFOMAT_GOTO_TURNSTILE_ZONA_D);
            gotoNextZoneMessages.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_TURNSTILE_ZONA_B);
            gotoNextZoneMessages.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_TURNSTILE_ZONA_T);
            gotoNextZoneMessages.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_TURNSTILE_ZONA_M);
            gotoNextZoneMessages.Add(InfomatMessageType.GotoTurnstile, RS.INFOMAT_GOTO_TURNSTILE_WATCH_TV);
            gotoNextZoneMessages.Add(InfomatMessageType.GotoWindowAndWait, RS.INFOMAT_GOTO_WINDOW_AND_WAIT);
            gotoNextZoneMessages.Add(InfomatMessageType.GotoWindow, RS.INFOMAT_GOTO_WINDOW);
            gotoNextZoneMessages.Add(InfomatMessageType.GotoSector, RS.INFOMAT_GOTO_SECTOR);
            gotoNextZoneMessages.Add(InfomatMessageType.GotoExit, RS.INFOMAT_FINISHED);
            
            _gotoNextZoneMessages.Add(Place.Bank, new Dictionary<InfomatMessageType, string>());
            var gotoBankMessage = _gotoNextZoneMessages[Place.Bank];
            gotoBankMessage.Add(InfomatMessageType.GotoDact, RS.INFOMAT_GOTO_TRUNSTILE_TO_ATRIUM_ZONA_D);
            gotoBankMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_BANK_NEED_PAID_SERVICES);
            gotoBankMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_T);
            gotoBankMessage.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_M);
            gotoBankMessage.Add(InfomatMessageType.GotoTurnstile, RS.INFOMAT_GOTOTURNSTIE_TO_ATRIUM_AND_WATCH_TV);
            gotoBankMessage.Add(InfomatMessageType.GotoWindowAndWait, gotoNextZoneMessages[InfomatMessageType.GotoWindowAndWait]);
            gotoBankMessage.Add(InfomatMessageType.GotoWindow, gotoNextZoneMessages[InfomatMessageType.GotoWindow]);
            gotoBankMessage.Add(InfomatMessageType.GotoSector, gotoNextZoneMessages[InfomatMessageType.GotoSector]);
            gotoBankMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);

            // CommonBuffer has no GotoWindowAndWait, GotoWindow or GotoSector entry, so only
            // _switchNextZone results may be looked up here.
            _gotoNextZoneMessages.Add(Place.CommonBuffer, new Dictionary<InfomatMessageType, string>());
            var gotoAtriumMessage = _gotoNextZoneMessages[Place.CommonBuffer];
            gotoAtriumMessage.Add(InfomatMessageType.GotoDact, RS.INFOMAT_GOTO_ZONA_D);
            gotoAtriumMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_ZONA_B);
            gotoAtriumMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_ZONA_T);
            gotoAtriumMessage.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_ZONA_M);
            gotoAtriumMessage.Add(InfomatMessageType.GotoTurnstile, gotoNextZoneMessages[InfomatMessageType.GotoTurnstile]);
            gotoAtriumMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);

            _gotoNextZoneMessages.Add(Place.MedicalBiomaterial, new Dictionary<InfomatMessageType, string>());
            var gotoBioMessage = _gotoNextZoneMessages[Place.MedicalBiomaterial];
            gotoBioMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_B);
            gotoBioMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_T);
            gotoBioMessage.Add(InfomatMessageType.GotoWindowAndWait, RS.INFOMAT_GOTO_CABINET_AND_WAIT);
            gotoBioMessage.Add(InfomatMessageType.GotoWindow, RS.INFOMAT_GOTO_CABINET);
            gotoBioMessage.Add(InfomatMessageType.GotoSector, gotoNextZoneMessages[InfomatMessageType.GotoSector]);
            gotoBioMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);
            // These four places reuse the MedicalBiomaterial dictionary, which has no GotoDact,
            // GotoMed or GotoTurnstile key.
            _gotoNextZoneMessages.Add(Place.MedicalDermatovenerology, gotoBioMessage);
            _gotoNextZoneMessages.Add(Place.MedicalFluorography, gotoBioMessage);
            _gotoNextZoneMessages.Add(Place.MedicalNarcology, gotoBioMessage);
            _gotoNextZoneMessages.Add(Place.MedicalPhthisiatry, gotoBioMessage);

            // Dactyloscopy has no GotoDact entry. _switchNextZone returns GotoDact only while
            // DactylographyCompleted is false, and _nextActionFromDactyloscopy looks the table up
            // only after that flag is true.
            _gotoNextZoneMessages.Add(Place.Dactyloscopy, new Dictionary<InfomatMessageType, string>());
            var gotoDactMessage = _gotoNextZoneMessages[Place.Dactyloscopy];
            gotoDactMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_B);
            gotoDactMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_T);
            gotoDactMessage.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_M);
            gotoDactMessage.Add(InfomatMessageType.GotoTurnstile, RS.INFOMAT_GOTOTURNSTIE_TO_ATRIUM_AND_WATCH_TV);
            gotoDactMessage.Add(InfomatMessageType.GotoWindowAndWait, gotoNextZoneMessages[InfomatMessageType.GotoWindowAndWait]);
            gotoDactMessage.Add(InfomatMessageType.GotoWindow, gotoNextZoneMessages[InfomatMessageType.GotoWindow]);
            gotoDactMessage.Add(InfomatMessageType.GotoSector, gotoNextZoneMessages[InfomatMessageType.GotoSector]);
            gotoDactMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);

            // The Test table has no GotoDact or GotoTurnstile entry.
            _gotoNextZoneMessages.Add(Place.Test, new Dictionary<InfomatMessageType, string>());
            var gotoTestCabinetMessage = _gotoNextZoneMessages[Place.Test];
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_B); 
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_M);
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_TEST_REPEAT);
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoWindowAndWait, RS.INFOMAT_GOTO_CABINET_AND_WAIT);
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoWindow, RS.INFOMAT_GOTO_CABINET);
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoSector, gotoNextZoneMessages[InfomatMessageType.GotoSector]);
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);
        }

        /// <summary>
        /// Holds a one-letter zone code. getNextAction writes it first, and _switchNextZone may
        /// overwrite it afterwards, so it is meaningful only after getNextAction has run.
        /// </summary>
        public string BlinkZone;
        public string DactylographyShowBlock;
        public string MedicineShowBlock;
        public string TestShowBlock;
        public string BankShowBlock;

        /// <summary>
        /// True when the ticket has no window group, or belongs to any group other than Single.
        /// </summary>
        public bool SingleWindowCompleted
        {
            get
            {
                return !context.TicketWindowGroupID.HasValue || context.TicketWindowGroupID != (int)WindowGroupType.Single;
            }
        }
        /// <summary>
        /// Counts as done when the ticket stands at Dactyloscopy with no window group, when the
        /// pass is Passed, or when the ticket is inactive.
        /// </summary>
        public bool DactylographyCompleted
        {
            get
            {
                return (context.TicketPlace == Place.Dactyloscopy && !context.TicketWindowGroupID.HasValue) || context.DactylographyPass == DaltelixPass.Passed || !isTicketActive;
            }
        }
        public bool TestCompeted
        {
            get
            {
                // A TestPmnt of Noneed marks the test as done even when it was never passed.
                return context.TestPass == DaltelixPass.Passed || context.TestPmnt == DaltelixPmnt.Noneed || !isTicketActive;
            }
        }
        public bool BankCompleted
        {
            get
            {
                // Three ways to count as paid. The first needs Daltelix events with none of the
                // five payments still Waiting. The other two need an inactive ticket that is
                // either at SingleWindow or not archived. An inactive archived ticket elsewhere
                // stays unpaid.
                return (context.HasDaltelixEvents && context.DaltelixPmnt != DaltelixPmnt.Waiting && context.NzppPmnt != DaltelixPmnt.Waiting && context.DmsPmnt != DaltelixPmnt.Waiting && context.MedicinePmnt != DaltelixPmnt.Waiting && context.TestPmnt != DaltelixPmnt.Waiting) || (!isTicketActive && context.TicketPlace == Place.SingleWindow) || (!isTicketActive && context.TicketStatus != TicketStatus.Archive);
            }
        }
        public bool AnalysisOfUrine
        {
            get
            {
                return context.AnalysisOfUrine;
            }
        }
        public bool MedicineCompleted
        {
            get
            {
                // Like TestCompeted, except that standing at MedicalBiomaterial without a window
                // group also counts as done.
                return context.MedicinePass == DaltelixPass.Passed || context.MedicinePmnt == DaltelixPmnt.Noneed || !isTicketActive || (context.TicketPlace == Place.MedicalBiomaterial && !context.TicketWindowGroupID.HasValue);
            }
        }

        /// <summary>
        /// Flags for the five medical cabinets, in the order Dermatovenerology, Fluorography,
        /// Phthisiatry, Narcology, Biomaterial. initialize computes them, and the medical helpers
        /// read them.
        /// </summary>
        public bool MedicineM1Completed;
        public bool MedicineM2Completed;
        public bool MedicineM3Completed;
        public bool MedicineM4Completed;
        public bool MedicineM5Completed;

        public string BankDaltelixItemShowMode;
        public string BankNzppItemShowMode;
        public string BankMedicineItemShowMode;
        public string BankTestItemShowMode;
        public string BankDmsItemShowMode;

        public bool BankTestItemVisible;
        public bool BankMedicineItemVisible;
        public bool BankDaltelixItemVisible;
        public bool BankNzppItemVisible;
        public bool BankDmsItemVisible;

        public string TestItemShowMode;
        public string DactylographyItemShowMode;
        public string TicketPlaceOfClass;

        /// <summary>
        /// Fills the display fields from the context. Call it before getNextAction, because the
        /// medical helpers read the M flags set here.
        /// </summary>
        protected override void initialize()
        {			
            TicketPlaceOfClass = context.TicketPlaceOfClass.ToString();

            // The M5 flag is true when medicine is both passed and paid, or when the ticket is at
            // Biomaterial with no window group.
            MedicineM5Completed = (context.MedicinePass == DaltelixPass.Passed && context.MedicinePmnt == DaltelixPmnt.Paid) || (!context.TicketWindowGroupID.HasValue && context.TicketPlace == Place.MedicalBiomaterial);
            // A finished M5 starts the counter at 6, so every earlier cabinet counts as passed.
            // The switch below replaces the counter with the current cabinet's position whenever
            // the ticket is at a medical place.
            int completedMedicineM = MedicineM5Completed ? 6 : 0;
            switch (context.TicketPlace)
            {
                case Place.MedicalDermatovenerology: completedMedicineM = 1; break;
                case Place.MedicalFluorography: completedMedicineM = 2; break;
                case Place.MedicalPhthisiatry: completedMedicineM = 3; break;
                case Place.MedicalNarcology: completedMedicineM = 4; break;
                case Place.MedicalBiomaterial: completedMedicineM = 5; break;
            }

            // Each flag is set when the ticket is past that cabinet, or is at it with no window
            // group. For example, a ticket at Fluorography gives 2: M1 is true, while M2 is true
            // only without a window group. M3 and M4 stay false unless M5 was true.
            MedicineM4Completed = completedMedicineM > 4 || (context.TicketPlace == Place.MedicalNarcology && !context.TicketWindowGroupID.HasValue);
            MedicineM3Completed = completedMedicineM > 3 || (context.TicketPlace == Place.MedicalPhthisiatry && !context.TicketWindowGroupID.HasValue);
            MedicineM2Completed = completedMedicineM > 2 || (context.TicketPlace == Place.MedicalFluorography && !context.TicketWindowGroupID.HasValue);
            MedicineM1Completed = completedMedicineM > 1 || (context.TicketPlace == Place.MedicalDermatovenerology && !context.TicketWindowGroupID.HasValue);

            // Without Daltelix events, fixed strings stand in for the block states, and
            // dactylography shows as Paid.
            if (context.HasDaltelixEvents)
            {
                TestShowBlock = context.TestPmnt.ToString();
                MedicineShowBlock = context.MedicinePmnt.ToString();
                DactylographyShowBlock = context.DactylographyPmnt.ToString();
                BankShowBlock = context.BankPmnt.ToString();

            }
            else
            {
                TestShowBlock =  "Waiting";
                MedicineShowBlock = "Waiting";
                DactylographyShowBlock = "Paid";
                BankShowBlock = "Waiting";
            }

            // The item modes are the payment enum names as text. The visibility flags below hide
            // any item whose payment is Noneed.
            BankDmsItemShowMode = context.DmsPmnt.ToString();
            BankMedicineItemShowMode = context.MedicinePmnt.ToString();
            BankDaltelixItemShowMode = context.DaltelixPmnt.ToString();
            BankNzppItemShowMode = context.NzppPmnt.ToString();
            BankTestItemShowMode = context.TestPmnt.ToString();

            BankDmsItemVisible = (context.DmsPmnt != DaltelixPmnt.Noneed);
            BankMedicineItemVisible = (context.MedicinePmnt != DaltelixPmnt.Noneed);
            BankDaltelixItemVisible = (context.DaltelixPmnt != DaltelixPmnt.Noneed);
            BankNzppItemVisible = (context.NzppPmnt != DaltelixPmnt.Noneed);
            BankTestItemVisible = (context.TestPmnt != DaltelixPmnt.Noneed);

            DactylographyItemShowMode = context.DactylographyPass.ToString();
            TestItemShowMode = context.TestPass.ToString();
        }

        public long Id;
        public string PhotoUrl;
        /// <summary>
        /// Returns the message to show and sets BlinkZone as a side effect. An inactive ticket
        /// always gets a finished message, with the bank-payment variant when BankCompleted is
        /// false.
        /// </summary>
        protected override string getNextAction()
        {            
            if (!isTicketActive)
            {
                return !BankCompleted ?
                    RS.INFOMAT_FINISHED_BUT_NEED_BANK_PAID :
                    RS.INFOMAT_FINISHED;
            }

            // Branches on where the infomat stands, not where the ticket is. SingleWindowSelfMade
            // shares the SingleWindow path. CommonBuffer sets no BlinkZone itself and relies on
            // _switchNextZone. Any place not listed returns an empty string.
            switch (context.InfomatPlace)
            {
                case  Place.SingleWindow: case Place.SingleWindowSelfMade: { BlinkZone = "А"; return _nextActionFromSingleWindow(); }                
                case Place.Bank: { BlinkZone = "Б"; return _nextActionFromBank(); }
                case Place.CommonBuffer: { return  _gotoNextZoneMessages[Place.CommonBuffer][_switchNextZone()]; }
                case Place.Dactyloscopy: { BlinkZone = "Д"; return _nextActionFromDactyloscopy(); }
                case Place.TestBuffer: { BlinkZone = "Т"; return _nextActionFromTestBuffer(); }
                case Place.Test: { BlinkZone = "Т"; return _nextActionFromTest(); }
                case Place.MedicalDermatovenerology: { BlinkZone = "М"; return _nextActionFromDermatovenerology(); }
                case Place.MedicalFluorography: { BlinkZone = "М"; return _nextActionFromFluorography(); }
                case Place.MedicalPhthisiatry: { BlinkZone = "М"; return _nextActionFromPhthisiatry(); }
                case Place.MedicalNarcology: { BlinkZone = "М"; return _nextActionFromNarcology(); }
                case Place.MedicalBiomaterial: { BlinkZone = "М"; return _nextActionFromBio(); }
                default: { return ""; }
            }
        }

        #region place-specific methods

        /// <summary>
        /// While the single window is unfinished, the visitor is routed to a sector or window.
        /// After that, bank payment comes before any other zone.
        /// </summary>
        private string _nextActionFromSingleWindow()
        {            
            if (!SingleWindowCompleted)
            {
                return _switchRouteToSectorAndWindow();
            }            

            return !BankCompleted ? 
                _gotoNextZoneMessages[Place.SingleWindow][InfomatMessageType.GotoBank] : 
                _gotoNextZoneMessages[Place.SingleWindow][_switchNextZone()];
        }

        /// <summary>
        /// With an assigned window, the test-buffer template is filled with the window number and
        /// the place of class. Otherwise the visitor is told to wait for an assignment.
        /// </summary>
        private string _nextActionFromTestBuffer()
        {
            if (context.TicketWindowNumber.HasValue)
            {
                return string.Format(RS.INFOMAT_TEST_BUFF_GOTO_TURNSTILE,
                    context.TicketWindowNumber,
                    context.TicketPlaceOfClass);
            }

            return RS.INFOMAT_TEST_BUFF_WAIT_SET_WINDOW;
        }

        /// <summary>
        /// An assigned window yields the test place message. Otherwise the next zone is looked up
        /// in the Test table, which has no GotoDact or GotoTurnstile entry.
        /// </summary>
        private string _nextActionFromTest()
        {
            if (context.TicketWindowNumber.HasValue)
            {
                return string.Format(RS.INFOMAT_TEST_GOTO_PLACE, context.TicketWindowNumber, context.TicketPlaceOfClass);
            }
            
            return _gotoNextZoneMessages[Place.Test][_switchNextZone()];
        }

        private string _nextActionFromDactyloscopy()
        {
            if (!DactylographyCompleted)
            {
                return _switchRouteToSectorAndWindow();
            }

            return _gotoNextZoneMessages[Place.Dactyloscopy][_switchNextZone()];
        }

        /// <summary>
        /// A finished bank gives the next zone. An unfinished bank with a window group routes to a
        /// sector or window, and one without a group gets the bank's own payment message.
        /// </summary>
        private string _nextActionFromBank()
        {
            if (BankCompleted)
            {
                return _gotoNextZoneMessages[Place.Bank][_switchNextZone()];
            }

            return context.TicketWindowGroupID.HasValue ?
                _switchRouteToSectorAndWindow() :
                _gotoNextZoneMessages[Place.Bank][InfomatMessageType.GotoBank];
        }

        /// <summary>
        /// The medical helpers each route to a window until their own M flag is set, then send the
        /// visitor to the next cabinet. Narcology leads to M5.
        /// </summary>
        private string _nextActionFromNarcology()
        {
            if (!MedicineM4Completed)
            {
                return _switchRouteToSectorAndWindow();
            }

            return RS.INFOMAT_GOTO_M5;
        }

        private string _nextActionFromPhthisiatry()
        {
            if (!MedicineM3Completed)
            {
                return _switchRouteToSectorAndWindow();
            }

            return RS.INFOMAT_GOTO_M4;
        }

        private string _nextActionFromFluorography()
        {
            if (!MedicineM2Completed)
            {
                return _switchRouteToSectorAndWindow();
            }

            return RS.INFOMAT_GOTO_M3;
        }

        private string _nextActionFromDermatovenerology()
        {
            if (!MedicineM1Completed)
            {
                return _switchRouteToSectorAndWindow();
            }

            return RS.INFOMAT_GOTO_M2;
        }

        /// <summary>
        /// Biomaterial is the last cabinet, so a completed M5 hands over to the general zone
        /// choice.
        /// </summary>
        private string _nextActionFromBio()
        {
            if (!MedicineM5Completed)
            {
                return _switchRouteToSectorAndWindow();
            }

            return _gotoNextZoneMessages[Place.MedicalBiomaterial][_switchNextZone()];
        }

        #endregion
        /// <summary>
        /// Looks up templates by the ticket's place, so that place must have WindowAndWait, Window
        /// and Sector entries. With a window number, WindowHoldOver or Walking status picks the
        /// wait template and any other status the plain one, both filled with the window number and
        /// the sector's full name. Without a window number, the sector template gets the sector
        /// name only.
        /// </summary>
        private string _switchRouteToSectorAndWindow()
        {
            return context.TicketWindowNumber.HasValue ?
            (context.TicketStatus == TicketStatus.WindowHoldOver || context.TicketStatus==TicketStatus.Walking) ? string.Format(
                _gotoNextZoneMessages[context.TicketPlace][InfomatMessageType.GotoWindowAndWait],
                context.TicketWindowNumber,
                context.TicketSectorFullName) :
                string.Format(_gotoNextZoneMessages[context.TicketPlace][InfomatMessageType.GotoWindow],
                context.TicketWindowNumber,
                context.TicketSectorFullName) :
                string.Format(_gotoNextZoneMessages[context.TicketPlace][InfomatMessageType.GotoSector],
                context.TicketSectorFullName);
        }

        /// <summary>
        /// Checks run in a fixed order: dactylography, then the shared turnstile, then any reserved
        /// route, then paid test, paid medicine, bank, and finally exit. The first match wins. The
        /// turnstile branch leaves BlinkZone unchanged.
        /// </summary>
        private InfomatMessageType _switchNextZone()
        {
            if (!DactylographyCompleted)
            {
                BlinkZone = "Д";
                return InfomatMessageType.GotoDact;
            }

            // The turnstile is chosen only when test and medicine are both unfinished, neither
            // route is reserved, and both are paid.
            if (!TestCompeted && !MedicineCompleted 
                && !context.IsTestRouteReserved 
                && !context.IsMedicineRouteReserved
                && context.TestPmnt == DaltelixPmnt.Paid
                && context.MedicinePmnt == DaltelixPmnt.Paid)
            {
                return InfomatMessageType.GotoTurnstile;
            }

            if (TestCompeted && !MedicineCompleted)
            {
                // A reserved test route takes precedence over a reserved medicine route here. With
                // no reservation, control falls through to the checks below.
                if (context.IsMedicineRouteReserved || context.IsTestRouteReserved)
                {
                    if (context.IsTestRouteReserved)
                    {
                        BlinkZone = "Т";
                        return InfomatMessageType.GotoTest;
                    }
                    BlinkZone = "М";
                    return InfomatMessageType.GotoMed;
                }
            }

            // An unpaid test or medicine is skipped, so the flow can reach the bank step instead.
            if (!TestCompeted && context.TestPmnt == DaltelixPmnt.Paid)
            {
                BlinkZone = "Т";
                return InfomatMessageType.GotoTest;
            }

            if (!MedicineCompleted && context.MedicinePmnt == DaltelixPmnt.Paid)
            {
                BlinkZone = "М";
                return InfomatMessageType.GotoMed;
            }

            if (!BankCompleted)
            {
                BlinkZone = "Б";
                return InfomatMessageType.GotoBank;
            }

            BlinkZone = "Е";
            return InfomatMessageType.GotoExit;
        }

    }
}
