using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Model;
using Ralbedor.Manager.WebApp.Controllers;

namespace Ralbedor.Tests.AdminWeb
{
    /// <summary>Запросы к приложению администрирования так, как их проводит Global.asax: вход по куке модулем аутентификации Ralbedor.</summary>
    static class Web
    {
        static Web()
        {
            // Домен тестов получает виртуальный путь приложения (его читают FormsAuthentication и меню);
            // System.Web при этом подменяет настройки домена веб-настройками — настройки тестов возвращаются на место
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // Reading a setting first makes ConfigurationManager set up the test configuration
            // system, so the reference saved below is not null.
            ConnectrionStringUtil.Get("RalbedorConnectionString");
            var own = configSystem.GetValue(null);
            // FormsAuthentication reads the application path while it initializes, so the path is
            // set first.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            FormsAuthentication.Initialize();
            // Initialize leaves the web configuration system in place; putting the saved one back
            // keeps the test connection strings readable.
            configSystem.SetValue(null, own);
        }

        /// <summary>Статический конструктор выполняется при загрузке сборки, до первого теста: клиент SOAP, созданный раньше, тоже подменил бы настройки домена веб-настройками</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize() { }

        public static void NewRequest(HttpCookie cookie)
        {
            var request = new HttpRequest("", "http://127.0.0.1/", "");
            if (cookie != null)
                request.Cookies.Add(cookie);
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
            // An identity with an empty name is not authenticated, so without a valid cookie the
            // request stays anonymous.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            RalbedorAuthenticationModule.OnAuthenticateRequest();
        }

        /// <summary>Состояние сеанса текущего запроса, как его добавляет модуль сеансов ASP.NET (выход его очищает)</summary>
        public static void AddSession()
        {
            // Session id "s", 20-minute timeout, new, cookie mode, in-process, not read-only.
            System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new System.Web.SessionState.HttpSessionStateContainer("s",
                new System.Web.SessionState.SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, System.Web.SessionState.SessionStateMode.InProc, false));
        }

        /// <summary>Вход через AccountController.Login; следующий запрос несёт выданную куку.</summary>
        public static ActionResult SignIn(string login, string password)
        {
            NewRequest(null);
            // "/" is the return URL, which a successful sign-in redirects to.
            var result = Controller(new AccountController()).Login(new User { Login = login, Password = password }, "/");
            // The cookie issued by Login, or null after a refused one, goes into the next request,
            // as a browser would send it.
            NewRequest(HttpContext.Current.Response.Cookies.Get(FormsAuthentication.FormsCookieName));
            return result;
        }

        /// <summary>Контроллер в текущем запросе приложения с корнем "/"</summary>
        public static T Controller<T>(T controller) where T : Controller
        {
            // The Context wrapper fixes the application path to "/", which UrlHelper and redirects
            // read.
            controller.ControllerContext = new ControllerContext(new Context(HttpContext.Current), new RouteData(), controller);
            controller.Url = new UrlHelper(controller.ControllerContext.RequestContext);
            return controller;
        }

        /// <summary>Отправка формы: новый контроллер получает модель с ошибками проверки в ModelState, как их находит привязка модели MVC</summary>
        public static C Post<C, T>(C controller, T model, Action<C, T> action) where C : Controller
        {
            Controller(controller);
            // Errors go into ModelState before the action runs, as binding would leave them, so
            // the action sees an invalid model.
            foreach (var error in ModelValidator.GetModelValidator(ModelMetadataProviders.Current.GetMetadataForType(() => model, typeof(T)), controller.ControllerContext).Validate(null))
                controller.ModelState.AddModelError(error.MemberName, error.Message);
            action(controller, model);
            return controller;
        }

        /// <summary>Модель из полей формы, как её собирает привязка модели MVC: ошибки проверки вложенных строк — в ModelState контроллера</summary>
        public static T Bind<T>(Controller controller, NameValueCollection form)
        {
            // ModelState is the controller's own, so errors in nested rows land where the action
            // checks them.
            return (T)new DefaultModelBinder().BindModel(controller.ControllerContext, new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(T)),
                ModelState = controller.ModelState,
                ValueProvider = new NameValueCollectionValueProvider(form, System.Globalization.CultureInfo.InvariantCulture)
            });
        }

        /// <summary>Свойство ответа JSON действия (анонимного объекта)</summary>
        public static object Json(JsonResult result, string name)
        {
            var property = result.Data.GetType().GetProperty(name);
            // A missing property gives null instead of an exception.
            return property == null ? null : property.GetValue(result.Data);
        }

        class Context : HttpContextWrapper
        {
            public Context(HttpContext context) : base(context) { }
            /// <summary>
            /// Each read wraps the request of the current HttpContext, not the one passed to the
            /// constructor.
            /// </summary>
            public override HttpRequestBase Request { get { return new Request(HttpContext.Current.Request); } }
        }

        class Request : HttpRequestWrapper
        {
            public Request(HttpRequest request) : base(request) { }
            /// <summary>
            /// Matches the ".appVPath" of "/" set in the static constructor.
            /// </summary>
            public override string ApplicationPath { get { return "/"; } }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Метод, который выполняется при загрузке сборки (в .NET Framework 4.8 этого атрибута нет)</summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
