/*
 * Lets JavaScriptSerializer handle the two window enums. Serialize writes an object with a Name
 * entry taken from the GetName extension. Deserialize reads a Value entry back into whichever of
 * the two enums is requested.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Ralbedor.Manager.WebApp.Extensions;
using Ralbedor.Kernel.Common.Window;
using Ralbedor.Kernel.Statistics.Model;

namespace Ralbedor.Manager.WebApp.Code
{
    public class JavaScriptEnumConverter : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            // Enum.TryParse accepts a member name or a numeric string, so {"Value":"2"} also
            // parses. A type mismatch, a missing key or a failed parse falls through to the next
            // check and finally to null.
            PlaceWindowAction windowAction;
            if (type == typeof(PlaceWindowAction) &&
                dictionary.ContainsKey("Value") &&
                Enum.TryParse<PlaceWindowAction>(dictionary["Value"].ToString(), out windowAction))
                return windowAction;

            PlaceWindowIdleStatus windowState;
            if (type == typeof(PlaceWindowIdleStatus) &&
                dictionary.ContainsKey("Value") &&
                Enum.TryParse<PlaceWindowIdleStatus>(dictionary["Value"].ToString(), out windowState))
                return windowState;

            return null;
        }

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var result = new Dictionary<string, object>();

            // A boxed value of any other type makes the as-cast null, so an object matching
            // neither enum yields an empty dictionary.
            var windowAction = obj as PlaceWindowAction?;
            if (windowAction.HasValue)
                result["Name"] = windowAction.Value.GetName();

            var windowState = obj as PlaceWindowIdleStatus?;
            if (windowState.HasValue)
                result["Name"] = windowState.Value.GetName();

            return result;
        }

        public override IEnumerable<Type> SupportedTypes
        {
            // Listing both enum types here is what makes the serializer route them to this
            // converter.
            get { return new[] { typeof(PlaceWindowAction), typeof(PlaceWindowIdleStatus) }; }
        }
    }
}
