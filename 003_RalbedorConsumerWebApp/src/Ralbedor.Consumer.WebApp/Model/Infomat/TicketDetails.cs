using System.Collections.Generic;
using System.Web;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Consumer.WebApp.Model.Infomat
{
    public class TicketDetails : BaseTicketInfo
    {
        private static Dictionary<Place, Dictionary<InfomatMessageType, string>> _gotoNextZoneMessages = new Dictionary<Place, Dictionary<InfomatMessageType, string>>();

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
            
            _gotoNextZoneMessages.Add(Place.HealthCenter, new Dictionary<InfomatMessageType, string>());
            var gotoHealthCenterMessage = _gotoNextZoneMessages[Place.HealthCenter];
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoDact, RS.INFOMAT_GOTO_TRUNSTILE_TO_ATRIUM_ZONA_D);
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_BANK_NEED_PAID_SERVICES);
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_T);
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_M);
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoTurnstile, RS.INFOMAT_GOTOTURNSTIE_TO_ATRIUM_AND_WATCH_TV);
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoWindowAndWait, gotoNextZoneMessages[InfomatMessageType.GotoWindowAndWait]);
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoWindow, gotoNextZoneMessages[InfomatMessageType.GotoWindow]);
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoSector, gotoNextZoneMessages[InfomatMessageType.GotoSector]);
            gotoHealthCenterMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);

            _gotoNextZoneMessages.Add(Place.MRZ, new Dictionary<InfomatMessageType, string>());
            var gotoMrzMessage = _gotoNextZoneMessages[Place.MRZ];
            gotoMrzMessage.Add(InfomatMessageType.GotoDact, RS.INFOMAT_GOTO_ZONA_D);
            gotoMrzMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_ZONA_B);
            gotoMrzMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_ZONA_T);
            gotoMrzMessage.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_ZONA_M);
            gotoMrzMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);

            _gotoNextZoneMessages.Add(Place.Bio, new Dictionary<InfomatMessageType, string>());
            var gotoBioMessage = _gotoNextZoneMessages[Place.Bio];
            gotoBioMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_B);
            gotoBioMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_T);
            gotoBioMessage.Add(InfomatMessageType.GotoWindowAndWait, RS.INFOMAT_GOTO_CABINET_AND_WAIT);
            gotoBioMessage.Add(InfomatMessageType.GotoWindow, RS.INFOMAT_GOTO_CABINET);
            gotoBioMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);
            _gotoNextZoneMessages.Add(Place.Dermatovenerology, gotoBioMessage);
            _gotoNextZoneMessages.Add(Place.Fluorography, gotoBioMessage);
            _gotoNextZoneMessages.Add(Place.Narcology, gotoBioMessage);
            _gotoNextZoneMessages.Add(Place.Phthisiatry, gotoBioMessage);

            _gotoNextZoneMessages.Add(Place.Dactylography, new Dictionary<InfomatMessageType, string>());
            var gotoDactMessage = _gotoNextZoneMessages[Place.Dactylography];
            gotoDactMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_B);
            gotoDactMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_T);
            gotoDactMessage.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_M);
            gotoDactMessage.Add(InfomatMessageType.GotoTurnstile, RS.INFOMAT_GOTOTURNSTIE_TO_ATRIUM_AND_WATCH_TV);
            gotoDactMessage.Add(InfomatMessageType.GotoWindowAndWait, gotoNextZoneMessages[InfomatMessageType.GotoWindowAndWait]);
            gotoDactMessage.Add(InfomatMessageType.GotoWindow, gotoNextZoneMessages[InfomatMessageType.GotoWindow]);
            gotoDactMessage.Add(InfomatMessageType.GotoSector, gotoNextZoneMessages[InfomatMessageType.GotoSector]);
            gotoDactMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);

            _gotoNextZoneMessages.Add(Place.TestCabinet, new Dictionary<InfomatMessageType, string>());
            var gotoTestCabinetMessage = _gotoNextZoneMessages[Place.TestCabinet];
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoBank, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_B); 
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoMed, RS.INFOMAT_GOTO_TURNSTILE_TO_ATRIUM_ZONA_M);
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoTest, RS.INFOMAT_TEST_REPEAT);
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoWindow, RS.INFOMAT_GOTO_CABINET);
            gotoTestCabinetMessage.Add(InfomatMessageType.GotoExit, gotoNextZoneMessages[InfomatMessageType.GotoExit]);
        }

        public string BlinkZone;
        public string DactylographyShowBlock;
        public string MedicineShowBlock;
        public string TestShowBlock;
        public string BankShowBlock;

        public bool SingleWindowCompleted
        {
            get
            {
                return !context.TicketWindowGroupID.HasValue || context.TicketWindowGroupID != 1;
            }
        }
        public bool DactylographyCompleted
        {
            get
            {
                return (context.TicketPlace == Place.Dactylography && !context.TicketWindowGroupID.HasValue) || context.DactylographyPass == DaltelixPass.Completed || !isTicketActive;
            }
        }
        public bool TestCompeted
        {
            get
            {
                return context.TestPass == DaltelixPass.Completed || context.TestPmnt == DaltelixPmnt.NotNeed || !isTicketActive;
            }
        }
        public bool BankCompleted
        {
            get
            {
                return (context.HasDaltelixEvents && context.DaltelixPmnt != DaltelixPmnt.Completed && context.NzppPmnt != DaltelixPmnt.Completed && context.DmsPmnt != DaltelixPmnt.Completed && context.MedicinePmnt != DaltelixPmnt.Completed && context.TestPmnt != DaltelixPmnt.Completed) || (!isTicketActive && context.TicketPlace == Place.SingleWindow) || (!isTicketActive && context.TicketStatus != (TicketStatus)200);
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
                return context.MedicinePass == DaltelixPass.Completed || context.MedicinePmnt == DaltelixPmnt.NotNeed || !isTicketActive || (context.TicketPlace == Place.Bio && !context.TicketWindowGroupID.HasValue);
            }
        }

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

        protected override void initialize()
        {			
            TicketPlaceOfClass = context.TicketPlaceOfClass.ToString();

            MedicineM5Completed = (context.MedicinePass == DaltelixPass.Completed && context.MedicinePmnt == DaltelixPmnt.Payed) || (!context.TicketWindowGroupID.HasValue && context.TicketPlace == Place.Bio);
            int completedMedicineM = MedicineM5Completed ? 6 : 0;
            switch (context.TicketPlace)
            {
                case Place.Dermatovenerology: completedMedicineM = 1; break;
                case Place.Fluorography: completedMedicineM = 2; break;
                case Place.Phthisiatry: completedMedicineM = 3; break;
                case Place.Narcology: completedMedicineM = 4; break;
                case Place.Bio: completedMedicineM = 5; break;
            }

            MedicineM4Completed = completedMedicineM > 4 || (context.TicketPlace == Place.Narcology && !context.TicketWindowGroupID.HasValue);
            MedicineM3Completed = completedMedicineM > 3 || (context.TicketPlace == Place.Phthisiatry && !context.TicketWindowGroupID.HasValue);
            MedicineM2Completed = completedMedicineM > 2 || (context.TicketPlace == Place.Fluorography && !context.TicketWindowGroupID.HasValue);
            MedicineM1Completed = completedMedicineM > 1 || (context.TicketPlace == Place.Dermatovenerology && !context.TicketWindowGroupID.HasValue);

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

            BankDmsItemShowMode = context.DmsPmnt.ToString();
            BankMedicineItemShowMode = context.MedicinePmnt.ToString();
            BankDaltelixItemShowMode = context.DaltelixPmnt.ToString();
            BankNzppItemShowMode = context.NzppPmnt.ToString();
            BankTestItemShowMode = context.TestPmnt.ToString();

            BankDmsItemVisible = (context.DmsPmnt != DaltelixPmnt.NotNeed);
            BankMedicineItemVisible = (context.MedicinePmnt != DaltelixPmnt.NotNeed);
            BankDaltelixItemVisible = (context.DaltelixPmnt != DaltelixPmnt.NotNeed);
            BankNzppItemVisible = (context.NzppPmnt != DaltelixPmnt.NotNeed);
            BankTestItemVisible = (context.TestPmnt != DaltelixPmnt.NotNeed);

            DactylographyItemShowMode = context.DactylographyPass.ToString();
            TestItemShowMode = context.TestPass.ToString();
        }

        public long Id;
        public string PhotoUrl;
        protected override string getNextAction()
        {            
            if (!isTicketActive)
            {
                return !BankCompleted ?
                    RS.INFOMAT_FINISHED_BUT_NEED_BANK_PAID :
                    RS.INFOMAT_FINISHED;
            }

            switch (context.InfomatPlace)
            {
                case  Place.SingleWindow: case Place.SingleWindowSelfMade: { BlinkZone = "А"; return _nextActionFromSingleWindow(); }                
                case Place.HealthCenter: { BlinkZone = "Б"; return _nextActionFromBank(); }
                case Place.MRZ: { return  _gotoNextZoneMessages[Place.MRZ][_switchNextZone()]; }
                case Place.Dactylography: { BlinkZone = "Д"; return _nextActionFromDactyloscopy(); }
                case Place.TestBuffer: { BlinkZone = "Т"; return _nextActionFromTestBuffer(); }
                case Place.TestCabinet: { BlinkZone = "Т"; return _nextActionFromTest(); }
                case Place.Dermatovenerology: { BlinkZone = "М"; return _nextActionFromDermatovenerology(); }
                case Place.Fluorography: { BlinkZone = "М"; return _nextActionFromFluorography(); }
                case Place.Phthisiatry: { BlinkZone = "М"; return _nextActionFromPhthisiatry(); }
                case Place.Narcology: { BlinkZone = "М"; return _nextActionFromNarcology(); }
                case Place.Bio: { BlinkZone = "М"; return _nextActionFromBio(); }
                default: { return ""; }
            }
        }

        #region place-specific methods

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

        private string _nextActionFromTest()
        {
            if (context.TicketWindowNumber.HasValue)
            {
                return string.Format(RS.INFOMAT_TEST_GOTO_PLACE, context.TicketWindowNumber, context.TicketPlaceOfClass);
            }
            
            return _gotoNextZoneMessages[Place.TestCabinet][_switchNextZone()];
        }

        private string _nextActionFromDactyloscopy()
        {
            if (!DactylographyCompleted)
            {
                return _switchRouteToSectorAndWindow();
            }

            return _gotoNextZoneMessages[Place.Dactylography][_switchNextZone()];
        }

        private string _nextActionFromBank()
        {
            if (BankCompleted)
            {
                return _gotoNextZoneMessages[Place.HealthCenter][_switchNextZone()];
            }

            return context.TicketWindowGroupID.HasValue ?
                _switchRouteToSectorAndWindow() :
                _gotoNextZoneMessages[Place.HealthCenter][InfomatMessageType.GotoBank];
        }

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

        private string _nextActionFromBio()
        {
            if (!MedicineM5Completed)
            {
                return _switchRouteToSectorAndWindow();
            }

            return _gotoNextZoneMessages[Place.Bio][_switchNextZone()];
        }

        #endregion
        private string _switchRouteToSectorAndWindow()
        {
            return context.TicketWindowNumber.HasValue ?
            (context.TicketStatus == TicketStatus.Serviced || context.TicketStatus==TicketStatus.NotProcessed) ? string.Format(
                _gotoNextZoneMessages[context.TicketPlace][InfomatMessageType.GotoWindowAndWait],
                context.TicketWindowNumber,
                context.TicketSectorFullName) :
                string.Format(_gotoNextZoneMessages[context.TicketPlace][InfomatMessageType.GotoWindow],
                context.TicketWindowNumber,
                context.TicketSectorFullName) :
                string.Format(_gotoNextZoneMessages[context.TicketPlace][InfomatMessageType.GotoSector],
                context.TicketSectorFullName);
        }

        private InfomatMessageType _switchNextZone()
        {
            if (!DactylographyCompleted)
            {
                BlinkZone = "Д";
                return InfomatMessageType.GotoDact;
            }

            if (!TestCompeted && !MedicineCompleted 
                && !context.IsTestRouteReserver 
                && !context.IsMedicineRouteReserved
                && context.TestPmnt == DaltelixPmnt.Payed
                && context.MedicinePmnt == DaltelixPmnt.Payed)
            {
                return InfomatMessageType.GotoTurnstile;
            }

            if (TestCompeted && !MedicineCompleted)
            {
                if (context.IsMedicineRouteReserved || context.IsTestRouteReserver)
                {
                    if (context.IsTestRouteReserver)
                    {
                        BlinkZone = "Т";
                        return InfomatMessageType.GotoTest;
                    }
                    BlinkZone = "М";
                    return InfomatMessageType.GotoMed;
                }
            }

            if (!TestCompeted && context.TestPmnt == DaltelixPmnt.Payed)
            {
                BlinkZone = "Т";
                return InfomatMessageType.GotoTest;
            }

            if (!MedicineCompleted && context.MedicinePmnt == DaltelixPmnt.Payed)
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
