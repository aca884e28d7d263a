using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace Ralbedor.Manager.WebApp.Code
{
    /// <summary>
    /// Converter for JS-serializing TimeSpan as string value
    /// </summary>
    /// <see cref="http://stackoverflow.com/questions/12775375/timespan-serialization-to-json-using-javascriptserializer"/>
    public class JavaScriptTimespanConverter : JavaScriptConverter
    {
        // List of known types that the JavaScriptConverter will serialize or deserialize. 
        public override IEnumerable<Type> SupportedTypes
        {
            // Only TimeSpan is handled. It is written as {"Value": text} in the format below.
            get { return new[] { typeof(TimeSpan) }; }
        }

        // Serializes a JavaScriptConverter instance data into a Dictionary data structure using 
        // an instance of the JavaScriptSerializer object
        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var timespan = obj as TimeSpan?;
            var result = new Dictionary<string, object>();
            if (timespan.HasValue)
                result["Value"] = TimespanToString(timespan.Value);
            return result;
        }

        // Deserializes a dictionary of user-defined data into an instance of a type using 
        // an instance of the JavaScriptSerializer object
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            // A missing "Value" key or another target type yields null rather than an exception.
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            if (type == typeof(TimeSpan) && dictionary.ContainsKey("Value"))
            {
                return TimespanFromString(dictionary["Value"].ToString());
            }
            return null;
        }

        /// <summary>
        /// Конвертирует TimeSpan в строку с форматом H:mm:ss
        /// </summary>
        private string TimespanToString(TimeSpan timespan)
        {
            // Milliseconds are dropped. Under one hour the result is "mm:ss", e.g. 4m7s gives
            // "04:07". Otherwise hours are unpadded and may exceed 23: 1h5m3s gives "1:05:03" and
            // 25h gives "25:00:00".
            return timespan.TotalHours >= 1d
                ? string.Format("{0}:{1:00}:{2:00}", Math.Floor(timespan.TotalHours), timespan.Minutes, timespan.Seconds)
                : string.Format("{0:00}:{1:00}", timespan.Minutes, timespan.Seconds);
        }

        /// <summary>
        /// Конвертирует строку с форматом H:mm:ss в TimeSpan
        /// </summary>
        private TimeSpan TimespanFromString(string timespanString)
        {
            // Parts that fail to parse stay 0. Any part count other than 2 or 3, e.g. "1:2:3:4",
            // gives TimeSpan.Zero.
            int hours = 0, minutes = 0, seconds = 0;
            if (timespanString != null)
            {
                var parts = timespanString.Split(':');
                // Two parts are minutes:seconds, matching the short output form.
                if (parts.Length == 2)
                {
                    int.TryParse(parts[0], out minutes);
                    int.TryParse(parts[1], out seconds);
                }
                else if (parts.Length == 3)
                {
                    int.TryParse(parts[0], out hours);
                    int.TryParse(parts[1], out minutes);
                    int.TryParse(parts[2], out seconds);
                }
            }

            // The constructor normalizes overflow, so "90:00" becomes 1:30:00. Totals beyond
            // TimeSpan's range throw ArgumentOutOfRangeException.
            return new TimeSpan(hours, minutes, seconds);
        }
    }
}
