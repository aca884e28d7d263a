/*
 * Checks that TraceController, added as a trace listener, writes a warning into the log database.
 * The category and the calling method are stored in tables of their own, which the test joins to
 * read back.
 */
using System;
using System.Diagnostics;
using MySqlConnector;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Trace;
using Xunit;

namespace Ralbedor.Tests.Data
{
    public class TraceControllerTests
    {
        [Fact]
        public void TraceMessageLandsInLogWithCategoryAndMethod()
        {
            var text = "trace " + Guid.NewGuid();
            // The initialization string names the connection string setting the listener writes
            // to.
            var listener = new TraceController("connectionString=RalbedorLogConnectionString");
            Trace.Listeners.Add(listener);
            try
            {
                Trace.TraceWarning(text);
            }
            finally
            {
                // Removed in finally so that later tests do not log to the database, even when
                // tracing throws.
                Trace.Listeners.Remove(listener);
            }

            using (var connection = new MySqlConnection(ConnectrionStringUtil.Get("RalbedorLogConnectionString")))
            using (var command = new MySqlCommand("SELECT c.CategoryName, m.MethodName FROM trace.Message t JOIN trace.Category c ON c.ID = t.CategoryID JOIN trace.Method m ON m.ID = t.MethodID WHERE t.Message = @Message", connection))
            {
                command.Parameters.AddWithValue("@Message", text);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // Trace.TraceWarning is stored under the category "Warning".
                    Assert.Equal("Warning", reader.GetString(0));
                    // The method stored is the caller of Trace.TraceWarning, given as the full
                    // type name plus the method name.
                    Assert.Equal(typeof(TraceControllerTests).FullName + "." + nameof(TraceMessageLandsInLogWithCategoryAndMethod), reader.GetString(1));
                }
            }
        }
    }
}
