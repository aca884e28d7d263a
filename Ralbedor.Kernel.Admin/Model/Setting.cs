/*
 * Named setting with a value, a type and a description, plus an integer view of the value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Script.Serialization;

namespace Ralbedor.Kernel.Admin.Model
{
    public class Setting
    {
	    public const String EntityName = "Setting";

        public String Name { get; set; }

        [Display(Name = "Значение")]
        public String Value { get; set; }

        public SettingType SettingType { get; set; }

        [Display(Name = "Описание")]
        public String Description { get; set; }

        [ScriptIgnore]
        public String OldState { get; set; }

        /// <summary>
        /// Returns null when the value is null, empty or rejected by Int32.TryParse: "15" gives 15,
        /// while "abc" or "3000000000" give null. The property is hidden from JavaScriptSerializer
        /// output.
        /// </summary>
        [ScriptIgnore]
        public Int32? GetIntValue
        {
            get
            {
                if (String.IsNullOrEmpty(Value)) 
                    return null;

                Int32 intVal;
                if (!Int32.TryParse(Value, out intVal)) 
                    return null;

                return intVal;
            }
        }
    }
}
