/*
 * Serves the admin pages and JSON endpoints for queues through a kernel queue controller, with a
 * new StoreConnectionType and the current user's login on each call. Delete posts and then
 * redirects to the list. Edit checks the model and the next reset time before the kernel save, and
 * reports errors on the redisplayed form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
  public class QueueController : Controller
  {
    private Kernel.Admin.Controller.QueueController _controller;

    private string _userLogin
    {
      // Same login lookup as in the place controller: Ralbedor identity name, else the stub or CAS
      // assertion principal name.
      get { return Settings.AuthenticationProvider() == AuthenticationProvider.Ralbedor ? RalbedorAuthenticationModule.CurrentPrincipal.Identity.Name : (Settings.AuthenticationProvider() == AuthenticationProvider.Stub ? new StubPrincipal() : CasAuthentication.CurrentPrincipal)?.Assertion.PrincipalName; }
    }

    public QueueController()
    {
      _controller = new Kernel.Admin.Controller.QueueController();
    }

    public ActionResult Index()
    {
      return View(_controller.GetList(new StoreConnectionType()));
    }

    [HttpPost]
    public ActionResult Delete(int id)
    {
      _controller.Delete(new StoreConnectionType(), id, _userLogin);
      return RedirectToAction("Index");
    }

    public JsonResult GetList()
    {
      List<Queue> list = _controller.GetList(new StoreConnectionType());
      return new JsonResult
      {
        Data = list,
        JsonRequestBehavior = JsonRequestBehavior.AllowGet
      };
    }

    public ActionResult Edit(int? id)
    {
      Queue queue;
      if (id.HasValue)
      {
        queue = _controller.Load(new StoreConnectionType(), id.Value);
        // Only an existing queue gets an OldState snapshot; a new queue leaves it unset.
        queue.OldState = new JavaScriptSerializer().Serialize(queue);
      }
      else
        queue = new Queue
        {
          NextResetTime = DateTime.Now.AddDays(1.0)
        };
      return View(queue);
    }

    [HttpPost]
    public ActionResult Edit(Queue queue)
    {
      // Empty by default, so the view can tell a successful save from a failed one.
      ViewBag.ErrorMessage = string.Empty;
      if (!ModelState.IsValid)
        ViewBag.ErrorMessage = Messages.SaveEntityModelErrorMessage;
      else if (queue.NextResetTime < DateTime.Now)
      {
        ViewBag.ErrorMessage = QueueTexts.SaveErrors;
        ModelState.AddModelError(string.Empty, QueueTexts.NextResetTimeValidationMessage);
      }
      else
      {
        try
        {
          _controller.Save(new StoreConnectionType(), queue, _userLogin);
        }
        catch (Exception ex)
        {
          ViewBag.ErrorMessage = QueueTexts.SaveErrors;
          // The exception message is added as a model-level error so it shows with the form's
          // validation summary.
          ModelState.AddModelError(string.Empty, ex.Message);
          Trace.TraceError("QueueController.Edit error: " + ex);
        }
      }
      return View(queue);
    }

    public JsonResult GetItem(int id)
    {
      try
      {
        Queue entity = _controller.Load(new StoreConnectionType(), id);
        return new JsonResult
        {
          Data = entity,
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
  }
}
