using System;
using Ralbedor.Kernel.Resources;

namespace Ralbedor.Kernel.Exceptions
{
  /// <summary>
  /// Исключение генерируется системой когда действие, выполняемое оператором
  /// не может быть выполнено в данной ситуации.
  /// </summary>
  public class WindowException : Exception
  {
    /// <summary>
    /// Идентификатор окна и идентификатор пользователя данного действия
    /// не равны.
    /// </summary>
    public const int WINDOW_AND_ACTION_HAVE_DIFFERENT_LOGIN = 2;

    /// <summary>
    /// Шаблон сообщения, в котором указывается WindowUserID и CallingUserID
    /// </summary>
    public const string WINDOW_AND_ACTION_HAVE_DIFFERENT_LOGIN_MESSAGE = "Логин оператора окна вызывающего данное действие не совпадает с логином под которым открыли окно. WindowUserID={0} CallingUserID={1}";
    
    /// <summary>
    /// Невозможно подозвать следующий талон так как оператор уже
    /// ожидает другой талон.
    /// </summary>
    public const int WINDOW_NEXT_ACTION_HAVE_WAITING_TICKET = 3;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string WINDOW_NEXT_ACTION_HAVE_WAITING_TICKET_MESSAGE = "Вы не можете подозавать следующий талон, так как уже ожидаете другой";

    /// <summary>
    /// Невозможно подозвать следующий талон так как у оператора еще есть его обслуживаемый клиент
    /// </summary>
    public const int WINDOW_NEXT_ACTION_HAVE_PROCESSING_TICKET = 4;
    
    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string WINDOW_NEXT_ACTION_HAVE_PROCESSING_TICKET_MESSAGE = "Вы не можете подозвать следующий талон так как уже обслуживаете другой";

    /// <summary>
    /// Для действия требуется указание идентификатора талона, но он не был передан.
    /// </summary>
    public const int NO_TICKETID = 5;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string NO_TICKETID_MESSAGE = "Данному действию требуется идентификатор талона";

    /// <summary>
    /// Окно оператора уже обслуживает другой клиент.
    /// </summary>
    public const int WINDOW_HAVE_ANATHER_ACTIVE_TICKET = 6;
    
    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string WINDOW_HAVE_ANATHER_ACTIVE_TICKET_MESSAGE = "Вы не можете выполнить данное действие над талоном {0}, так как вы работаете уже с другим талоном {1}";

    /// <summary>
    /// Окно, с котором производиться попытка выполнить действие, не
    /// является тем, на котором оператор сейчас обслуживает талон.
    /// </summary>
    public const int DIFFERENT_WINDOW = 8;
    
    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string DIFFERENT_WINDOW_MESSAGE = "Действие не возможно выполнить так как талон обслуживает в другом окне - {0}, текущее окно - {1}";

    /// <summary>
    /// Для выполнения данного действия требуется выбрать в базе талон и проанализировать
    /// его статус, который должен быть WindowWaiting или WaindowProcessing.
    /// </summary>
    public const int TICKET_HAVE_TO_WINDOWS_WAITING_OR_WINDOW_PROCESSING_STATUS = 11;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string TICKET_HAVE_TO_WINDOWS_WAITING_OR_WINDOW_PROCESSING_STATUS_MESSAGE = "Для выполнения данного действия талон {0} дожен находиться в статусе - WindowWaiting или WindowProcessing";

    /// <summary>
    /// Для действия требуется определить идентификатор активного талона окна.
    /// Если запрос в БД для данного окна ничего не вернёт, то возникнет данное
    /// исключение.
    /// </summary>
    public const int HAS_NOT_ACTIVE_TICKET = 100;
    
    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string HAS_NOT_ACTIVE_TICKET_MESSAGE = "Действие невозможно. Нет активных талонов";

    /// <summary>
    /// Своему окну может быть только 1 активный талон - поэтому когда производиться пытка выполнить
    /// действие над талоном не являющимся активным для данного окна и окно уже имеет активный талон,
    /// то данная ошибка также возникает
    /// </summary>
    public const int YOU_WORKING_WITH_ANATHER_TICKET = 200;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string YOU_WORKING_WITH_ANATHER_TICKET_MESSAGE = "Действие не возможно. Вы уже обслуживаете другой талон - {0}";

