/*
 * Renders the usual editor for a model property followed by a span holding a required-field
 * asterisk.
 */
using System.Web;
using System.Web.Mvc.Html;
using System.Linq.Expressions;
using System;

namespace System.Web.Mvc.Html
{
  public static class SDS
  {
    public static MvcHtmlString RequireEditorFor<TModel, TValue>(this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression)
    {
      return new MvcHtmlString(html.EditorFor(expression).ToHtmlString() + "<span class='require-field'>*</span>");
    }
  }
}
