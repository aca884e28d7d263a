/*
 * A DefaultModelBinder that turns empty strings into null at every level of the bound object
 * graph.
 */
using System.Web.Mvc;

namespace Ralbedor.Administrator.WebApp.Formaters
{
    public class EmptyStringModelBinder : DefaultModelBinder
    {
        public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            bindingContext.ModelMetadata.ConvertEmptyStringToNull = true;
            // Making itself the default binder means nested properties are bound by this class
            // too, so the empty-string rule reaches them.
            Binders = new ModelBinderDictionary { DefaultBinder = this };

            return base.BindModel(controllerContext, bindingContext);
        }
    }
}
