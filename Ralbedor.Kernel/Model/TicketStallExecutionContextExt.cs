/*
 * Holds a service's queue numbering state and issues ticket numbers from a database sequence. Load
 * must run first. It reads the service, its queue settings and its first stage from one stored
 * procedure that returns two result sets. When the queue's reset time has passed on the server
 * clock and _updateDate returns true, Load also restarts the sequence. GenerateNextNumber then
 * takes the next value of the sequence named by _queueName and pads it, with or without the queue
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Exceptions;

namespace Ralbedor.Kernel.Model
{
  public class TicketStallExecutionContextExt : ITicketStallExecutionContext
  {
    /// <summary>
    /// Load copies these queue settings from the first result row. While _queueName is null, Load
    /// has not run, and GenerateNextNumber refuses to work.
    /// </summary>
    private int _startValue;
    private int _endValue;
    private int _queueID;
    private DateTime _nextResetTime;
    private string _queueName;
    private string _queuePrefix;

    public int ServiceID { get; set; }

    public string ServiceName { get; set; }

    public int? ServiceStageID { get; set; }

    public string ServiceStageName { get; set; }

    public ServiceDestinationType ServiceStageDestinationType { get; set; }

    public string EntityID { get; set; }

    public string GenerateNextNumber( IStoreConnection connection )
    {
      if(_queueName == null)
      {
        throw new InvalidOperationException( "Данный метод нельзя вызывать если выполняемому действия не назначено название очереди");
      }

      //Обработка очереди на основе SEQUENCE (других вариантов не будет)
      int sequenceValue = 0;

      // The bracket-quoted sequence name is placed in the SQL text because NEXT VALUE FOR needs an
      // object name and cannot take a parameter.
      using(IDbCommand cmd = connection.NextCommand( $"SELECT NEXT VALUE FOR tic.{_quoteName(_queueName)} AS Value "))
      {
        cmd.CommandType = CommandType.Text;
        using(IDataReader rdr = cmd.ExecuteReader())
        {
          rdr.Read();
          sequenceValue = (int)rdr.GetValue<long>("Value");
        }
      }

      string value = sequenceValue.ToString();

      // With a prefix the value is padded to three digits, without one to four. PadLeft never
      // shortens, so prefix A and value 7 give A007, no prefix and 7 give 0007, and 12345 stays
      // 12345.
      if(_queuePrefix != null)
      {
        value = _queuePrefix + value.PadLeft(3, '0');
      }
      else
      {
        value = value.PadLeft(4, '0');
      }
      return value;
    }

    public void Load( IStoreConnection connection, int serviceID )
    {
      DateTime serverDateTime;
      //Инициализация контекста услуги.
      using( IDbCommand cmd = connection.NextCommand( "tic.TicketStallExecutionContextExt_Load" ) )
      { 
        cmd.AddParameter( "@ServiceID", SqlDbType.Int, serviceID );

        using( IDataReader reader = cmd.ExecuteReader() )
        {
          // With no service row, ServiceNotFoundException is thrown before any property is set.
          if( !reader.Read() ) throw new ServiceNotFoundException( serviceID );

          ServiceID = serviceID;
          ServiceName = reader.GetValue<string>("ServiceName");
          // The server time comes from the same row, so the reset check below compares two
          // database times, not the local clock.
          serverDateTime = reader.GetValue<DateTime>("CurrentServerTime");

          _startValue = reader.GetValue<int>("StartValue");
          _endValue = reader.GetValue<int>("EndValue");
          _queueID = reader.GetValue<int>("QueueID");
          _nextResetTime = reader.GetValue<DateTime>("NextResetTime");
          _queuePrefix = reader.GetValue<string>("QueuePrefix");
          _queueName = reader.GetValue<string>("QueueName");

          // The second result set holds the first stage. If it is empty, ServiceHasNotFirstStage
          // is thrown after the service and queue fields are already set.
          reader.NextResult();

          //Загружаем информацию о первой группе
          if(!reader.Read()) throw new ServiceHasNotFirstStage(serviceID);

          ServiceStageID = reader.GetValue<int>("ID");
          ServiceStageName = reader.GetValue<string>("Name");
          ServiceStageDestinationType = (ServiceDestinationType)reader.GetValue<int>("DestinationTypeID");
        }
      }

      // A reset is due when the stored time is at or before the server time, for example
      // NextResetTime 00:00 and server time 08:15 on the same day.
      if(_nextResetTime <= serverDateTime)
      {
        //Выполняем перезапуск таймера, но только в том случае если удастся дату обновить.
        if( _updateDate( connection ) )
        {
          // Restarting at _startValue makes the next NEXT VALUE FOR return _startValue. This
          // object's _nextResetTime keeps its old value afterwards.
          using(IDbCommand commandReload = connection.NextCommand( string.Format("ALTER SEQUENCE tic.{0} RESTART WITH {1}", _quoteName(_queueName), _startValue) ) )
          {
            commandReload.CommandType = CommandType.Text;
            commandReload.ExecuteNonQuery();
          }
        }
      }
    }

    /// <summary>
    /// Wraps a name in square brackets and doubles each closing bracket, so Q]1 becomes [Q]]1];
    /// null is returned unchanged.
    /// </summary>
    private static string _quoteName(string name)
    {
      if(name == null) return name;
      return "[" + name.Replace("]", "]]") + "]";
    }

    /// <summary>
    /// Sends the queue ID and the reset time read by Load to the procedure. It returns true only
    /// when the procedure's Result column is non-null.
    /// </summary>
    private bool _updateDate(IStoreConnection connection)
    {
      //_nextResetTime обновляет запись в ранее времени, ели обновление не произошло, то это
      //значит, что именно данный экземпляр службы выполняем данное действие.
      using( IDbCommand cmd = connection.NextCommand( "tic.TicketStall_UpdateDate" ) )
      {
        cmd.AddParameter( "@QueueID", SqlDbType.Int, _queueID );
        cmd.AddParameter( "@NextResetTime", SqlDbType.DateTime, _nextResetTime );

        using( IDataReader reader = cmd.ExecuteReader() )
        {
          reader.Read();

          return reader.GetValue<int?>("Result").HasValue;
        }
      }
    }

    #region ITicketStallExecutionContext members

    public int TicketStallID { get; set; }

    public Guid ServiceSystemID { get; set; }

    public Guid? ExtServiceSystemID { get; set; }

    public bool IsSuccess { get; set; }

    public string ResultMessage { get; set; }

    public int WindowGroupID
    {
      get { throw new NotImplementedException();}
      set { throw new NotImplementedException();}
    }

    public int PlaceID
    {
      get { throw new NotImplementedException(); }
      set { throw new NotImplementedException(); }
    }

    public long TicketID { get; set; }

    public string TicketNumber { get; set; }

    public string WindowGroupName
    {
      get { throw new NotImplementedException();}
      set { throw new NotImplementedException();}
    }

    public string WindowGroupType
    {
      get { throw new NotImplementedException(); }
      set { throw new NotImplementedException(); }
    }

    public DateTime CreateDate { get; set; }

    public List<TicketStallRoute> Routes { get; set; }

    /// <summary>
    /// Тип маршрута выполения обрабокта.
    /// </summary>
    public ServiceRouteType ServiceRouteType
    {
      get { throw new NotImplementedException();}
      set { throw new NotImplementedException();}
    }

    public bool IsServiceExtended
    {
      get { throw new NotImplementedException();}
      set { throw new NotImplementedException();}
    }

    public void Load( IStoreConnection connection )
    {
      throw new NotImplementedException();
    }

    void ITicketStallExecutionContext.GenerateNextNumber( IStoreConnection connection )
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
