/*
 * Drives the admin app's security controller as a signed-in administrator through user and module
 * editing. Results are read back from the view models of later actions, not from the return value
 * of the action under test. Users get unique logins from Setup.Unique and are looked up by login
 * in the Users list. Modules are inserted by SQL and then reopened through EditModule. The failure
 * cases check that a validation error sets ViewBag.ErrorMessage and that nothing is saved.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Mvc;
using Ralbedor.Administrator.WebApp;
using Ralbedor.Administrator.WebApp.Controllers;
using Ralbedor.Kernel.Security.Model;
using Ralbedor.Tests.Admin;
using Xunit;
using Action = Ralbedor.Kernel.Security.Model.Action;

namespace Ralbedor.Tests.AdminWeb
{
    public class SecurityTests
    {
        /// <summary>
        /// Signs in first, so the controller is bound to a request that carries the admin's forms
        /// cookie.
        /// </summary>
        static SecurityController Controller()
        {
            Web.SignIn("admin", "admin");
            return Web.Controller(new SecurityController());
        }

        /// <summary>
        /// Returns null when no listed user has the login, which lets the delete test assert
        /// absence.
        /// </summary>
        static User Listed(SecurityController controller, string login)
        {
            return ((List<User>)((ViewResult)controller.Users()).Model).SingleOrDefault(item => item.Login == login);
        }

        [Fact]
        public void UserIsCreatedWithRoleEditedAndGetsNewPassword()
        {
            var controller = Controller();
            var login = Setup.Unique("user");

            // The role is given by ID only, and reopening the user below checks that the role link
            // was stored.
            var created = (User)((ViewResult)controller.EditUser(new User { Login = login, Password = "p1", LastName = "Петров", Roles = new List<Role> { new Role { Id = 1 } } })).Model;
            Assert.Null(controller.ViewBag.ErrorMessage);
            Assert.Equal(1, Assert.Single(((User)((ViewResult)controller.EditUser(created.Id)).Model).Roles).Id);

            // The edit carries no password, so ChangePassword is the only source of the new one,
            // and signing in with it proves it took effect.
            controller.EditUser(new User { Id = created.Id, Login = login, LastName = "Сидоров" });
            controller.ChangePassword(new User { Id = created.Id, Password = "p2" });

            Assert.Equal("Сидоров", Listed(controller, login).LastName);
            Assert.IsType<RedirectResult>(Web.SignIn(login, "p2"));
        }

        [Fact]
        public void UserIsDeactivatedReactivatedAndDeleted()
        {
            var user = Security.SignInTests.NewUser("pass");
            var controller = Controller();

            // Each action's JsonResult Data must be a success wrapper, and the list is read again
            // after each call to see IsActive change.
            Assert.IsType<SuccessResult<bool>>(controller.DeactivateUser(user.Id).Data);
            Assert.False(Listed(controller, user.Login).IsActive);
            Assert.IsType<SuccessResult<bool>>(controller.ReactivateUser(user.Id).Data);
            Assert.True(Listed(controller, user.Login).IsActive);
            Assert.IsType<SuccessResult<bool>>(controller.DeleteUser(user.Id).Data);
            Assert.Null(Listed(controller, user.Login));
        }

        [Fact]
        public void NewUserWithoutPasswordShowsErrorAndIsNotSaved()
        {
            var controller = Controller();
            var login = Setup.Unique("user");

            // A new user without a password must fail: the error message is set, ModelState is
            // invalid and no user with this login is listed.
            controller.EditUser(new User { Login = login });

            Assert.False(string.IsNullOrEmpty(controller.ViewBag.ErrorMessage));
            Assert.False(controller.ModelState.IsValid);
            Assert.Null(Listed(controller, login));
        }

        [Fact]
        public void UserWithoutLoginAndModuleRowWithoutCodeShowErrorAndAreNotSaved()
        {
            var lastName = Setup.Unique("Петров");
            var id = System.Convert.ToInt32(Setup.Exec("INSERT INTO sec.Module (Code, Name) VALUES (@p0, 'Модуль'); SELECT LAST_INSERT_ID()", Setup.Unique("M")));
            var controller = Controller();

            // Web.Post runs MVC model validation on a User with no Login, so the new controller
            // sees invalid ModelState as it would after a form post.
            Assert.NotEmpty((string)Web.Post(new SecurityController(), new User { Password = "p1", LastName = lastName }, (c, m) => c.EditUser(m)).ViewBag.ErrorMessage);
            // SecurityItems.Index is needed for MVC's indexed collection binding. The nested item
            // has a Name but no Code, and the binder writes that row's error into the controller's
            // ModelState.
            var form = new NameValueCollection { { "Id", id.ToString() }, { "Code", "M" }, { "Name", "Модуль" }, { "SecurityItems.Index", "0" }, { "SecurityItems[0].Name", "Зона" } };
            controller.EditModule(Web.Bind<Module>(controller, form));

            Assert.NotEmpty((string)controller.ViewBag.ErrorMessage);
            Assert.DoesNotContain((List<User>)((ViewResult)controller.Users()).Model, item => item.LastName == lastName);
            // Reopening the module shows that the invalid item row was not saved.
            Assert.Empty(((Module)((ViewResult)controller.EditModule(id)).Model).SecurityItems);
        }

        [Fact]
        public void ModuleGetsRoleSecurityItemAndGrantedAction()
        {
            // LAST_INSERT_ID in the same batch returns the new module's ID.
            var id = System.Convert.ToInt32(Setup.Exec("INSERT INTO sec.Module (Code, Name) VALUES (@p0, 'Модуль'); SELECT LAST_INSERT_ID()", Setup.Unique("M")));
            var controller = Controller();
            Assert.Contains((List<Module>)((ViewResult)controller.Modules()).Model, item => item.Id == id);

            var module = (Module)((ViewResult)controller.EditModule(id)).Model;
            module.Roles.Add(new Role { Code = "Operator", Name = "Оператор" });
            module.SecurityItems.Add(new SecurityItem { Code = "Zone", Name = "Зона" });
            // The saved module comes back with IDs for the new role and security item, and the
            // action added next refers to both.
            module = (Module)((ViewResult)controller.EditModule(module)).Model;
            module.Actions.Add(new Action { SecurityItemId = module.SecurityItems[0].Id, Code = "Open", Name = "Открытие", Roles = new List<Role> { new Role { Id = module.Roles[0].Id } } });
            controller.EditModule(module);

            var action = Assert.Single(((Module)((ViewResult)controller.EditModule(id)).Model).Actions);
            // Compares in one assertion the action code, the security item name resolved from
            // SecurityItemId, and the single granted role.
            Assert.Equal(new object[] { "Open", "Зона", module.Roles[0].Id }, new object[] { action.Code, action.SecurityItemName, Assert.Single(action.Roles).Id });
        }
    }
}
