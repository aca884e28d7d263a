/*
 * Shows the change history of a named entity, and supplies the state that follows a given history
 * record. Index fills in default filter values and loads the items. GetHistoryByParam reloads them
 * from a posted filter into the same Index view. Both go through GetHistoryItems, which picks a
 * kernel query by filter kind. GetNextState first asks the history store for the next state; if
 * none comes back, it loads the entity's current state through GetCurrentEntity and turns it into
 * a string.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Ralbedor.Administrator.WebApp.Models;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security.Controller;

namespace Ralbedor.Administrator.WebApp.Controllers
{
    [ErrorHandling]
    public class HistoryController : Controller
    {
        public ActionResult Index(HistoryViewModel model)
        {
            // Model binding can leave Filter null, for example on a plain GET, and the steps below
            // and GetHistoryItems all read from it.
            if (model.Filter == null)
            {
                model.Filter = new HistoryFilterModel();
            }

            // DateTime.MinValue means Start was not bound. It becomes now minus seven days, so on
            // 10 March at 12:00 Start is 3 March at 12:00.
            if (model.Filter.Start == DateTime.MinValue)
            {
                model.Filter.Start = DateTime.Now.AddDays(-7);
            }

            // A Days value of 0 counts as unset and becomes 7, the same window the fallback query
            // uses.
            if (model.Filter.Days == 0)
            {
                model.Filter.Days = 7;
            }

            model.Items = GetHistoryItems(model);

            return View(model);
        }

        /// <summary>
        /// Получение истории изменения сущности по заданным параметрам.
        /// </summary>
        /// <param name="model">Модель с параметрами.</param>
        /// <returns>Представление Index главной страницы с историей.</returns>
        [HttpPost]
        public ActionResult GetHistoryByParam(HistoryViewModel model)
        {
            // No defaults are applied here, so the posted model must carry a Filter;
            // GetHistoryItems reads model.Filter.Kind right away.
            model.Items = GetHistoryItems(model);
            
            return View("Index", model);
        }

        /// <summary>
        /// ByDays passes Filter.Days, and ByPeriod passes Filter.Start and Filter.End. Any other
        /// kind ignores the filter values and asks for the last 7 days.
        /// </summary>
        private static List<EntityHistoryItem> GetHistoryItems(HistoryViewModel model)
        {
            var controller = new CommonController();

            List<EntityHistoryItem> result;

            if (model.Filter.Kind == FilterKind.ByDays)
            {
                result = controller.GetHistory(new StoreConnectionType(null), model.EntityName, model.Filter.Days);
            }
            else if (model.Filter.Kind == FilterKind.ByPeriod)
            {
                result = controller.GetHistoryForPeriod(new StoreConnectionType(null), model.EntityName, model.Filter.Start, model.Filter.End);
            }
            else
            {
                result = controller.GetHistory(new StoreConnectionType(null), model.EntityName, 7);
            }

            return result;
        }

        /// <summary>
        /// Получение следующего состояния сущности для записи в истории.
        /// </summary>
        /// <param name="id">Id записи в истории.</param>
        /// <param name="entityId">Id сущности, для которой заруружается история.</param>
        /// <param name="entityName">Наименование сущности.</param>
        /// <returns>Запись в истории по заданным параметрам.</returns>
        public JsonResult GetNextState(int id, string entityId, string entityName)
        {
            var controller = new CommonController();

            // Looks up the stored state that follows history record id; entityId and entityName
            // are only needed when this comes back empty.
            string nextState = controller.GetNextState(new StoreConnectionType(null), id);

            if (string.IsNullOrEmpty(nextState))
            {
                // current is null for any name GetCurrentEntity does not handle.
                var current = GetCurrentEntity(entityId, entityName);

                // These five kinds are converted by static GetState helpers on their kernel
                // controllers. The casts rely on GetCurrentEntity returning that exact type for
                // the same name.
                if (entityName == "Monitor")
                {
                    nextState = Ralbedor.Kernel.Admin.Controller.MonitorController.GetState((Monitor)current);
                }
                else if (entityName == "TicketStall")
                {
                    nextState = Ralbedor.Kernel.Admin.Controller.TicketStallController.GetState((TicketStall)current);
                }
                else if (entityName == "Window")
                {
                    // Windows have no controller of their own; both their loading and their state
                    // go through WindowGroupController.
                    nextState = Ralbedor.Kernel.Admin.Controller.WindowGroupController.GetWindowState((Window)current);
                }
                else if (entityName == "Turnstile")
                {
                    nextState = Ralbedor.Kernel.Admin.Controller.TurnstileController.GetState((Turnstile)current);
                }
                else if (entityName == "Infomat")
                {
                    nextState = Ralbedor.Kernel.Admin.Controller.InfomatController.GetState((Infomat)current);
                }
                else
                {
                    // Covers every other name. A null current, from an unknown name, serializes to
                    // the text "null".
                    nextState = new JavaScriptSerializer().Serialize(current);
                }
            }

            return new JsonResult { Data = nextState, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        /// <summary>
        /// Maps an entity name to the kernel loader for that kind. Most kinds parse entityId as an
        /// int key, so a non-numeric id throws FormatException. Setting and MonitorTypeAttributes
        /// read entityId in their own way, and any unknown name returns null.
        /// </summary>
        private object GetCurrentEntity(string entityId, string entityName)
        {
            if (entityName == "Infomat")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.InfomatController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "InfomatGroup")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.InfomatGroupController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Monitor")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.MonitorController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Place")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.PlaceController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Queue")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.QueueController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Service")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.ServiceController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "TicketStall")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.TicketStallController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "TicketStallType")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.TicketStallTypeController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Turnstile")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.TurnstileController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "TurnstileGroup")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.TurnstileGroupController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Window")
            {
                int key = int.Parse(entityId);
                // A single window is loaded through WindowGroupController.LoadWindow, while
                // WindowGroup below uses its Load.
                return new Ralbedor.Kernel.Admin.Controller.WindowGroupController().LoadWindow(new StoreConnectionType(null), key);
            }

            if (entityName == "WindowGroup")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.WindowGroupController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Sector")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Admin.Controller.SectorController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Setting")
            {
                // For settings, entityId is the setting's Name, not a number. The first setting
                // whose Name equals it is returned.
                return  new Ralbedor.Kernel.Admin.Controller.AdministratorController().GetSettings(new StoreConnectionType(null)).Find(item => item.Name == entityId);
            }

            if (entityName == "MonitorTypeAttributes")
            {
                // The id has the form "typeId,placeId": "3,12" gives typeKey 3 and placeKey 12. A
                // string with no comma throws IndexOutOfRangeException, and parts after the second
                // are ignored.
                var parts = entityId.Split(',');
                int typeKey = int.Parse(parts[0]);
                int placeKey = int.Parse(parts[1]);

                // Returns an anonymous object so that the serialized state carries both keys next
                // to the attribute list.
                return new { MonitorTypeId = typeKey, PlaceId = placeKey, Attributes = new Ralbedor.Kernel.Admin.Controller.MonitorTypeController().GetAttributes(new StoreConnectionType(null), typeKey, placeKey) };
            }

            // Users and modules come from the security kernel, not the admin kernel.
            if (entityName == "User")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Security.Controller.UserController().Load(new StoreConnectionType(null), key);
            }

            if (entityName == "Module")
            {
                int key = int.Parse(entityId);
                return new Ralbedor.Kernel.Security.Controller.ModuleController().Load(new StoreConnectionType(null), key);
            }

            return null;
        } 
    }
}
