/*
 * Tests sign-in outcomes of the user controller against the store. NewUser saves a user with a
 * unique login, the given password and roles, and records the returned id. Check asks the
 * controller to verify a login and password pair and returns its result code. Each test changes
 * the stored user through the controller or a direct SQL update, then checks how the next sign-in
 * outcome changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Controller;
using Ralbedor.Kernel.Security.Model;
using Xunit;

namespace Ralbedor.Tests.Security
{
    public class SignInTests
    {
        internal static User NewUser(string password, params Role[] roles)
        {
            // The Guid in the login keeps users unique across tests and runs.
            var user = new User { Login = "user" + Guid.NewGuid().ToString("N"), FirstName = "Иван", LastName = "Петров", Password = password, Roles = roles.ToList() };
            // Save's return value is the new id that later calls use.
            user.Id = new UserController().Save(new StoreConnectionType(), user, "tester");
            return user;
        }

        static CheckUserResult Check(string login, string password)
        {
            return new UserController().CheckUser(new StoreConnectionType(), new User { Login = login, Password = password });
        }

        [Fact]
        public void AdministratorSignsInWithSeededPassword()
        {
            // Relies on an admin account with this password already being in the store.
            Assert.Equal(CheckUserResult.Success, Check("admin", "admin"));
        }

        [Fact]
        public void OnlyRightPasswordOfKnownUserIsAccepted()
        {
            var user = NewUser("секрет-1");

            Assert.Equal(CheckUserResult.Success, Check(user.Login, "секрет-1"));
            Assert.Equal(CheckUserResult.Fail, Check(user.Login, "секрет-2"));
            // An unknown login gives the same Fail as a wrong password.
            Assert.Equal(CheckUserResult.Fail, Check(user.Login + "x", "секрет-1"));
        }

        [Fact]
        public void DeactivatedUserIsRefusedUntilReactivated()
        {
            var user = NewUser("pass");
            var controller = new UserController();

            controller.DeactivateUser(new StoreConnectionType(), user.Id, "tester");
            Assert.Equal(CheckUserResult.UserDeactivated, Check(user.Login, "pass"));
            // The deactivation also shows in the list as IsActive false.
            Assert.False(controller.GetList(new StoreConnectionType()).Single(item => item.Id == user.Id).IsActive);

            controller.ReactivateUser(new StoreConnectionType(), user.Id, "tester");
            Assert.Equal(CheckUserResult.Success, Check(user.Login, "pass"));
        }

        [Fact]
        public void PasswordSetByAdministratorMustBeChangedByUser()
        {
            var user = NewUser("first");
            var controller = new UserController();

            // Set with false by tester, the password works but is marked for change, as the checks
            // after it show. The later call with true, by the user's own login, clears that mark.
            controller.ChangePassword(new StoreConnectionType(), user.Id, "second", false, "tester");
            Assert.Equal(CheckUserResult.Fail, Check(user.Login, "first"));
            Assert.Equal(CheckUserResult.SuccessNeedChangePassword, Check(user.Login, "second"));
            // The overload with true takes the password from OldPassword and still reports the
            // pending change.
            Assert.Equal(CheckUserResult.SuccessNeedChangePassword, controller.CheckUser(new StoreConnectionType(), new User { Login = user.Login, OldPassword = "second" }, true));

            controller.ChangePassword(new StoreConnectionType(), user.Id, "third", true, user.Login);
            Assert.Equal(CheckUserResult.Success, Check(user.Login, "third"));
        }

        [Fact]
        public void PasswordOlderThanItsPeriodHasExpired()
        {
            var user = NewUser("pass");
            user.PasswordPeriod = 30;
            // The 30-day period is saved while the password is new, so the first check still
            // succeeds.
            new UserController().Save(new StoreConnectionType(), user, "tester");
            Assert.Equal(CheckUserResult.Success, Check(user.Login, "pass"));

            // Moving the last change 31 days back puts it one day past the 30-day period, so the
            // same password now reports expiry.
            Admin.Setup.Exec("UPDATE sec.\"User\" SET PasswordLastChanged = NOW() - INTERVAL 31 DAY WHERE Id = @p0", user.Id);
            Assert.Equal(CheckUserResult.SuccessPasswordExpired, Check(user.Login, "pass"));
        }

        [Fact]
        public void EditWithoutPasswordKeepsPasswordAndReplacesRoles()
        {
            var roles = new RoleController().GetList(new StoreConnectionType());
            var user = NewUser("pass", roles.Single(item => item.Id == 1));
            var controller = new UserController();

            var edited = controller.Load(new StoreConnectionType(), user.Id);
            edited.LastName = "Сидоров";
            // The empty role list replaces the stored role, and the password is left as loaded.
            edited.Roles = new List<Role>();
            controller.Save(new StoreConnectionType(), edited, "tester");

            var loaded = controller.LoadByLogin(new StoreConnectionType(), user.Login);
            Assert.Equal("Сидоров", loaded.LastName);
            Assert.Empty(loaded.Roles);
            // The old password still works, so saving without a new one kept it.
            Assert.Equal(CheckUserResult.Success, Check(user.Login, "pass"));
            // The first history entry must be a modification whose saved state still holds the old
            // last name Петров.
            var change = Admin.Setup.History("User", user.Id).First();
            Assert.Equal(Ralbedor.Kernel.Admin.Model.ActionType.Modify, change.ActionType);
            Assert.Contains("\"LastName\":\"Петров\"", change.EntityState);
        }

        [Fact]
        public void DeletedUserCannotSignIn()
        {
            var user = NewUser("pass");

            new UserController().Delete(new StoreConnectionType(), user.Id);

            Assert.Equal(CheckUserResult.Fail, Check(user.Login, "pass"));
            // Loading the deleted id must throw, and any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => new UserController().Load(new StoreConnectionType(), user.Id));
        }
    }
}
