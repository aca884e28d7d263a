/*
 * Abstract base for the ticket information an infomat shows. Initialize copies ticket fields from
 * an InfomatExecutionContext, sets the protected flags and chooses a location message from a
 * static Place-to-text table. It then calls the subclass's initialize and last sets NextAction.
 * NextAction is a return-to-zone message when the infomat and ticket are in different zones, a
 * refusal message for refused tickets, and otherwise the subclass's getNextAction. A subclass
 * therefore sees context and flags already set when initialize runs.
 */
using System.Collections.Generic;

using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Consumer.WebApp.Model.Infomat
{
    /// <summary>
    /// Информация о талоне на информате
    /// </summary>
    public abstract class BaseTicketInfo
    {
        #region Fields (10)

        // Можно/нужно активировать талон
        /// <summary>
        /// isTicketNeedToWindow.
        /// </summary>
        protected bool isTicketNeedToWindow;

        /// <summary>
        /// isTicketActive.
        /// </summary>
        protected bool isTicketActive;

        /// <summary>
        /// isManagerView.
        /// </summary>
        protected bool isManagerView;

        /// <summary>
        /// _youAreHereMessages.
        /// </summary>
        private static Dictionary<Place, string> _youAreHereMessages;

        /// <summary>
        /// context.
        /// </summary>
        protected InfomatExecutionContext context;

        /// <summary>
        /// InfomatLocationMessage
        /// </summary>
        public string InfomatLocationMessage;

        /// <summary>
        /// TicketStatus
        /// </summary>
        public TicketStatus TicketStatus;

        /// <summary>
        /// TicketPlace
        /// </summary>
        public Place TicketPlace;

        /// <summary>
        /// TicketNumber
        /// </summary>
        public string TicketNumber;

        /// <summary>
        /// TicketServiceName
        /// </summary>
        public string TicketServiceName;

        /// <summary>
        /// TicketWindowNumber
        /// </summary>
        public string TicketWindowNumber;

        /// <summary>
        /// TicketStage
        /// </summary>
        public string TicketStage;

        /// <summary>
        /// TicketStatusName
        /// </summary>
        public string TicketStatusName;

        /// <summary>
        /// FullName
        /// </summary>
        public string FullName;

        /// <summary>
        /// Историячки билета
        /// </summary>
        public List<TicketHistoryItem> TicketHistoryItems;
        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Создать
        /// </summary>
        static BaseTicketInfo()
        {
            // The table is built once and holds twelve places. The texts contain HTML span markup
            // for the coloured zone letters. Looking up any other Place throws
            // KeyNotFoundException.
            _youAreHereMessages = new Dictionary<Place, string>();
            _youAreHereMessages.Add(Place.SingleWindow, "Вы в зоне <span style='color:#d50058'>А</span> - Регистрация.");
            _youAreHereMessages.Add(Place.BankBuffer, "Вы в зоне - коридор перед банком.");
            _youAreHereMessages.Add(Place.Bank, "Вы в зоне <span style='color:#71277a'>Б</span> - Банк, оплата услуг.");
            _youAreHereMessages.Add(Place.CommonBuffer, "Вы в атриуме.");
            _youAreHereMessages.Add(Place.Dactyloscopy, "Вы в зоне <span style='color:#8fad05'>Д</span> - Дактилоскопия.");
            _youAreHereMessages.Add(Place.Test, "Вы в зоне <span style='color:#ff7c00'>Т</span> - Тестирование.");
            _youAreHereMessages.Add(Place.TestBuffer, "Вы в зоне <span style='color:#ff7c00'>Т</span> - Тестирование (зона ожидания).");
            _youAreHereMessages.Add(Place.MedicalDermatovenerology, "Вы в отделении <span style='color:#0291ac'>М1</span> - Дерматовенерология.");
            _youAreHereMessages.Add(Place.MedicalFluorography, "Вы в отделении <span style='color:#0291ac'>М2</span> - Флюорография.");
            _youAreHereMessages.Add(Place.MedicalPhthisiatry, "Вы в отделении <span style='color:#0291ac'>М3</span> - Фтизиатрия.");
            _youAreHereMessages.Add(Place.MedicalNarcology, "Вы в отделении <span style='color:#0291ac'>М4</span> - Наркология.");
            _youAreHereMessages.Add(Place.MedicalBiomaterial, "Вы в отделении <span style='color:#0291ac'>М5</span> - Отделение забора крови.");
        }

        #endregion Constructors

        #region Properties (1)

        /// <summary>
        /// Действие которое можно выполнить
        /// </summary>
        public string NextAction { get; set; }


        #endregion Properties

        #region Methods (5)

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="context"></param>
        public void Initialize(InfomatExecutionContext context, bool isManagerView)
        {
            // The context is kept for the subclass hooks, and in manager view Initialize also
            // changes it.
            this.context = context;
            this.isManagerView = isManagerView;
            // A hold-over ticket counts only when a window number is assigned, while waiting or
            // processing at a window always counts.
            isTicketNeedToWindow = context.TicketStatus == TicketStatus.WindowWaiting ||
                                    context.TicketStatus == TicketStatus.WindowProcessing ||
                                    (context.TicketStatus == TicketStatus.WindowHoldOver && context.TicketWindowNumber != null);

            TicketStatus = context.TicketStatus;
            TicketPlace = context.TicketPlace;
            TicketNumber = context.TicketNumber;
            TicketServiceName = context.TicketServiceName;
            // A null window number becomes an empty string rather than null.
            TicketWindowNumber = context.TicketWindowNumber != null ? context.TicketWindowNumber.ToString() : string.Empty;
            TicketStage = context.TicketPlaceName;

            // Only these four statuses set isTicketActive. It is never set back to false here, so
            // it keeps its earlier value for any other status.
            switch (context.TicketStatus)
            {
                case TicketStatus.Walking:
                case TicketStatus.WindowWaiting:
                case TicketStatus.WindowProcessing:
                case TicketStatus.WindowHoldOver:
                    isTicketActive = true;
                    break;
            }

            if (isManagerView)
            {
                // This writes the ticket's place into the shared context, so the message below
                // names the ticket's zone and the return-to-zone branch cannot be taken.
                context.InfomatPlace = context.TicketPlace;
                InfomatLocationMessage = _youAreHereMessages[context.InfomatPlace];
            }

            // Throws KeyNotFoundException when the infomat's place is not in the table.
            InfomatLocationMessage = _youAreHereMessages[context.InfomatPlace];
            // The subclass hook runs after all fields and flags are set and before NextAction is
            // chosen.
            initialize();
            // For example, an infomat in Bank with a ticket in Test and no manager view gets
            // INFOMAT_RETURN_TO_ZONE filled with the ticket's place name, and getNextAction is not
            // called.
            if (context.InfomatPlace != context.TicketPlace && !isManagerView)
            {
                NextAction = string.Format(RS.INFOMAT_RETURN_TO_ZONE, context.TicketPlaceName);
            }
            else
            {
                switch (context.TicketStatus)
                {
                    // The three refusal statuses all give INFOMAT_REFUSE without asking the
                    // subclass.
                    case TicketStatus.SystemRefuse:
                    case TicketStatus.Refused:
                    case TicketStatus.HoldOverRefuse:
                        NextAction = RS.INFOMAT_REFUSE;
                        break;
                    default:
                        NextAction = getNextAction();
                        break;
                }
            }
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        protected abstract void initialize();

        /// <summary>
        /// Получение следующего действия
        /// </summary>
        /// <returns></returns>
        protected abstract string getNextAction();

        #endregion Methods
    }
}
