using System;

namespace Ralbedor.Kernel.Exceptions
{
  public class WindowWarningException : Exception
  {
    /// <summary>
    /// Код ошибки. При вызове обработчика из бд срабатывает данный блок тогда, 
    /// когда талон уже обработан, то есть уже в ожидаемых.
    /// </summary>
    public const int TICKET_COMPLETED = 100;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string TICKET_COMPLETED_MESSAGE = "Талон {0} уже обслужили";

    /// <summary>
    /// Код ошибки. Талон обслуживается другим оператором, нельзя выполнить действие
    /// </summary>
    public const int TICKET_PROCESSING_ANOTHER_OPERATOR = 200;

    /// <summary>
    /// Сообщение для данного действия
    /// </summary>
    public const string TICKET_PROCESSING_ANOTHER_OPERATOR_MESSAGE = "Талон {0} обслуживается другим оператором";

    /// <summary>
    /// Код ошибки
    /// </summary>
    private int _warningCode;

    private object[] _parameters;

    /// <summary>
    /// No message goes to the base constructor. Message is rebuilt from the code and the parameters
    /// every time it is read.
    /// </summary>
    public WindowWarningException( int warningCode, params object[] parameters )
    {
      _warningCode = warningCode;
      _parameters = parameters;

      // Both known codes need exactly one parameter, the value shown as the ticket in {0}. Any
      // other count throws from the constructor. Codes other than these two are not checked.
      switch(_warningCode)
      {
        case TICKET_COMPLETED:
          if( parameters.Length != 1)
          {
            throw new Exception("Для данного исключения должно быть указано два параметра");
          }
          break;
        case TICKET_PROCESSING_ANOTHER_OPERATOR:
          if(parameters.Length != 1)
          {
            throw new Exception("Для данного исключения должно быть указано два параметра");
          }
          break;
      }
    }

    public override string Message
    {
      get
      {
        switch(_warningCode)
        {
          case TICKET_COMPLETED:
            return string.Format(TICKET_COMPLETED_MESSAGE, _parameters);
          case TICKET_PROCESSING_ANOTHER_OPERATOR:
            return string.Format( TICKET_PROCESSING_ANOTHER_OPERATOR_MESSAGE, _parameters );
          // Codes other than the two constants give an empty message.
          default:
            return "";
        }
      }
    }
  }
}
