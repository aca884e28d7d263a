/*
 * Runs the consumer web application inside the test process the way its Global.asax start-up does,
 * and hands tests its controllers. The static constructor runs once. It runs Application_Start
 * against a private route table and puts a stub view engine in front of the others. It then starts
 * a local HTTP listener that answers SOAP calls by invoking TurnstileService through reflection,
 * and points the application's turnstile client setting at that listener. Controller builds each
 * controller inside a fresh request, with URL generation bound to the private routes. Json
 * round-trips a JsonResult so tests read the same shapes a page would.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Ralbedor.Consumer.WebApp;
using Ralbedor.Consumer.WebApp.Models;
using Ralbedor.ExternalSystems.Service;
using Ralbedor.Tests.AdminWeb;

namespace Ralbedor.Tests.Consumer
{
    /// <summary>
    /// Приложение киосков, табло и турникетов, запущенное так, как его запускает Global.asax: маршруты, Ninject;
    /// сервис турникетов приложения отвечает своим клиентам на свободном порту.
    /// </summary>
    static class App
    {
        /// <summary>
        /// The SOAP envelope namespace and the turnstile service namespace, used to read call
        /// elements and to write response elements.
        /// </summary>
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Ns = "http://ralbedor/turnstile/";

        /// <summary>
        /// Receives every route that Application_Start registers; Controller builds its UrlHelper
        /// over this table, so generated links come from this application's routes only.
        /// </summary>
        static readonly RouteCollection _routes = new RouteCollection();

        static App()
        {
            // Маршруты приложения — в своей таблице: таблицу процесса заполняют и другие приложения тестов
            var table = typeof(RouteTable).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            // The process-wide table is kept so it can be put back once registration is done.
            var shared = table.GetValue(null);
            table.SetValue(null, _routes);
            Web.NewRequest(null);
            // Application_Start is a non-public instance method, hence the reflection; it
            // registers into _routes because the static field points there at this moment.
            typeof(MvcApplication).GetMethod("Application_Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new MvcApplication(), null);
            table.SetValue(null, shared);
            // Inserted at index 0 so it is asked before any engine that Application_Start
            // registered.
            ViewEngines.Engines.Insert(0, new Partials());

            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Serves calls one at a time on a background task for the life of the process;
            // GetContext blocks until the next call arrives.
            Task.Run(() => { while (true) Answer(listener.GetContext()); });

            // Клиент SOAP при создании перечитывает настройки System.Web — настройки тестов возвращаются на место
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // The test run's configuration object, set back once the client has been built.
            var own = configSystem.GetValue(null);
            // The settings class is found by name in the web application's assembly; its
            // TurnstileService value is the address the generated SOAP client calls.
            var settings = (SettingsBase)typeof(MvcApplication).Assembly.GetType("Ralbedor.Consumer.WebApp.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["TurnstileService"] = url + "TurnstileService.asmx";
            // Creating and disposing one client makes the configuration reload happen here, where
            // it can be undone, rather than inside a test.
            new Ralbedor.Consumer.WebApp.TurnstileServiceReference.TurnstileClient().Dispose();
            configSystem.SetValue(null, own);
        }

        /// <summary>Вызов сервиса турникетов: метод TurnstileService по имени элемента тела, ответ — его результат</summary>
        static void Answer(HttpListenerContext context)
        {
            // The first child of the SOAP Body is the call: its local name is the method name and
            // its children carry the arguments by parameter name.
            XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First(), body;
            try
            {
                var method = typeof(TurnstileService).GetMethod(call.Name.LocalName);
                // Each argument is the text of the element named like the parameter, converted to
                // the parameter type, e.g. <ticketId>42</ticketId> becomes 42 for a long parameter
                // ticketId.
                var result = method.Invoke(new TurnstileService(), method.GetParameters().Select(p => Convert.ChangeType((string)call.Element(Ns + p.Name), p.ParameterType)).ToArray());
                var info = result as TurnstileDisplayInfo;
                // A TurnstileDisplayInfo result is written as Message and Kind child elements, any
                // other result as its text, and a null result as an empty Response element.
                body = new XElement(Ns + method.Name + "Response", result == null ? null : new XElement(Ns + method.Name + "Result",
                    info == null ? result : new object[] { new XElement(Ns + "Message", info.Message), new XElement(Ns + "Kind", info.Kind) }));
            }
            catch (TargetInvocationException ex)
            {
                // Exceptions thrown by the service arrive wrapped in TargetInvocationException;
                // the inner message goes into a SOAP Fault element with status 500, so the client
                // receives a SOAP fault.
                context.Response.StatusCode = 500;
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.InnerException.Message));
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            // Success and fault share one envelope and one content type.
            new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", body))).Save(context.Response.OutputStream);
            context.Response.Close();
        }

        /// <summary>Контроллер, каким его создаёт приложение, в новом запросе</summary>
        public static T Controller<T>() where T : Controller
        {
            Web.NewRequest(null);
            var controller = Web.Controller((T)DependencyResolver.Current.GetService(typeof(T)));
            // The route value is the class name without its suffix, e.g. KioskController gives
            // "Kiosk", so generated URLs match the application's routes.
            controller.RouteData.Values["controller"] = typeof(T).Name.Replace("Controller", "");
            controller.Url = new UrlHelper(controller.ControllerContext.RequestContext, _routes);
            return controller;
        }

        /// <summary>Данные ответа JSON так, как их получает страница</summary>
        public static Dictionary<string, object> Json(ActionResult result)
        {
            var serializer = new JavaScriptSerializer();
            // Serializing and then deserializing gives tests the shapes a page receives: objects
            // become dictionaries and arrays become enumerables of dictionaries.
            return serializer.Deserialize<Dictionary<string, object>>(serializer.Serialize(((JsonResult)result).Data));
        }

        /// <summary>Частичные представления талона: имя, номер и сообщение (Razor работает только в веб-сервере)</summary>
        sealed class Partials : IViewEngine, IView
        {
            /// <summary>
            /// Name of the requested view; it is written at the start of the rendered text.
            /// </summary>
            string _name;

            public ViewEngineResult FindPartialView(ControllerContext context, string name, bool useCache)
            {
                // Every name is found: each request gets a new instance carrying that name, so a
                // view is never reported missing.
                return new ViewEngineResult(new Partials { _name = name }, this);
            }

            public ViewEngineResult FindView(ControllerContext context, string name, string master, bool useCache)
            {
                // Full views render the same way as partials.
                return FindPartialView(context, name, useCache);
            }

            public void ReleaseView(ControllerContext context, IView view) { }

            public void Render(ViewContext context, TextWriter writer)
            {
                var ticket = (NewProcessInfo)context.ViewData.Model;
                // Writes "name: ticket, message", e.g. "_Ticket: T001, пройдите в s…" as
                // KioskTests expects; any model other than NewProcessInfo makes the cast throw.
                writer.Write(_name + ": " + ticket.Ticket + ", " + ticket.Message);
            }
        }
    }
}
