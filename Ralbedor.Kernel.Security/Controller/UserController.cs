/*
 * Reads, saves and checks user accounts along with their roles and the actions those roles grant.
 * All reading goes through CreateUser, which maps the user row and then moves the reader into the
 * roles result set, so callers must allow for that position before reading further. Save,
 * ChangePassword, DeactivateUser and ReactivateUser capture the current user as JSON (Save only
 * for an existing user). Each then changes the store in one transaction, writes an audit entry
 * through CommonController and commits, rolling back and rethrowing on error. Delete uses a
 * transaction but writes no audit entry. CheckUser checks a login and password against the stored
 * hash and reports whether the account is inactive or its password must change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Security.Data;
using Ralbedor.Kernel.Security.Model;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Web.Helpers;

namespace Ralbedor.Kernel.Security.Controller
{
    /// <summary>
    /// Контроллер пользователей
    /// </summary>
    public class UserController
    {
        UserData _data;
        /// <summary>
        /// Audit writer used by every write method except Delete.
        /// </summary>
        CommonController _commonController;
        
        public UserController()
        {
            _data = new UserData();
            _commonController = new Ralbedor.Kernel.Admin.Controller.CommonController();
        }

        /// <summary>
        /// List rows carry no roles and no password; Roles stays unset.
        /// </summary>
        public List<User> GetList(IStoreConnectionType connectionType)
        {
            List<User> list = new List<User>();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetList(connection))
                {
                    while (reader.Read())
                    {
                        list.Add(new User
                        {
                            Id = reader.GetValue<int>("Id"),
                            Login = reader.GetValue<string>("Login"),
                            FirstName = reader.GetValue<string>("FirstName"),
                            LastName = reader.GetValue<string>("LastName"),
                            MiddleName = reader.GetValue<string>("MiddleName"),
                            PasswordLastChanged = reader.GetValue<DateTime>("PasswordLastChanged"),
                            PasswordPeriod = reader.GetValue<int?>("PasswordPeriod"),
                            PasswordNeedReset = reader.GetValue<bool>("PasswordNeedReset"),
                            IsActive = reader.GetValue<bool>("IsActive")
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Reads three result sets: the user row, the user's roles (consumed inside CreateUser) and
        /// the role-action rows.
        /// </summary>
        public User Load(IStoreConnectionType connectionType, int id)
        {
            User user;
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.Load(connection,id))
                {
                    if (!reader.Read()) throw new Exception(String.Format("Пользователь с идентификатором = {0} не найден", id));
                    user = CreateUser(reader);
                    // CreateUser has already moved to the roles set and read it to the end, so
                    // this single NextResult reaches the role-action set.
                    reader.NextResult();
                    while (reader.Read())
                    {
                        int roleId = reader.GetValue<int>("RoleId");
                        // Role-action rows whose RoleId is not among the user's roles are skipped.
                        Role role = user.Roles.Find(item=>item.Id==roleId);
                        if (role == null) continue;
                        // Only the display fields are filled; the action gets no Id.
                        Ralbedor.Kernel.Security.Model.Action action = new Ralbedor.Kernel.Security.Model.Action
                        {
                            SecurityItemName = reader.GetValue<string>("SecurityItemName"),
                            Code = reader.GetValue<string>("ActionCode"),
                            Name = reader.GetValue<string>("ActionName")
                        };
                        role.Actions.Add(action);
                    }
                }
            }
            return user;
        }


        /// <summary>
        /// Maps the current row to a User, then moves to the next result set and reads it as role
        /// rows, leaving the reader at the end of that set. The password hash is read only when
        /// fillPassword is true, so users returned by Load and LoadByLogin carry none.
        /// </summary>
        private static User CreateUser(IDataReader reader, bool fillPassword=false) {
            User user = new User
            {
                Id = reader.GetValue<int>("Id"),
                Login = reader.GetValue<string>("Login"),
                FirstName = reader.GetValue<string>("FirstName"),
                LastName = reader.GetValue<string>("LastName"),
                MiddleName = reader.GetValue<string>("MiddleName"),
                PasswordLastChanged = reader.GetValue<DateTime>("PasswordLastChanged"),
                PasswordPeriod = reader.GetValue<int?>("PasswordPeriod"),
                PasswordNeedReset = reader.GetValue<bool>("PasswordNeedReset"),
                IsActive = reader.GetValue<bool>("IsActive"),
                Roles = new List<Role>()
            };
            if (fillPassword) {
                user.Password = reader.GetValue<string>("Password");
            }
            reader.NextResult();
            while (reader.Read())
            {
                user.Roles.Add(new Role
                {
                    Id = reader.GetValue<int>("RoleId"),
                    Name = reader.GetValue<string>("RoleName"),
                    Code = reader.GetValue<string>("RoleCode"),
                    ModuleId = reader.GetValue<int>("ModuleId"),
                    ModuleName = reader.GetValue<string>("ModuleName"),
                    Actions = new List<Ralbedor.Kernel.Security.Model.Action>()
                });
            }
            return user;
        }

        /// <summary>
        /// Deletes the user in a transaction and, unlike the other write methods, writes no audit
        /// entry.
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
                    connection.RollbackTransaction();
                    throw;
                }
            }
        }


        /// <summary>
        /// Inserts or updates a user, replaces its whole role set, and returns the user id, which
        /// also overwrites user.Id.
        /// </summary>
        public int Save(IStoreConnectionType connectionType, User user, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                try {
                    string jsonOld=null;
                    // The old state is captured only for an existing user and before the
                    // transaction begins; a new user is logged with a null old state. An Id of 0
                    // or below selects Create and anything above selects Modify.
                    if (user.Id > 0) {
                        User oldUser= Load(connection, user.Id);
                        JavaScriptSerializer js = new JavaScriptSerializer();
                        jsonOld=js.Serialize(oldUser);
                    }
                    ActionType actionType;
                    if (user.Id <= 0)
                    {
                        actionType = ActionType.Create;
                    }
                    else
                    {
                        actionType = ActionType.Modify;
                    }
                    
                    connection.BeginTransaction();
                    user.Id = _data.Save(connection, user);
                    //удаление ролей
                    _data.ClearRoles(connection, user.Id);
                    //добавление ролей
                    foreach (Role role in user.Roles)
                    {
                        // Roles are rebuilt from scratch: all links were cleared just above, and
                        // only role.Id is used here, so each role must already exist in the store.
                        // A role listed twice is passed to AddRole twice.
                        _data.AddRole(connection, user.Id, role.Id);
                    }
                    //журлирование
                    _commonController.WriteLog(connection, "User", actionType, user.Id.ToString(), login,null, jsonOld);
                    connection.CommitTransaction();
                    return user.Id;
                }
                catch (Exception) {
                    connection.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Passes newPassword and isUserChange to the data layer as they are; no hashing happens in
        /// this method. The snapshot Load runs before the transaction, so an unknown userId throws
        /// from Load.
        /// </summary>
        public void ChangePassword(IStoreConnectionType connectionType, int userId, string newPassword, bool isUserChange, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                try
                {
                    User oldUser = Load(connection, userId);
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    string jsonOld = js.Serialize(oldUser);
                    connection.BeginTransaction();
                    _data.ChangePassword(connection, userId, newPassword, isUserChange);
                    _commonController.WriteLog(connection, "User", ActionType.Modify, userId.ToString(), login,null, jsonOld);
                    connection.CommitTransaction();

                }
                catch (Exception)
                {
                    connection.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Turns the account off in the store. Once IsActive reads false, CheckUser returns
        /// UserDeactivated for this user. The change is logged as Modify with the prior state.
        /// </summary>
        public void DeactivateUser(IStoreConnectionType connectionType, int userId, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                try
                {
                    User oldUser = Load(connection, userId);
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    string jsonOld = js.Serialize(oldUser);
                    connection.BeginTransaction();
                    _data.DeactivateUser(connection, userId);
                    _commonController.WriteLog(connection, "User", ActionType.Modify, userId.ToString(), login, null, jsonOld);
                    connection.CommitTransaction();

                }
                catch (Exception)
                {
                    connection.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Counterpart of DeactivateUser, with the same snapshot, transaction and audit steps.
        /// </summary>
        public void ReactivateUser(IStoreConnectionType connectionType, int userId, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                try
                {
                    User oldUser = Load(connection, userId);
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    string jsonOld = js.Serialize(oldUser);
                    connection.BeginTransaction();
                    _data.ReactivateUser(connection, userId);
                    _commonController.WriteLog(connection, "User", ActionType.Modify, userId.ToString(), login, null, jsonOld);
                    connection.CommitTransaction();

                }
                catch (Exception)
                {
                    connection.RollbackTransaction();
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Checks credentials in a fixed order, and the first case that applies wins. An unknown
        /// login gives Fail, and an inactive account gives UserDeactivated before the password is
        /// checked. After that, a wrong password gives Fail, then a pending reset, then an expired
        /// period, and otherwise Success. With byOldPassword set, the caller's OldPassword is
        /// checked instead of Password.
        /// </summary>
        public CheckUserResult CheckUser(IStoreConnectionType connectionType, User user, bool byOldPassword=false) {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.LoadByLogin(connection, user.Login))
                {
                    if (!reader.Read())
                    {
                        // Only an unknown login is traced; a wrong password returns Fail with no
                        // trace.
                        System.Diagnostics.Trace.TraceError("Пользователь с учётной записью =" + user.Login + " не найден.");
                        return CheckUserResult.Fail;
                    }

                    User userFromBase = CreateUser(reader, fillPassword: true);
                    if (!userFromBase.IsActive) {
                        return CheckUserResult.UserDeactivated;
                    }
                    string userPassword = userFromBase.Password;
                    string password = byOldPassword ? user.OldPassword : user.Password;
                    // A null password is checked as an empty string, since VerifyHashedPassword
                    // rejects a null argument.
                    if (password == null) password = String.Empty;
                    if (!System.Web.Helpers.Crypto.VerifyHashedPassword(userPassword, password))
                    {
                        return CheckUserResult.Fail;
                    }
                    // A forced reset takes priority over expiry, so a user with both gets
                    // SuccessNeedChangePassword.
                    if (userFromBase.PasswordNeedReset)
                    {
                        return CheckUserResult.SuccessNeedChangePassword;
                    }
                    // A null period means the password never expires. Example: a password changed
                    // 100 days ago with a period of 90 reached its expiry 10 days ago, so the
                    // result is SuccessPasswordExpired. With a period of 120, expiry is 20 days
                    // ahead and the check falls through to Success. The comparison uses local
                    // time.
                    if (userFromBase.PasswordPeriod != null && userFromBase.PasswordLastChanged.AddDays((int)userFromBase.PasswordPeriod) < DateTime.Now)
                    {
                        return CheckUserResult.SuccessPasswordExpired;
                    }
                    return CheckUserResult.Success;
                }
            }
        }


        /// <summary>
        /// Like Load but keyed by login: it reads the user and its roles but not the role-action
        /// rows, so each role's Actions stays empty. Throws when the login is unknown.
        /// </summary>
        public User LoadByLogin(IStoreConnectionType connectionType, string login)
        {
            User user;
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.LoadByLogin(connection, login))
                {
                    if (!reader.Read()) throw new Exception(String.Format("Пользователь с учётной записью ="+login+" не найден"));
                    user = CreateUser(reader);
                }
            }
            return user;
        }
    }
}
