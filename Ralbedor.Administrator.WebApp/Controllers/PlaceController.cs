/*
 * Serves the admin pages and JSON endpoints for places by passing each request to a kernel place
 * controller with a new StoreConnectionType and the current user's login. Read actions return the
 * loaded list or item as a view or JSON. Edit and order changes are written through the kernel
 * controller's Save and SaveChangedOrder. Delete first checks that no window group or sector still
 * uses the place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using DotNetCasClient;
using Ralbedor.Administrator.WebApp.Filters;
using Ralbedor.Administrator.WebApp.Resources;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Ralbedor.Kernel.Security;
using Ralbedor.Kernel.Security.Filters;
using Ralbedor.Kernel.Security.Implementation;
using Ralbedor.Manager.WebApp;

namespace Ralbedor.Administrator.WebApp.Controllers
{
  [ErrorHandling]
  [CasAuthorize(Permissions = "Settings:Edit")]
  [RalbedorAuthorize(Permissions = "Settings:Edit")]
  public class PlaceController : Controller
  {
    /// <summary>
    /// Created in the constructor, so each MVC controller instance has its own kernel controller.
    /// </summary>
    private Kernel.Admin.Controller.PlaceController _controller;

    /// <summary>
    /// Login recorded with deletes and saves: the Ralbedor identity name, or the assertion's
    /// principal name from a stub or CAS principal; a null CAS principal gives null through the ?.
    /// operator.
    /// </summary>
    private string _userLogin
    {
      get { return Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor ? RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name : (Settings.AuthenticationProvider() == AuthenticationProvider.Stub ? new StubPrincipal() : CasAuthentication.CurrentPrincipal)?.Assertion.PrincipalName; }
    }

    public PlaceController()
    {
      _controller = new Kernel.Admin.Controller.PlaceController();
    }

    public ActionResult Index()
    {
      List<Place> list = _controller.GetList(new StoreConnectionType());
      return View(list);
    }

    public JsonResult GetList()
    {
      List<Place> list = _controller.GetList(new StoreConnectionType());
      return new JsonResult
      {
        Data = list,
        JsonRequestBehavior = JsonRequestBehavior.AllowGet
      };
    }

    /// <summary>
    /// Returns true on success, or an object whose Error holds a localized or exception message; it
    /// sets no AllowGet, so a GET request to it is refused.
    /// </summary>
    public JsonResult Delete(int id)
    {
      try
      {
        // Loads every window group and checks PlaceID in memory; a place that is still referenced
        // is reported, not deleted.
        List<WindowGroup> source = new WindowGroupController().GetList(new StoreConnectionType());
        if (source.Any(item => item.PlaceID == id))
          return new JsonResult
          {
            Data = new { Error = PlaceTexts.CantDeleteUsedInWindowGroups }
          };
        // Sector usage is checked only after the window-group check passes, so a place used by
        // both reports the window-group error.
        if (new Kernel.Admin.Controller.SectorController().GetPlaceSectors(new StoreConnectionType(), id).Count > 0)
          return new JsonResult
          {
            Data = new { Error = PlaceTexts.CantDeleteUsedInSectors }
          };
        _controller.Delete(new StoreConnectionType(), id, _userLogin);
      }
      catch (Exception ex)
      {
        // Only the message is traced here, unlike Edit, which traces the whole exception.
        Trace.TraceError("PlaceController.Delete(id={0}) error: {1}", id, ex.Message);
        return new JsonResult
        {
          Data = new { Error = ex.Message }
        };
      }
      return new JsonResult
      {
        Data = true
      };
    }

    public ActionResult Edit(int? id, string mainPageUrl = null)
    {
      Place place = id.HasValue ? _controller.Load(new StoreConnectionType(), id.Value) : new Place();
      // Snapshot of the place before editing; a new place gets the serialized empty object.
      place.OldState = new JavaScriptSerializer().Serialize(place);
      // Return link for the view: the caller's page if one was given, else the index.
      ViewBag.MainPage = string.IsNullOrEmpty(mainPageUrl) ? Url.Action("Index") : mainPageUrl;
      return View(place);
    }

    [HttpPost]
    public ActionResult Edit(Place entity)
    {
      // On both success and failure the same view is shown again, with ErrorMessage set only on
      // failure.
      if (ModelState.IsValid)
      {
        try
        {
          _controller.Save(new StoreConnectionType(), entity, _userLogin);
        }
        catch (Exception ex)
        {
          ViewBag.ErrorMessage = ex.Message;
          Trace.TraceError("PlaceController.Edit error: " + ex);
        }
      }
      else
        ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
      // The POST does not keep any mainPageUrl from the GET, so the return link always falls back
      // to the index.
      ViewBag.MainPage = Url.Action("Index");
      return View(entity);
    }

    public JsonResult GetItem(int id)
    {
      try
      {
        Place place = _controller.Load(new StoreConnectionType(), id);
        return new JsonResult
        {
          Data = place,
          JsonRequestBehavior = JsonRequestBehavior.AllowGet
        };
      }
      catch (Exception ex)
      {
        return new JsonResult
        {
          Data = new { Error = ex.Message },
          JsonRequestBehavior = JsonRequestBehavior.AllowGet
        };
      }
    }

    /// <summary>
    /// Exceptions from the kernel save are not caught here, unlike Delete and GetItem.
    /// </summary>
    [HttpPost]
    public JsonResult SaveChangedOrder(List<Place> changedEntities)
    {
      _controller.SaveChangedOrder(new StoreConnectionType(), changedEntities, _userLogin);
      return new JsonResult
      {
        Data = true
      };
    }
  }
}
