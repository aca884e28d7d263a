using System.Collections.Generic;

using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Translation;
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
        /// isTciketNeedToWindow.
        /// </summary>
        protected bool isTciketNeedToWindow;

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
            _youAreHereMessages = new Dictionary<Place, string>();
            _youAreHereMessages.Add(Place.ZoneA, "Вы в зоне <span style='color:#d50058'>А</span> - Регистрация.");
            _youAreHereMessages.Add(Place.Stream, "Вы в зоне - коридор перед банком.");
            _youAreHereMessages.Add(Place.ZoneB, "Вы в зоне <span style='color:#71277a'>Б</span> - Банк, оплата услуг.");
            _youAreHereMessages.Add(Place.Atrium, "Вы в атриуме.");
            _youAreHereMessages.Add(Place.ZoneD, "Вы в зоне <span style='color:#8fad05'>Д</span> - Дактилоскопия.");
            _youAreHereMessages.Add(Place.ZoneT, "Вы в зоне <span style='color:#ff7c00'>Т</span> - Тестирование.");
            _youAreHereMessages.Add(Place.ZoneTWaitingZone, "Вы в зоне <span style='color:#ff7c00'>Т</span> - Тестирование (зона ожидания).");
            _youAreHereMessages.Add(Place.ZoneM1, "Вы в отделении <span style='color:#0291ac'>М1</span> - Дерматовенерология.");
            _youAreHereMessages.Add(Place.ZoneM2, "Вы в отделении <span style='color:#0291ac'>М2</span> - Флюорография.");
            _youAreHereMessages.Add(Place.ZoneM3, "Вы в отделении <span style='color:#0291ac'>М3</span> - Фтизиатрия.");
            _youAreHereMessages.Add(Place.ZoneM4, "Вы в отделении <span style='color:#0291ac'>М4</span> - Наркология.");
            _youAreHereMessages.Add(Place.ZoneM5, "Вы в отделении <span style='color:#0291ac'>М5</span> - Отделение забора крови.");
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
            this.context = context;
            this.isManagerView = isManagerView;
            isTciketNeedToWindow = context.TicketStatus == TicketStatus.NeedToDoctor ||
                                    context.TicketStatus == TicketStatus.NeedToLaboratory ||
                                    (context.TicketStatus == TicketStatus.Activated && context.TicketWindowNumber != null);

            TicketStatus = context.TicketStatus;
            TicketPlace = context.TicketPlace;
            TicketNumber = context.TicketNumber;
            TicketServiceName = context.TicketServiceName;
            TicketWindowNumber = context.TicketWindowNumber != null ? context.TicketWindowNumber.ToString() : string.Empty;
            TicketStage = context.TicketPlaceName;

            switch (context.TicketStatus)
            {
                case TicketStatus.QueueActive:
                case TicketStatus.NeedToDoctor:
                case TicketStatus.NeedToLaboratory:
                case TicketStatus.Activated:
                    isTicketActive = true;
                    break;
            }

            if (isManagerView)
            {
                context.InfomatPlace = context.TicketPlace;
                InfomatLocationMessage = _youAreHereMessages[context.InfomatPlace];
            }

            InfomatLocationMessage = _youAreHereMessages[context.InfomatPlace];
            initialize();
            if (context.InfomatPlace != context.TicketPlace && !isManagerView)
            {
                NextAction = string.Format(RS.INFOMAT_RETURN_TO_ZONE, context.TicketPlaceName);
            }
            else
            {
                switch (context.TicketStatus)
                {
                    case TicketStatus.Idle:
                    case TicketStatus.Registered:
                    case TicketStatus.Pause:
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
