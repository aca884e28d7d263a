/*
 * Handles the operator-window side of ticket processing: window settings and ticket lists, login
 * and logout, pause and resume, announcement settings, and ticket actions. ExecuteAction loads a
 * WindowExecutionContext, records work time, and runs a built-in action chosen by TicketAction. It
 * then runs an optional plug-in sub-action, and on success writes history and queue time, all
 * before one commit. The built-in actions and the plug-in table are built once in the static
 * constructor and shared by every instance. Read methods open one connection per call and map
 * reader columns by name.
 */
using System;
using System.Collections.Generic;
using Ralbedor.Kernel.Model;
using System.Data;
using System.Diagnostics;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Action.Window;
using Ralbedor.Kernel.Exceptions;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace Ralbedor.Kernel.Controller
{
	internal class WindowController
	{
        /// <summary>
        /// These handlers are static, so one instance of each is shared by every WindowController
        /// and by every call to ExecuteAction.
        /// </summary>
        private static Next _nextAction;
        private static Start _startAction;
        private static Complete _completeAction;
        private static Refuse _refuseAction;
        private static HoldOver _holdOverAction;
        private static TakeHoldOver _takeHoldOverAction;
        private static CallTicket _callTicketAction;
        private static HoldOverToQueue _holdOverToQueueAction;
        /// <summary>
        /// Plug-in actions keyed by their SystemID, filled once in the static constructor.
        /// ExecuteAction looks up context.WindowSubActionID here.
        /// </summary>
        private static Dictionary<Guid, IWindowAction> _windowActions;

	    private WindowData _data;
        /// <summary>
        /// Not set in the constructor; ExecuteAction assigns a new TicketHistoryController each
        /// time an action succeeds.
        /// </summary>
        private TicketHistoryController _historyController;

        /// <summary>
        /// Searches the AppDomain's RelativeSearchPath when it is set, otherwise the process's
        /// current directory, for assemblies whose file names match Ralbedor.*. Every exported
        /// IWindowAction found there is collected.
        /// </summary>
        static WindowController()
        {
            var catalog = new AggregateCatalog(
                AppDomain.CurrentDomain.RelativeSearchPath != null
                    ? new DirectoryCatalog(AppDomain.CurrentDomain.RelativeSearchPath, "Ralbedor.*")
                    : new DirectoryCatalog(".", "Ralbedor.*"));

            var container = new CompositionContainer(catalog);
            var windowActions = container.GetExportedValues<IWindowAction>();

            _windowActions = new Dictionary<Guid, IWindowAction>();

            if (windowActions != null)
            {
                foreach (var action in windowActions)
                {
                    // Dictionary.Add throws on a duplicate SystemID. Inside a static constructor
                    // that surfaces as a TypeInitializationException, and the type cannot be used
                    // afterwards.
                    _windowActions.Add(action.SystemID, action);
                }
            }

            _nextAction = new Next();
            _startAction = new Start();
            _refuseAction = new Refuse();
            _completeAction = new Complete();
            _callTicketAction = new CallTicket();
            _holdOverAction = new HoldOver();
            _takeHoldOverAction = new TakeHoldOver();
            _holdOverToQueueAction = new HoldOverToQueue();
        }

		internal WindowController()
		{			
			_data = new WindowData();
		}		

		/// <summary>
		/// Reads two result sets from WindowData.GetSettings. The first row holds the window's
		/// settings; if there is no row, the window is unknown and WindowNotRegisteredException is
		/// thrown. The second set lists refuse reasons, possibly none.
		/// </summary>
		internal WindowSettings GetSettings(IStoreConnectionType connectionType, int windowID)
		{
            var settings = new WindowSettings();

			using (IStoreConnection connection = connectionType.CreateConnection())
			{
                using (IDataReader reader = _data.GetSettings(connection, windowID))
                {
                    if (!reader.Read())
                    {
                        throw new WindowNotRegisteredException(windowID);
                    }

                    settings.ID = Sql.GetValue<int>(reader, "ID");
                    settings.Number = Sql.GetValue<int>(reader, "Number");
                    settings.SectorFullName = Sql.GetValue<string>(reader, "SectorFullName");
                    settings.SectorId = Sql.GetValue<int?>(reader, "SectorID");
                    settings.GroupName = Sql.GetValue<string>(reader, "GroupName");
                    settings.TypeName = Sql.GetValue<string>(reader, "TypeName");
                    // QueueType is stored as an integer and cast directly. A value with no
                    // matching WindowQueueType member is kept as an undefined enum value, not
                    // rejected.
                    settings.QueueType = (WindowQueueType)Sql.GetValue<int>(reader, "QueueType");
                    // Zone is filled from the SecurityRole column.
                    settings.Zone = Sql.GetValue<string>(reader, "SecurityRole");
                    settings.MaxIdleTime = Sql.GetValue<int>(reader, "MaxIdleTime");
                    settings.MaxWaitingTime = Sql.GetValue<int>(reader, "MaxWaitingTime");
                    settings.MaxProcessingTime = Sql.GetValue<int>(reader, "MaxProcessingTime");
                    settings.LastActionDate = Sql.GetValue<DateTime>(reader, "LastActivity");
                    settings.CurrentOperator = Sql.GetValue<string>(reader, "CurrentOperator");

                    settings.RefuseReasons = new List<TicketRefuseReason>();

                    // Moves to the second result set; each of its rows becomes one
                    // TicketRefuseReason.
                    reader.NextResult();

                    while (reader.Read())
                    {
                        settings.RefuseReasons.Add(
                            new TicketRefuseReason()
                            {
                                ID = Sql.GetValue<int>(reader, "ID"),
                                Name = Sql.GetValue<string>(reader, "Name"),
                                RequireComment = Sql.GetValue<bool>(reader, "RequireComment")
                            }
                        );
                    }
                }                
			}

            return settings;
		}
		
		/// <summary>
		/// GetWindowList, GetWindowHoldOverList and GetSectorList differ only in the WindowData
		/// query they call. An empty result gives an empty list, never null.
		/// </summary>
		internal List<WindowTicket> GetWindowList(IStoreConnectionType connectionType, int windowID)
		{
			var list = new List<WindowTicket>();

			using (IStoreConnection connection = connectionType.CreateConnection())
			{
                using (IDataReader reader = _data.GetWindowList(connection, windowID))
                {
                    _fillTicketList(reader, list);
                }
			}

			return list;
		}

        internal List<WindowTicket> GetWindowHoldOverList(IStoreConnectionType connectionType, int windowID)
        {
            var list = new List<WindowTicket>();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetWindowHoldOverList(connection, windowID))
                {
                    _fillTicketList(reader, list);
                }
            }

            return list;
        }

        /// <summary>
        /// Takes a window ID, not a sector ID; WindowData.GetSectorList resolves which tickets
        /// belong here.
        /// </summary>
        internal List<WindowTicket> GetSectorList(IStoreConnectionType connectionType, int windowID)
        {
            var list = new List<WindowTicket>();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetSectorList(connection, windowID))
                {
                    _fillTicketList(reader, list);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the first row only, or null when nothing matches the number for this window. Any
        /// further matches are read and discarded.
        /// </summary>
        internal WindowTicket FindTicketByNumber(IStoreConnectionType connectionType, int windowID, string ticketNumber)
        {
            var list = new List<WindowTicket>();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.FindTicketByNumber(connection, windowID, ticketNumber))
                {
                    _fillTicketList(reader, list);
                }
            }

            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Order of steps: load the context, write work time, capture the ticket's status, and
        /// begin the transaction. Then run the built-in action and any sub-action. On success,
        /// write history and queue time. Finally copy the outcome to the result and commit. An
        /// exception after BeginTransaction skips the commit, and the connection is disposed
        /// uncommitted.
        /// </summary>
        internal WindowActionResult ExecuteAction(IStoreConnectionType connectionType, long? ticketID, int windowID, TicketAction action, int userID, object actionParameter = null)
        {           
            var result = new WindowActionResult
            {
                IsSuccess = false
            };            
            
            var context = new WindowExecutionContext();
            context.CallingUserID = userID;
            context.CallingWindowID = windowID;
            context.TicketID = ticketID;
            context.WindowAction = action;
            // The parameter is optional and reaches the action only through the context.
            context.ActionParameter = actionParameter;

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // The context is loaded before the transaction begins and before any action runs.
                context.Load(connection);

                // Written before BeginTransaction, so the work time is not part of the transaction
                // the action runs in.
                _data.WriteWorkTime(connection, windowID);

                // Status as it was before the action runs; it later decides whether queue time is
                // written. It is captured here because the action receives the same context and
                // can change TicketStatus.
                TicketStatus historyState = context.TicketStatus;
                connection.BeginTransaction();

                BaseAction windowAction = null;

                // Picks the shared built-in handler for the action. HoldOverRefuse and any other
                // unlisted value throws WindowUnknowActionException after the transaction has
                // already begun.
                switch (action)
                {
                    case TicketAction.Next:
                        windowAction = _nextAction;
                        break;
					case TicketAction.Start:
                        windowAction = _startAction;
                        break;
                    case TicketAction.Complete:
                        windowAction = _completeAction;
                        break;
                    case TicketAction.Refuse:
                        windowAction = _refuseAction;
                        break;
					case TicketAction.CallTicket:
						windowAction = _callTicketAction;
						break;
                    case TicketAction.HoldOver:
                        windowAction = _holdOverAction;
                        break;
                    case TicketAction.TakeHoldOver:
                        windowAction = _takeHoldOverAction;
                        break;
                    case TicketAction.HoldOverToQueue:
                        windowAction = _holdOverToQueueAction;
                        break;
                    default: 
                        throw new WindowUnknowActionException(action);
                }

                windowAction.Execute(connection, context);

                // A built-in action can set WindowSubActionID to chain a plug-in action found at
                // startup. An ID missing from _windowActions throws
                // WindowSubActionNotFoundException, so neither history nor the commit happens.
                if ( context.WindowSubActionID.HasValue )
                {
                    if ( _windowActions.ContainsKey ( context.WindowSubActionID.Value ) )
                    {
                        _windowActions[context.WindowSubActionID.Value].Execute(connection, context);
                    }
                    else
                    {
                        throw new WindowSubActionNotFoundException(context.WindowSubActionID.Value);
                    }                    
                }

                // Success is read only after both the built-in action and any sub-action have run
                // on the same context.
                if (context.IsSuccess)
                {
                    // Overdue time is how far ProcessingTime exceeds the limit for this kind of
                    // action, or 0 when within it. Example for Next: MaxIdleTime 60 and
                    // ProcessingTime 75 give 75 - 60 = 15. Refuse, HoldOver and HoldOverToQueue
                    // always record 0.
                    int ticketIdleTime = 0;

                    switch (action)
                    {
                        case TicketAction.Next:
                        case TicketAction.TakeHoldOver:
                        case TicketAction.CallTicket:
                            if (context.MaxIdleTime < context.ProcessingTime)
                            {
                                ticketIdleTime = context.ProcessingTime - context.MaxIdleTime;
                            }
                            break;

                        case TicketAction.Start:
                            if (context.MaxWaitingTime < context.ProcessingTime)
                            {
                                ticketIdleTime = context.ProcessingTime - context.MaxWaitingTime;
                            }
                            break;
                        case TicketAction.Complete:
                            // For Complete, the ticket's own processing time is added first, so
                            // both the overdue check and the history record use the sum. Example:
                            // ProcessingTime 20 plus TicketTimeProcessing 100 gives 120; with
                            // MaxProcessingTime 90 the overdue time is 30.
                            context.ProcessingTime += context.TicketTimeProcessing;

                            if (context.MaxProcessingTime < context.ProcessingTime)
                            {
                                ticketIdleTime = context.ProcessingTime - context.MaxProcessingTime;
                            }
                            break;
                      }                   

                    _historyController = new TicketHistoryController();

                    // A held-over ticket sent back to the queue that ends up Refused is logged as
                    // HoldOverRefuse. Only the history record sees the changed action, since the
                    // handler has already run.
                    if (action == TicketAction.HoldOverToQueue && context.TicketStatus == TicketStatus.Refused)
                    {
                        action = TicketAction.HoldOverRefuse;
                    }

                    // The stage is optional; without a current stage, null goes to both the
                    // history record and the queue time.
                    int? currentTicketServiceStage = null;
                    if (context.CurrentServiceStage != null) {
                      currentTicketServiceStage = context.CurrentServiceStage.ID;
                    }
                    
                    // Needs context.TicketID on success; TicketID.Value throws
                    // InvalidOperationException if it is still null.
                    int historyID = _historyController.WriteWindowAction(
                            connection,
                            context.TicketServiceID,
                            currentTicketServiceStage,
			                context.TicketID.Value,
                            action,
                            windowID,
                            context.ProcessingTime,
                            ticketIdleTime,
                            userID
                    );
					
					// The action gets the new history ID after the record is written, still inside
					// the same transaction.
					windowAction.ExecutionCompleted(connection, context, historyID);					

					// Queue time is written only for tickets that were Walking before the action.
					// This uses the captured status, not whatever the action set.
					if (historyState == TicketStatus.Walking)
					{
						_data.WriteQueueTime(
                            connection,
                            context.TicketWindowGroupID,
                            windowID,
                            context.TicketServiceID,
                            currentTicketServiceStage,
							context.TicketID.Value);
					}					
                }
                else
                {
                    // A failure caused by an empty queue is not traced; other failures log the
                    // context's message.
                    if (!context.IsQueueEmpty)
                    {
                        Trace.TraceError(context.Message);
                    }
                }

                // Message and IsQueueEmpty are returned for failures too. The ticket and monitor
                // fields below are filled only on success.
                result.IsSuccess = context.IsSuccess;
                result.Message = context.Message;
                result.IsQueueEmpty = context.IsQueueEmpty;

                if (result.IsSuccess)
                {
                    result.Number = context.TicketNumber;
		            result.TicketID = context.TicketID.Value;                    
                    result.WindowMonitorSystemID = context.WindowMonitorSystemID;
                    result.IsSuccess = context.IsSuccess;
                    result.Port = context.Port;
                    result.ServiceName = context.ServiceName;
                    result.CallingWindowNumber = context.CallingWindowNumber;
                    result.IpAddress = context.IpAddress;
                    result.SectorID = context.CallingWindowSectorID;
                    result.ShowMode = context.ShowMode;
                }

                // The commit also runs when the action reported failure, so anything the action
                // wrote before failing is kept.
                connection.CommitTransaction();
            }            

            return result;
        }

		/// <summary>
		/// Reads the window's show mode and monitor address from the row WindowData.Login returns,
		/// inside a transaction. No row means the window is unknown, and the exception leaves the
		/// transaction uncommitted.
		/// </summary>
		public WindowLogonLogoutResult Login(IStoreConnectionType connectionType, int windowID, int userID)
		{
			WindowLogonLogoutResult result = new WindowLogonLogoutResult();

			using (IStoreConnection connection = connectionType.CreateConnection())
			{
                connection.BeginTransaction();
				
                using (IDataReader reader = _data.Login(connection, windowID, userID))
				{
					if (!reader.Read())
					{
						// Окно не найдено 
						throw new WindowNotRegisteredException(windowID);
					}

					result.ShowMode = (WindowShowMode)Sql.GetValue<int>(reader, "WindowShowModeID");					
					result.IP = Sql.GetValue<string>(reader, "IP");
                    result.Port = Sql.GetValue<int?>(reader, "Port");
                    result.SystemMonitorID = Sql.GetValue<Guid?>(reader, "WindowMonitorSystemID");                    
					result.WindowNumber = Sql.GetValue<int>(reader, "Number").ToString();
				}

                connection.CommitTransaction();
			}

			// The window number is zero-padded to at least two characters: window 7 becomes "07"
			// and window 12 stays "12". Logout returns the number unpadded.
			result.WindowNumber = result.WindowNumber.PadLeft(2, '0');			

			return result;
		}		
		
		/// <summary>
		/// Same column mapping as Login, but with no transaction and no padding of the window
		/// number.
		/// </summary>
		public WindowLogonLogoutResult Logout(IStoreConnectionType connectionType, int windowID, int userID)
		{
			var result = new WindowLogonLogoutResult();			

			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				using (IDataReader reader = _data.Logout(connection, windowID, userID))
				{
					if (!reader.Read())
					{
						// Окно не найдено 
						throw new WindowNotRegisteredException(windowID);
					}

					result.ShowMode = (WindowShowMode)Sql.GetValue<int>(reader, "WindowShowModeID");					
					result.IP = Sql.GetValue<string>(reader, "IP");
                    result.Port = Sql.GetValue<int?>(reader, "Port");
                    result.SystemMonitorID = Sql.GetValue<Guid?>(reader, "WindowMonitorSystemID");                        
					result.WindowNumber = Sql.GetValue<int>(reader, "Number").ToString();
				}
			}

			return result;
		}

		/// <summary>
		/// Returns null, with all out values null, when the window has no active ticket. Otherwise
		/// the first row supplies both the ticket and the monitor's ID, IP and port.
		/// </summary>
		public WindowTicket GetCurrentActiveTicket(IStoreConnectionType connectionType, int windowID, out Guid? windowMonitorSystemID, out string ip, out int? port)
		{
			port = null;
			ip = null;
			windowMonitorSystemID = null;

			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				using (IDataReader reader = _data.GetCurrentActiveTicket(connection, windowID))
				{
					if (reader.Read())
					{
						windowMonitorSystemID = Sql.GetValue<Guid?>(reader, "WindowMonitorSystemID");
						ip = Sql.GetValue<string>(reader, "IP");
						port = Sql.GetValue<int?>(reader, "Port");

						return new WindowTicket()
						{
							TicketID = Sql.GetValue<long>(reader, "ID"),
							Number = Sql.GetValue<string>(reader, "Number"),
							ServiceName = Sql.GetValue<string>(reader, "ServiceName"),
							WindowID = Sql.GetValue<int>(reader, "WindowID"),
							Status = (TicketStatus)Sql.GetValue<int>(reader, "StateID"),
                            WindowNumber = Sql.GetValue<int>(reader, "WindowNumber")
						};
					}
				}
			}

			return null;
		}

		/// <summary>
		/// WindowData.Pause returns -1 for failure. Any other value, including 0, counts as
		/// success, and the timeout itself is discarded; Resume follows the same rule.
		/// </summary>
		internal bool Pause(IStoreConnectionType connectionType, int windowID)
		{
		    using (IStoreConnection connection = connectionType.CreateConnection()) 
			{
				int resumeTimeout = _data.Pause(connection, windowID);
				return (resumeTimeout != -1);
			}
		}

		internal bool Resume(IStoreConnectionType connectionType, int windowID)
		{
			using (IStoreConnection connection = connectionType.CreateConnection())
			{
				int resumeTimeout = _data.Resume(connection, windowID);
				return (resumeTimeout != -1);
			}
		}

	    /// <summary>
	    /// Builds the data for announcing a ticket. The first result set describes the ticket and
	    /// the window, and a missing row raises TicketNotFoundException. The second set lists the
	    /// monitors to announce on.
	    /// </summary>
	    internal SpeakingSettings GetSpeakingSettings(IStoreConnectionType connectionType, long ticketID, int windowID)
        {
            var settings = new SpeakingSettings
            {
                SpeakingMonitors = new List<SpeakingMonitor>()
            };
           
            int? ticketWindowGroup;
            int? windowWindowGroup;
            TicketStatus ticketStatus;
		    bool isNewAlg;

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetSpeakingSettings(connection, ticketID, windowID))
                {
                    if (reader.Read())
                    {
                        // Leading zeros are stripped: "007" becomes "7", and an all-zero number
                        // becomes an empty string.
                        settings.TicketNumber = Sql.GetValue<string>(reader, "TicketNumber").TrimStart(new char[] { '0' });
                        settings.WindowNumber = Sql.GetValue<int>(reader, "WindowNumber").ToString();
                        settings.VoiceMessage = Sql.GetValue<string>(reader, "VoicePattern");
                        ticketWindowGroup = Sql.GetValue<int?>(reader, "TicketWindowGroupID");
                        windowWindowGroup = Sql.GetValue<int?>(reader, "WindowWindowGroupID");
                        ticketStatus = (TicketStatus)Sql.GetValue<int>(reader, "StateID");
						isNewAlg = Sql.GetValue<bool>(reader, "IsNewAlg");
                    }
                    else
                    {
						// Талон не найден
                        throw new TicketNotFoundException(ticketID);
					}

                    // Moves to the monitor result set; each row adds one SpeakingMonitor with its
                    // IP and optional port.
                    reader.NextResult();

                    while (reader.Read())
                    {
                        settings.SpeakingMonitors.Add(
                            new SpeakingMonitor()
                                {
                                    IPAdress = Sql.GetValue<string>(reader, "IP"),
                                    Port = Sql.GetValue<int?>(reader, "Port")
                                }
                            );
                    }
                }
            }

	        // Checks run only when IsNewAlg is false, after the reader and connection are closed.
	        // The ticket must share the window's window group and be WindowWaiting or
	        // WindowHoldOver. Otherwise a WindowException carrying the stripped ticket number is
	        // thrown.
	        if (!isNewAlg)
	        {
                // A missing group on either side counts as a mismatch and is reported as
                // SPEAKING_TICKET_COMPLETED.
                if (!ticketWindowGroup.HasValue || !windowWindowGroup.HasValue ||
					ticketWindowGroup.Value != windowWindowGroup.Value)
                {
			        throw new WindowException(WindowException.SPEAKING_TICKET_COMPLETED, settings.TicketNumber);
                }

                if (ticketStatus != TicketStatus.WindowWaiting && ticketStatus != TicketStatus.WindowHoldOver)
                {
			        throw new WindowException(WindowException.SPEAKING_TICKET_NOT_ACTIVE, settings.TicketNumber);
                }
	        }

	        return settings;
        }

	    /// <summary>
	    /// Appends one WindowTicket per remaining row and leaves the reader at its end. WindowID is
	    /// read as nullable here, so rows without a window are accepted. StateID is cast directly
	    /// to TicketStatus.
	    /// </summary>
	    private void _fillTicketList(IDataReader reader, List<WindowTicket> list)
        {
            while (reader.Read())
            {
                list.Add(new WindowTicket
                {
                    TicketID = Sql.GetValue<long>(reader, "ID"),
                    Number = Sql.GetValue<string>(reader, "Number"),
                    ServiceName = Sql.GetValue<string>(reader, "ServiceName"),
                    WindowID = Sql.GetValue<int?>(reader, "WindowID"),
                    Status = (TicketStatus)Sql.GetValue<int>(reader, "StateID"),
                    WindowNumber = Sql.GetValue<int>(reader, "WindowNumber")
                });
            }
        }
	}
}
