/*
 * Holds one trace log record: its source, category, method name, thread, creation time and message
 * text, plus an integer ID.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
    public class TraceItem
    {
       public int ID { get; set; }

       public string Source { get; set; }

       public string CategoryName { get; set; }

       public string MethodName { get; set; }

       public DateTime CreateDate { get; set; }

       public int ThreadID { get; set; }

       public string Message { get; set; }
    }
}
