/*
 * Tests module storage and permission checks through the security controllers against the store.
 * NewModule saves a module with a unique code and one security item, then reloads it to get stored
 * ids. It adds a role and an action bound to that item and granted to the role by code only, saves
 * again and reloads, and each test starts from that state. Probe exposes the authorize attribute's
 * protected check by running it on a minimal HTTP context that carries nothing but a user. This
 * lets permission strings be tested without a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security.Controller;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Kernel.Security.Model;
using Xunit;
using Action = Ralbedor.Kernel.Security.Model.Action;

namespace Ralbedor.Tests.Security
{
    public class ModuleTests
    {
        /// <summary>
        /// Only User is overridden, so the only request data the checks below get is the principal.
        /// </summary>
        class Request : HttpContextBase
        {
            public override IPrincipal User { get; set; }
        }

        class Probe : RalbedorAuthorizeAttribute
        {
            public bool Allows(string login)
            {
                // A null login becomes an empty identity name, which the refusal test expects to
                // be denied. The principal is given no roles of its own, so only stored grants can
                // decide.
                return AuthorizeCore(new Request { User = new GenericPrincipal(new GenericIdentity(login ?? string.Empty), null) });
            }
        }

        static Module NewModule()
        {
            // The Guid in the code keeps modules from different tests and runs from clashing.
            var module = new Module
            {
                Code = "M" + Guid.NewGuid().ToString("N"), Name = "Модуль", Roles = new List<Role>(), Actions = new List<Action>(),
                SecurityItems = new List<SecurityItem> { new SecurityItem { Code = "Zone", Name = "Зона" } }
            };
            var controller = new ModuleController();
            // The first save returns the id that Load reads back, and the loaded copy carries the
            // security item's stored Id, which the action needs.
            var loaded = controller.Load(new StoreConnectionType(), controller.Save(new StoreConnectionType(), module, "tester"));
            loaded.Roles.Add(new Role { Code = "Operator", Name = "Оператор" });
            // The action's role has only a Code. The assertions expect the save to match it to the
            // module's Operator role by id.
            loaded.Actions.Add(new Action { SecurityItemId = loaded.SecurityItems[0].Id, Code = "Open", Name = "Открытие", Roles = new List<Role> { new Role { Code = "Operator" } } });
            controller.Save(new StoreConnectionType(), loaded, "tester");
            // The module is reloaded so callers see the ids assigned by the second save.
            return controller.Load(new StoreConnectionType(), loaded.Id);
        }

        [Fact]
        public void ModuleSaveAddsRoleAndActionWithItsGrant()
        {
            var module = NewModule();

            var role = Assert.Single(module.Roles);
            var action = Assert.Single(module.Actions);
            // SecurityItemName is expected to be read from the stored item's name "Зона".
            Assert.Equal(new object[] { "Operator", "Open", "Зона" }, new object[] { role.Code, action.Code, action.SecurityItemName });
            Assert.Equal(role.Id, Assert.Single(action.Roles).Id);
            Assert.Contains(new ModuleController().GetList(new StoreConnectionType()), item => item.Id == module.Id && item.Code == module.Code);
            // The role controller's list of the role's actions must also show the grant.
            Assert.Equal("Open", Assert.Single(new RoleController().GetListWithActions(new StoreConnectionType()).Single(item => item.Id == role.Id).Actions).Code);
        }

        [Fact]
        public void ItemsLeftOutOfSavedModuleAreRemoved()
        {
            var module = NewModule();
            var controller = new ModuleController();

            // Clearing both lists and saving is expected to delete the stored role and action. The
            // security item, still in its list, must survive.
            module.Actions.Clear();
            module.Roles.Clear();
            controller.Save(new StoreConnectionType(), module, "tester");
            var loaded = controller.Load(new StoreConnectionType(), module.Id);

            Assert.Empty(loaded.Roles);
            Assert.Empty(loaded.Actions);
            Assert.Single(loaded.SecurityItems);
            // After Delete the module must be gone from the list.
            controller.Delete(new StoreConnectionType(), module.Id);
            Assert.DoesNotContain(controller.GetList(new StoreConnectionType()), item => item.Id == module.Id);
        }

        [Fact]
        public void RequestWithoutNamedPermissionIsRefused()
        {
            var module = NewModule();
            // Only granted holds the module's role, and other holds no role at all.
            var granted = SignInTests.NewUser("pass", module.Roles[0]);
            var other = SignInTests.NewUser("pass");
            // The list holds item:action pairs separated by commas. As the assertions show,
            // holding one listed pair is enough to pass.
            var probe = new Probe { Permissions = "Settings:Edit, Zone:Open" };

            Assert.True(probe.Allows(granted.Login));
            // admin passes without being granted the module role.
            Assert.True(probe.Allows("admin"));
            Assert.False(probe.Allows(other.Login));
            Assert.False(probe.Allows(null));
            // A pair naming an action the module lacks refuses even the granted user.
            Assert.False(new Probe { Permissions = "Zone:Close" }.Allows(granted.Login));
        }
    }
}
