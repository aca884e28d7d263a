/*
 * Gives the admin area the shared audit log, the entity history built from it, and two lookups:
 * entity presence flags and the menu. Each public method takes a connection type and opens a fresh
 * connection for that one call only. The connection is disposed when the call ends, so no
 * connection state is kept between calls. The read methods drain the data reader into plain model
 * objects. Both history queries share CreateEntityHistoryItem, so their rows map the same way.
 */
using System;
using System.Collections.Generic;

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Data;
using System.Data;

using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Controller
{
    public class CommonController
    {
        private CommonData _data;

        public CommonController()
        {
            _data = new CommonData();
        }

        /// <summary>
        /// Logs a login or logout under the entity name "Account" with no entity id or comment.
        /// isLogout chooses the action type.
        /// </summary>
        public void AccountAction(IStoreConnectionType connectionType, string login, bool isLogout)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                _data.WriteLog(connection, "Account", isLogout ? ActionType.Logout : ActionType.Login, null, login, null);
            }
        }

        /// <summary>
        /// Lets callers without an open connection write a log entry. entityState is null when
        /// omitted, so no snapshot is stored.
        /// </summary>
        public void WriteLog(IStoreConnectionType connectionType, string entityName, ActionType actionType, string entityId, string login, string comment, string entityState = null)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                _data.WriteLog(connection, entityName, actionType, entityId, login, comment, entityState);
            }
        }

        /// <summary>
        /// Returns the log rows for one entity name, narrowed by dayCount in the data layer. The
        /// list is empty when nothing matches.
        /// </summary>
        public List<EntityHistoryItem> GetHistory(IStoreConnectionType connectionType, string entityName, int dayCount)
        {
            var list = new List<EntityHistoryItem>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetHistory(connection, entityName, dayCount))
                {
                    while (reader.Read())
                    {
                        list.Add(CreateEntityHistoryItem(entityName, reader));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Maps rows the same way as GetHistory but bounded by start and an optional end. A null
        /// end is passed to the data layer unchanged.
        /// </summary>
        public List<EntityHistoryItem> GetHistoryForPeriod(IStoreConnectionType connectionType, string entityName, DateTime start, DateTime? end)
        {
            var list = new List<EntityHistoryItem>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetHistoryForPeriod(connection, entityName, start, end))
                {
                    while (reader.Read())
                    {
                        list.Add(CreateEntityHistoryItem(entityName, reader));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// The entity name comes from the argument, not from the row, so every item in one list
        /// carries the requested name.
        /// </summary>
        private static EntityHistoryItem CreateEntityHistoryItem(string entityName, IDataReader reader)
        {
            return new EntityHistoryItem()
            {
                Id = reader.GetValue<int>("Id"),
                EntityName = entityName,
                ActionType = (ActionType)reader.GetValue<int>("ActionType"),
                ActionDate = reader.GetValue<DateTime>("ActionDate"),
                EntityId = reader.GetValue<string>("EntityId"),
                EntityState = reader.GetValue<string>("EntityState"),
                Login = reader.GetValue<string>("Login")
            };
        }

        /// <summary>
        /// Returns the state string that the data layer gives for the log entry id.
        /// </summary>
        public string GetNextState(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                return _data.GetNextState(connection, id);
            }
        }

        /// <summary>
        /// Only the first row of the result is read. Its two boolean columns become the turnstile
        /// and infomat flags.
        /// </summary>
        public CheckEntitiesPresenceResult CheckEntitiesPresence(IStoreConnectionType connectionType)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.CheckEntitiesPresence(connection))
                {
                    reader.Read();
                    return new CheckEntitiesPresenceResult()
                    {
                        TurnstileExist = reader.GetValue<bool>("TurnstileExist"),
                        InfomatExist = reader.GetValue<bool>("InfomatExist")
                    };
                }
            }
        }

        /// <summary>
        /// The list stays flat. Hierarchy is expressed only through ParentId, which is nullable for
        /// rows without a parent, and ordering through Order.
        /// </summary>
        public List<MenuItem> GetMenu(IStoreConnectionType connectionType)
        {
            List<MenuItem> items;
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetMenu(connection))
                {
                    items = new List<MenuItem>();
                    while (reader.Read())
                    {
                        items.Add(new MenuItem()
                        {
                            Id = reader.GetValue<int>("Id"),
                            ParentId = reader.GetValue<int?>("ParentId"),
                            Url = reader.GetValue<string>("Url"),
                            Name = reader.GetValue<string>("Name"),
                            Order = reader.GetValue<int>("Order"),
                            Tooltip = reader.GetValue<string>("Tooltip"),
                            Permissions = reader.GetValue<string>("Permissions")
                        });
                    }
                }
                    
            }

            return items;
        }
    }
}