    /// <summary>
    /// Для действия не хватает обязательных параметров
    /// </summary>
    public const int NOT_VALID_PARAMETERS = 300;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string NOT_VALID_PARAMETERS_MESSAGE = "Действие не возможно. Переданы не валидные параметры. TicketID={0} WindowID={1} ActionID={2}";

    /// <summary>
    /// Ошибка возникает если группа с окном и талон с которым оно работает 
    /// находяться в разных группах окон.
    /// </summary>
    public const int DIFFERENT_WORKGROUP = 400;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string DIFFERENT_WORKGROUP_MESSAGE = "Талон и окно оператора находятся в разных группах окон. TicketWindowGroupID={0} WindowWindowGroupID={1}";

    /// <summary>
    /// Ошибка возникает если действие не возможно выполнить так как окно на котором работает оператор
    /// находиться в другом секторе.
    /// </summary>
    public const int DIFFERENT_SECTOR = 500;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string DIFFERENT_SECTOR_MESSAGE = "Талон и окно оператора находяться в разных секторах. TicketSectorID={0} WindowSectorID={1}";

    /// <summary>
    /// Статус талон должен быть WindowProcessing
    /// </summary>
    public const int TICKET_HAVE_TO_WINDOW_PROCESSING_STATUS = 700;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string TICKET_HAVE_TO_WINDOW_PROCESSING_STATUS_MESSAGE = "Для выполнения данного действия талон {0} дожен находиться в статусе - WindowProcessing";

    /// <summary>
    /// Статус талон должен быть WindowWaiting
    /// </summary>
    public const int TICKET_HAVE_TO_WINDOW_WAITING_STATUS = 800;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string TICKET_HAVE_TO_WINDOW_WAITING_STATUS_MESSAGFE = "Для выполнения данного действия талон {0} дожен находиться в статусе - WindowWaiting";

    /// <summary>
    /// Окно оператора закрыто, требуется повторный вход в систему.
    /// </summary>
    public const int WINDOW_NOT_LOGIN = 900;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string WINDOW_NOT_LOGIN_MESSAGE = "Окно закрыто. Войдите в систему заново.";

    /// <summary>
    /// Талону отказано в обслуживании.
    /// </summary>
    public const int TICKET_REFUSED = 1000;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string TICKET_REFUSED_MESSAGE = "Талону {0} отказано в обслуживании";

    /// <summary>
    /// Талон содержится в обслуженных.
    /// </summary>
    public const int SPEAKING_TICKET_COMPLETED = 10000;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string SPEAKING_TICKET_COMPLETED_MESSAGE = "Талон №{0} уже обслужили.";

    /// <summary>
    /// Обзванный талон должен быть вызван данным сотрудником.
    /// </summary>
    public const int SPEAKING_TICKET_NOT_ACTIVE = 10001;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string SPEAKING_TICKET_NOT_ACTIVE_MESSAGE = "Талон №{0} должен быть вызван или обслуживаться Вами.";
    
    /// <summary>
    /// Код данной ошибки.
    /// </summary>
    public int Code { get; private set; }

    private object[] _parameters;

    /// <summary>
    /// Builds the error from a code and the values for its message placeholders. Only the codes
    /// listed in the switch have their parameter count checked, and the count must equal the number
    /// of placeholders in the message. A wrong count throws a plain Exception here, so the
    /// WindowException is never created. Codes not listed accept any number of parameters.
    /// </summary>
    public WindowException( int code, params object[] parameters )
    {
      Code = code;
      // Parameters are stored as given and formatted only when Message is read. A count mismatch
      // on an unchecked code therefore surfaces later, as a FormatException from Message.
      _parameters = parameters;

      // For the checked codes, passing null as the array itself fails here with
      // NullReferenceException before any count is compared.
      switch (Code)
      {
        // These three messages each have two placeholders. For example, DIFFERENT_SECTOR with 5
        // and 7 gives "TicketSectorID=5 WindowSectorID=7".
        case WINDOW_AND_ACTION_HAVE_DIFFERENT_LOGIN:
        case DIFFERENT_WORKGROUP:
        case DIFFERENT_SECTOR:
          if(parameters.Length != 2)
            throw new Exception("Необходимо указать 2 параметра для данного кода ошибки");
          break;
        // The message for this code has three placeholders: TicketID, WindowID and ActionID, in
        // that order.
        case NOT_VALID_PARAMETERS:
          if (parameters.Length != 3 )
            throw new Exception("Необходимо указать 3 параметра для данного кода ошибки");
          break;
        // Each message in this group has the single placeholder {0}, which is filled with the
        // ticket id or number.
        case YOU_WORKING_WITH_ANATHER_TICKET:
        case TICKET_HAVE_TO_WINDOW_PROCESSING_STATUS:
        case TICKET_HAVE_TO_WINDOW_WAITING_STATUS:
        case TICKET_REFUSED:
        case SPEAKING_TICKET_COMPLETED:
        case SPEAKING_TICKET_NOT_ACTIVE:
          if(parameters.Length != 1)
            throw new Exception("Необходимо указать 1 параметр для данного кода ошибки");
          break;
      }
    }

