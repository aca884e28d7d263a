/*
 * Reads and writes security modules together with their roles, security items, actions and the
 * links between actions and roles. GetList and Load open their own connection from the given
 * connection type and map reader rows into model objects, and Load expects five result sets in a
 * fixed order. Save and Delete each run in one transaction, and on any exception they roll back
 * and rethrow. Save captures the stored module as JSON before changing it, then saves the module
 * row. It then makes each child list match the argument by comparing it against a fresh Load, and
 * writes an audit entry through CommonController before it commits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Security.Data;
using Ralbedor.Kernel.Security.Model;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Security.Controller
{
    /// <summary>
    /// Контроллер модулей
    /// </summary>
    public class ModuleController
    {
        /// <summary>
        /// Data access for module rows, created once in the constructor and used by every method
        /// here.
        /// </summary>
        ModuleData _data;
        /// <summary>
        /// Receives the open connection at the end of Save while the transaction is still pending,
        /// so the commit or rollback comes after the audit write.
        /// </summary>
        CommonController _commonController;
        
        public ModuleController()
        {
            _data = new ModuleData();
            _commonController = new Ralbedor.Kernel.Admin.Controller.CommonController();

        }



        /// <summary>
        /// Each row becomes a Module with only Id, Name and Code filled; Roles, Actions and
        /// SecurityItems stay unset here, unlike in Load. An empty result gives an empty list, not
        /// null.
        /// </summary>
        public List<Module> GetList(IStoreConnectionType connectionType)
        {
            List<Module > list = new List<Module>();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetList(connection))
                {
                    while (reader.Read())
                    {
                        list.Add(new Module {Id=reader.GetValue<int>("Id") 
                                            ,Name = reader.GetValue<string>("Name")
                                            ,Code = reader.GetValue<string>("Code")
                                            });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a full module from five result sets read in order: the module row, its roles, its
        /// security items, its actions, then the rows that link actions to roles. The NextResult
        /// calls below must keep this order, or the columns read will not match the set the reader
        /// is on.
        /// </summary>
        public Module Load(IStoreConnectionType connectionType, int id)
        {
            Module module;
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.Load(connection,id))
                {
                    // A missing module throws instead of returning null, so callers such as Save
                    // can count on a non-null module.
                    if (!reader.Read()) throw new Exception(String.Format("Модуль с идентификатором = {0} не найден", id));
                    module = new Module
                    {
                        Id = reader.GetValue<int>("Id"),
                        Name = reader.GetValue<string>("Name"),
                        Code = reader.GetValue<string>("Code"),
                        Roles = new List<Role>(),
                        Actions = new List<Ralbedor.Kernel.Security.Model.Action>(),
                        SecurityItems = new List<SecurityItem>()
                    };

                    // Roles take ModuleId from the id argument, not from a column.
                    reader.NextResult();
                    while (reader.Read())
                    {
                        module.Roles.Add(new Role
                        {
                            Id = reader.GetValue<int>("Id"),
                            Name = reader.GetValue<string>("Name"),
                            Code = reader.GetValue<string>("Code"),
                            ModuleId = id
                        });
                    }
                    reader.NextResult();
                    while (reader.Read())
                    {
                        module.SecurityItems.Add(new SecurityItem
                        {
                            Id = reader.GetValue<int>("Id"),
                            Name = reader.GetValue<string>("Name"),
                            Code = reader.GetValue<string>("Code"),
                            ModuleId = id
                        });
                    }
                    reader.NextResult();
                    while (reader.Read())
                    {
                        module.Actions.Add(new Ralbedor.Kernel.Security.Model.Action
                        {
                            Id = reader.GetValue<int>("Id"),
                            Name = reader.GetValue<string>("Name"),
                            Code = reader.GetValue<string>("Code"),
                            SecurityItemId = reader.GetValue<int>("SecurityItemId"),
                            SecurityItemName = reader.GetValue<string>("SecurityItemName"),
                            Roles = new List<Role>()
                        });
                    }
                    // Link rows refer to an action and a role by id. Each match adds the same Role
                    // instance held in module.Roles to action.Roles, so the two lists share
                    // objects.
                    reader.NextResult();
                    while (reader.Read())
                    {
                        int actionId = reader.GetValue<int>("ActionId");
                        Ralbedor.Kernel.Security.Model.Action action = module.Actions.Find(item => item.Id == actionId);
                        // Links to an action or role that was not loaded above are skipped without
                        // error. For example, a row with ActionId 5 when no action has Id 5 adds
                        // nothing.
                        if (action == null) continue;
                        int roleId = reader.GetValue<int>("RoleId");
                        Role role = module.Roles.Find(item => item.Id == roleId);
                        if (role == null) continue;
                        action.Roles.Add(role);
                    }
                }
            }
            return module;
        }


        /// <summary>
        /// Deletes the module row through the data layer in its own transaction. Whatever happens
        /// to its roles, items and actions is left to that call.
        /// </summary>
        public void Delete(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                try {  
                    connection.BeginTransaction();
                    _data.Delete(connection, id);
                    connection.CommitTransaction();
                }
                catch (Exception) {
                    // The rollback runs before the bare throw, which rethrows the original
                    // exception with its stack trace.
                    connection.RollbackTransaction();
                    throw;
                }
            }
        }


        /// <summary>
        /// Inserts or updates a module, makes the stored roles, security items and actions match
        /// the lists on the argument, and returns the module id. The argument is changed in place:
        /// module.Id and each child's Id and ModuleId are overwritten with the stored values.
        /// </summary>
        public int Save(IStoreConnectionType connectionType, Module module, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                try {
                    string jsonOld=null;
                    // The earlier state is captured before the transaction begins. For a new
                    // module jsonOld stays null, so the log entry has no old state. Load is called
                    // with the open connection in the connection-type position.
                    if (module.Id > 0) {
                        Module oldModule= Load(connection, module.Id);
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        jsonOld=js.Serialize(oldModule);
                    }

                    ActionType actionType;
                    // An Id of 0 or below means create and anything above means modify. For
                    // example, Id 0 gives Create and Id 12 gives Modify.
                    if (module.Id <= 0)
                    {
                        actionType = ActionType.Create;
                    }
                    else
                    {
                        actionType = ActionType.Modify;
                    }
                    connection.BeginTransaction();
                    // From here on the id returned by the save is used; for a new module it is the
                    // newly assigned id that every child row below needs.
                    module.Id = _data.Save(connection, module);


                    //Роли
                    //удаление
                    RoleData roleData = new RoleData();
                    // Reloaded after the module row is saved, so for an existing module it holds
                    // the children as they were before this save.
                    Module storedModule = Load(connection, module.Id);
                    // Each stored role whose Id is not in module.Roles is deleted. New roles with
                    // Id 0 or below never match a stored id, so this loop does not touch them. The
                    // loop only deletes from the store and leaves the list unchanged.
                    for (int i = storedModule.Roles.Count - 1; i >= 0; --i)
                    {
                        if (!module.Roles.Exists(item => item.Id == storedModule.Roles[i].Id))
                        {
                            roleData.Delete(connection,storedModule.Roles[i].Id);
                        }
                    }
                    //добавление
                    foreach (Role role in module.Roles)
                    {
                        // Every role in the argument is saved, new or existing, and gets its
                        // stored Id back. This must come before the action loop, which relies on
                        // these ids.
                        role.ModuleId = module.Id;
                        role.Id = roleData.Save(connection, role);
                    }

                    //категории безопасности
                    //удаление
                    SecurityItemData securityItemData = new SecurityItemData();
                    // Same removal rule as for roles, matched by Id.
                    for (int i = storedModule.SecurityItems.Count - 1; i >= 0; --i)
                    {
                        if (!module.SecurityItems.Exists(item => item.Id == storedModule.SecurityItems[i].Id))
                        {
                            securityItemData.Delete(connection,storedModule.SecurityItems[i].Id);
                        }
                    }
                    //добавление
                    foreach (SecurityItem securityItem in module.SecurityItems)
                    {
                        securityItem.ModuleId = module.Id;
                        securityItem.Id = securityItemData.Save(connection, securityItem);
                    }

                    //Действия
                    //удаление
                    ActionData actionData = new ActionData();
                    // Actions missing from module.Actions are deleted before the remaining ones
                    // are saved.
                    for (int i = storedModule.Actions.Count - 1; i >= 0; --i)
                    {
                        if (!module.Actions.Exists(item => item.Id == storedModule.Actions[i].Id))
                        {
                            actionData.Delete(connection,storedModule.Actions[i].Id);
                        }
                    }
                    //добавление
                    foreach (Ralbedor.Kernel.Security.Model.Action action in module.Actions)
                    {
                        //если редактируем, то удаляем все связанные роли
                        if (action.Id > 0) {
                            // The links of an existing action are cleared and rebuilt from
                            // action.Roles below, so a role taken off the list loses its link.
                            actionData.ClearRoles(connection, action.Id);
                        }
                        action.Id = actionData.Save(connection, action);
                        //добавляем роли
                        foreach (Role role in action.Roles)
                        {
                            // A role on an action with no id is matched to a module role by Code;
                            // by now that module role carries the id assigned in the role loop. If
                            // no module role has that Code, Find returns null and reading Id
                            // throws, which rolls back the whole save.
                            if (role.Id <= 0)
                            { //если роль была добавлена в таблице ролей, то у нее отсутствует идетификатор
                                role.Id = module.Roles.Find(item => item.Code == role.Code).Id;
                            }
                            actionData.AddRole(connection,action.Id, role.Id);
                        }
                    }

                    //журлирование
                    _commonController.WriteLog(connection, "Module", actionType, module.Id.ToString(), login, null, jsonOld);

                    // The commit comes after the audit write, so an exception from WriteLog also
                    // rolls back the module changes.
                    connection.CommitTransaction();
                    return module.Id;
                }
                catch (Exception) {
                    // Any failure, including the snapshot Load, ends here; the original exception
                    // is rethrown after the rollback.
                    connection.RollbackTransaction();
                    throw;
                }
            }
        }

        
    }
}
