/*
 * Drives the operator web controller inside tests over a fresh test place, without a web server.
 * Construction points the place's window group at a security zone, gives its queue a prefix and
 * signs in the operator account. Open and Post run controller actions through Invoke, which turns
 * name/value pairs into form values and runs the action with its filters, keeping the result
 * instead of rendering it. Post always adds the first window's id under both names the page sends.
 * State reads a ticket's state straight from the database, so tests can check what an action
 * changed.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Web.Mvc;
using Ralbedor.Operator.WebApp;
using Ralbedor.Operator.WebApp.Controllers;
using Ralbedor.Tests.AdminWeb;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.Operator
{
    /// <summary>
    /// Рабочее место оператора на своём месте обслуживания теста: вход оператора operator, запросы к OperatorController
    /// через фильтры приложения и привязку модели окна MVC (страница передаёт окно как WindowId и Window.ID).
    /// </summary>
    class Workplace
    {
        /// <summary>
        /// Runs the application's non-public start-up method on a new instance, once per
        /// application domain and before any Workplace is built, so the application-wide setup the
        /// controller depends on exists as it would after a real start.
        /// </summary>
        static Workplace()
        {
            typeof(MvcApplication).GetMethod("Application_Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new MvcApplication(), null);
        }

        /// <summary>
        /// Each Workplace owns a new place, and its ids feed every query and form value below.
        /// </summary>
        public readonly KernelPlace Place = new KernelPlace();

        /// <param name="zone">зона группы окон места</param>
        public Workplace(string zone = "Reception")
        {
            // The zone text is placed into the SQL between quotes exactly as given.
            Place.Exec("UPDATE adm.WindowGroup g SET g.SecurityRole = '" + zone + "' WHERE g.ID = " + Place.GroupID);
            Place.Exec("UPDATE adm.Queue q SET q.QueuePrefix = 'O' WHERE q.ID = " + Place.QueueID);
            Web.SignIn("operator", "operator");
        }

        public ActionResult Open()
        {
            // Index takes the window as lower-case windowId, unlike the two names Post sends.
            return Invoke("Index", "windowId", Place.Window1.ToString());
        }

        /// <summary>Действие страницы над окном 1 места; values — пары имя, значение</summary>
        public object Post(string action, params object[] values)
        {
            // The window pairs come first, so a caller pair with the same name is added after them
            // as a second value for that key.
            var form = new object[] { "WindowId", Place.Window1, "Window.ID", Place.Window1 };
            var all = new object[form.Length + values.Length];
            form.CopyTo(all, 0);
            values.CopyTo(all, form.Length);
            // Fails the test unless the action answers with JSON, and returns only its payload for
            // the caller to cast.
            return Assert.IsType<JsonResult>(Invoke(action, all)).Data;
        }

        /// <summary>Вызов CallNext, возвращает вызванный талон</summary>
        public Ralbedor.Operator.WebApp.Models.Ticket CallNext()
        {
            // Fails the test if the model is not a ticket, and the next line fails it if the
            // ticket carries an error message.
            var ticket = Assert.IsType<Ralbedor.Operator.WebApp.Models.Ticket>(Post("CallNext"));
            Assert.Null(ticket.ErrorMessage);
            return ticket;
        }

        public string State(long ticketID)
        {
            // Yields "state|window", so a ticket in state 5 with no window gives "5|", and one
            // string comparison checks both columns.
            return Place.Scalar("SELECT CONCAT(t.StateID, '|', COALESCE(t.WindowID, '')) FROM tic.Ticket t WHERE t.ID = " + ticketID).ToString();
        }

        public static ActionResult Invoke(string action, params object[] values)
        {
            var form = new NameValueCollection();
            // Values are read as name/value pairs: an odd count throws on the missing value, and a
            // null value throws on ToString.
            for (int i = 0; i < values.Length; i += 2)
                form.Add((string)values[i], values[i + 1].ToString());
            var controller = Web.Controller(new OperatorController());
            // The invariant culture makes numbers bind the same whatever the thread culture is.
            controller.ValueProvider = new NameValueCollectionValueProvider(form, CultureInfo.InvariantCulture);
            var invoker = new Invoker();
            // InvokeAction returns false when no action of that name matches, which fails the test
            // here.
            Assert.True(invoker.InvokeAction(controller.ControllerContext, action));
            return invoker.Result;
        }

        /// <summary>Выполняет действие с фильтрами, результат возвращает вместо вывода</summary>
        class Invoker : ControllerActionInvoker
        {
            public ActionResult Result;

            /// <summary>
            /// Overriding this step keeps the action result in Result instead of executing it
            /// against a response, so callers can inspect views and JSON objects directly.
            /// </summary>
            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                Result = actionResult;
            }
        }
    }
}