    /// <summary>
    /// Overrides Exception.Message, so the base message is never used. The text is rebuilt from
    /// Code and the stored parameters on every read.
    /// </summary>
    public override string Message
    {
      get
      {
        switch(Code)
        {
          // These codes return their text as is, and any parameters are ignored.
          case WINDOW_NEXT_ACTION_HAVE_WAITING_TICKET:
            return WINDOW_NEXT_ACTION_HAVE_WAITING_TICKET_MESSAGE;
          case WINDOW_NEXT_ACTION_HAVE_PROCESSING_TICKET:
            return WINDOW_NEXT_ACTION_HAVE_PROCESSING_TICKET_MESSAGE;
          case NO_TICKETID:
            return NO_TICKETID_MESSAGE;
          case WINDOW_HAVE_ANATHER_ACTIVE_TICKET:
            // No count is checked for this code at construction. The template needs at least two
            // values, or string.Format throws while the message is read.
            return string.Format(WINDOW_HAVE_ANATHER_ACTIVE_TICKET_MESSAGE, _parameters);
          case DIFFERENT_WINDOW:
            // Needs at least two values: the ticket's window first, then the current window.
            return string.Format(DIFFERENT_WINDOW_MESSAGE, _parameters);
          case TICKET_HAVE_TO_WINDOWS_WAITING_OR_WINDOW_PROCESSING_STATUS:
            // Needs at least one value, the ticket, for {0}.
            return string.Format(TICKET_HAVE_TO_WINDOWS_WAITING_OR_WINDOW_PROCESSING_STATUS_MESSAGE, _parameters);
          case HAS_NOT_ACTIVE_TICKET:
            return HAS_NOT_ACTIVE_TICKET_MESSAGE;
          case YOU_WORKING_WITH_ANATHER_TICKET:
            return string.Format(YOU_WORKING_WITH_ANATHER_TICKET_MESSAGE, _parameters);
          case NOT_VALID_PARAMETERS:
            return string.Format(NOT_VALID_PARAMETERS_MESSAGE, _parameters);
          case DIFFERENT_WORKGROUP:
            return string.Format(DIFFERENT_WORKGROUP_MESSAGE, _parameters);
          case DIFFERENT_SECTOR:
            return string.Format(DIFFERENT_SECTOR_MESSAGE, _parameters);
          case TICKET_HAVE_TO_WINDOW_PROCESSING_STATUS:
            return string.Format(TICKET_HAVE_TO_WINDOW_PROCESSING_STATUS_MESSAGE, _parameters);
          case TICKET_HAVE_TO_WINDOW_WAITING_STATUS:
            return string.Format(TICKET_HAVE_TO_WINDOW_WAITING_STATUS_MESSAGFE, _parameters);
          case WINDOW_NOT_LOGIN:
            return WINDOW_NOT_LOGIN_MESSAGE;
          case WINDOW_AND_ACTION_HAVE_DIFFERENT_LOGIN:
            return string.Format(WINDOW_AND_ACTION_HAVE_DIFFERENT_LOGIN_MESSAGE, _parameters);
          case TICKET_REFUSED:
            return string.Format(TICKET_REFUSED_MESSAGE, _parameters);
          case SPEAKING_TICKET_COMPLETED:
            return string.Format(SPEAKING_TICKET_COMPLETED_MESSAGE, _parameters);
          case SPEAKING_TICKET_NOT_ACTIVE:
            return string.Format(SPEAKING_TICKET_NOT_ACTIVE_MESSAGE,_parameters);
          // An unknown code produces an empty message rather than an exception.
          default:
            return ""; // Выводится для случая, когда не было определено код ошибки
        }
      }
    }
  }
}
