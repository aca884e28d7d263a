/*
 * A JsonResult that serializes with Newtonsoft.Json instead of the MVC serializer. Dates are
 * written in the DateFormat pattern. Encode returns the same text as a string, and ExecuteResult
 * writes it to the response.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralbedor.Administrator.WebApp.Formaters
{
    public class CustomJsonResult : JsonResult
    {
        /// <summary>
        /// Year-month-day, a space, 24-hour time with seconds, a space, then milliseconds.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss fff";

        public string Encode()
        {
            IsoDateTimeConverter converter = new IsoDateTimeConverter();
            converter.DateTimeFormat = DateFormat;

            return JsonConvert.SerializeObject(Data, converter);
        }

        /// <summary>
        /// Unlike the base JsonResult, this override does not check JsonRequestBehavior, so GET
        /// requests are answered too.
        /// </summary>
        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            HttpResponseBase response = context.HttpContext.Response;

            if (!string.IsNullOrEmpty(ContentType))
            {
                response.ContentType = ContentType;
            }
            else
            {
                // The content type falls back to application/json when none is set.
                response.ContentType = "application/json";
            }

            if (ContentEncoding != null)
            {
                response.ContentEncoding = ContentEncoding;
            }

            // When Data is null, the headers are set but no body is written.
            if (Data != null)
            {
                IsoDateTimeConverter converter = new IsoDateTimeConverter();
                converter.DateTimeFormat = DateFormat;

                response.Write(JsonConvert.SerializeObject(Data, converter));
            }
        }
    }
}
