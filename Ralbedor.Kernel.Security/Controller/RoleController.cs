/*
 * Reads roles for listing, each tagged with the module it belongs to. Both methods open a
 * connection from the given connection type and map reader rows into Role objects.
 * GetListWithActions also reads a second result set and attaches reduced action records to the
 * matching roles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Data;
using Ralbedor.Kernel.Security.Model;

namespace Ralbedor.Kernel.Security.Controller
{
    /// <summary>
    /// Контроллер ролей
    /// </summary>
    public class RoleController
    {
        /// <summary>
        /// Data access for role queries, used by both methods.
        /// </summary>
        RoleData _data;
        
        public RoleController()
        {
            _data = new RoleData();
        }

        /// <summary>
        /// Actions stays unset on each role here; GetListWithActions is the method that fills it.
        /// </summary>
        public List<Role> GetList(IStoreConnectionType connectionType)
        {
            List<Role> list = new List<Role>();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetList(connection))
                {
                    while (reader.Read())
                    {
                        list.Add(new Role
                        {
                            Id = reader.GetValue<int>("Id"),
                            Name = reader.GetValue<string>("Name"),
                            Code = reader.GetValue<string>("Code"),
                            ModuleId = reader.GetValue<int>("ModuleId"),
                            ModuleName = reader.GetValue<string>("ModuleName")
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Reads two result sets: the role rows first, then one row for each role-action pair.
        /// </summary>
        public List<Role> GetListWithActions(IStoreConnectionType connectionType)
        {
            List<Role> list = new List<Role>();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetListWithActions(connection))
                {
                    while (reader.Read())
                    {
                        list.Add(new Role
                        {
                            Id = reader.GetValue<int>("Id"),
                            Name = reader.GetValue<string>("Name"),
                            Code = reader.GetValue<string>("Code"),
                            ModuleId = reader.GetValue<int>("ModuleId"),
                            ModuleName = reader.GetValue<string>("ModuleName"),
                            Actions=new List<Ralbedor.Kernel.Security.Model.Action>()
                        });
                    }
                    reader.NextResult();
                    while(reader.Read()) {
                        int roleId = reader.GetValue<int>("RoleId");
                        // Each pair row is matched by RoleId to a role already read, using a
                        // linear search. Rows for roles that are not in the first set are skipped.
                        Role role=list.Find(item=>item.Id==roleId);
                        if (role==null) continue;
                        // Only SecurityItemName, and Code and Name from the ActionCode and
                        // ActionName columns, are filled. The action's Id, SecurityItemId and
                        // Roles stay unset.
                        Ralbedor.Kernel.Security.Model.Action action=new Ralbedor.Kernel.Security.Model.Action
                        {
                            SecurityItemName=reader.GetValue<string>("SecurityItemName"),
                            Code=reader.GetValue<string>("ActionCode"),
                            Name=reader.GetValue<string>("ActionName")
                        };
                        role.Actions.Add(action);
                    }
                }
            }
            return list;
        }
    }
}
