/*
 * A TraceListener that stores each trace message in MySQL through the trace.* stored procedures.
 * The constructor resolves the connection string, registers the app domain as a source, and
 * preloads the category and method ID caches from trace.Load. Each write finds the calling method
 * on the stack and maps the category and method names to IDs. New names are added to the database
 * under a lock, and each message is then written through trace.Write on a fresh connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MySqlConnector;
using System.Diagnostics;
using System.Threading;

namespace Ralbedor.Kernel.Common.Trace
{
    public class TraceController : TraceListener
    {
        public const string OPERATOR_CATEGORY = "Operator";

        /// <summary>
        /// Serializes database inserts of new categories and methods for both caches.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// These are name-to-ID caches for categories and methods, filled from trace.Load and
        /// extended by _getCategoryID and _getMethodID.
        /// </summary>
        private ConcurrentDictionary<string, int> _categories;
        private ConcurrentDictionary<string, int> _methods;
        private int _sourceID;
        private int _stackFrameNumber;
        private string _connectionString;

        public TraceController()
        {

        }

        /// <summary>
        /// data is a ';'-separated list of name=value pairs, e.g.
        /// "connectionString=RalbedorLogConnectionString". Only the connectionString pair is read,
        /// its value names a configuration entry resolved through ConnectrionStringUtil, and a
        /// later duplicate pair wins.
        /// </summary>
        public TraceController(String data)
        {
            // _stackFrameNumber is the first stack frame _write inspects for the caller; under IIS
            // Express, two more frames are skipped.
            if (Environment.CommandLine.Contains("iisexpress.exe"))
            {
                _stackFrameNumber = 4;
            }
            else
            {
                _stackFrameNumber = 2;
            }

            _categories = new ConcurrentDictionary<string, int>();
            _methods = new ConcurrentDictionary<string, int>();

            string[] pairs = data.Split(new char[] { ';' });

            foreach (var pair in pairs)
            {
                var nameValuePair = pair.Split(new char[] { '=' });

                if (nameValuePair[0] == "connectionString")
                {
                    _connectionString = Ralbedor.Kernel.Common.Data.ConnectrionStringUtil.Get(nameValuePair[1]);
                }

            }

            var hostName = AppDomain.CurrentDomain.FriendlyName;

            // Needs _connectionString, so it must stay after the parsing loop. The app domain's
            // friendly name serves as the source name.
            _sourceID = _getSourceID(hostName);

            using (var connection = new MySqlConnection(_connectionString))
            {
                using (var command = new MySqlCommand("trace.Load", connection))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    connection.Open();

                    // trace.Load returns two result sets, categories then methods, each with an
                    // ID; TryAdd keeps the first ID for a repeated name.
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            _categories.TryAdd(reader.GetValue<string>("CategoryName"), reader.GetValue<int>("ID"));
                        }

                        reader.NextResult();

                        while (reader.Read())
                        {
                            _methods.TryAdd(reader.GetValue<string>("MethodName"), reader.GetValue<int>("ID"));
                        }
                    }
                }
            }



        }

        public override void Write(string message, string category)
        {
            _write(category, message);
        }

        public override void Write(object o, string category)
        {
            _write(category, o.ToString());
        }

        /// <summary>
        /// Writes without a category, including WriteLine, go to the "Undefined" category.
        /// </summary>
        public override void Write(string message)
        {
            _write("Undefined", message);
        }

        public override void WriteLine(string message)
        {
            _write("Undefined", message);
        }

        /// <summary>
        /// The event type name is the category, so Trace.TraceError output is stored under "Error".
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            _write(eventType.ToString(), message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            var message = string.Format(format, args);
            _write(eventType.ToString(), message);
        }

        private void _write(string category, string message)
        {
            var methodName = string.Empty;
            var stackTrace = new StackTrace();
            var frameNumber = _stackFrameNumber;
            // Frame 0 is _write and frame 1 the overriding Write or TraceEvent, so the default of
            // 2 starts at whoever invoked the listener.
            var currentMethod = stackTrace.GetFrame(frameNumber).GetMethod();

            // Frames of types in System.Diagnostics, such as Trace's own dispatch, are stepped
            // over. The first frame outside that namespace, or one with no reflected type, is
            // taken as the caller, logged as "Namespace.Type.Method".
            while (currentMethod.ReflectedType != null && currentMethod.ReflectedType.Namespace == "System.Diagnostics")
                currentMethod = stackTrace.GetFrame(++frameNumber).GetMethod();

            var currentClass = currentMethod.ReflectedType;

            if (currentClass != null)
            {
                methodName = currentClass.FullName + "." + currentMethod.Name;
            }
            else
            {
                methodName = currentMethod.Name;
            }

            var categoryID = _getCategoryID(category);
            // A zero ID, which the getters return when a cache insert fails, or a negative one
            // drops the message.
            if (categoryID > 0)
            {
                var methodID = _getMethodID(methodName);
                if (methodID > 0)
                {
                    using (var connection = new MySqlConnection(_connectionString))
                    {
                        using (var command = new MySqlCommand("trace.Write", connection))
                        {
                            command.CommandType = System.Data.CommandType.StoredProcedure;
                            connection.Open();

                            // Parameters bind by name to trace.Write; Sql.AddParameter ignores the
                            // SqlDbType argument.
                            command.AddParameter("@SourceID", System.Data.SqlDbType.Int, _sourceID);
                            command.AddParameter("@CategoryID", System.Data.SqlDbType.Int, categoryID);
                            command.AddParameter("@MethodID", System.Data.SqlDbType.Int, methodID);
                            command.AddParameter("@ThreadID", System.Data.SqlDbType.Int, Thread.CurrentThread.ManagedThreadId);
                            command.AddParameter("@Message", System.Data.SqlDbType.VarChar, message);
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Double-checked lookup: cached names are read without locking. On a miss, _sync is taken
        /// and the cache rechecked, so two threads logging the same new method call trace.AddMethod
        /// only once.
        /// </summary>
        private int _getMethodID(string methodName)
        {
            int id = 0;
            if (!_methods.TryGetValue(methodName, out id))
            {
                lock (_sync)
                {
                    if (!_methods.TryGetValue(methodName, out id))
                    {
                        using (var connection = new MySqlConnection(_connectionString))
                        {
                            connection.Open();
                            using (var command = new MySqlCommand("trace.AddMethod", connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                command.AddParameter("@MethodName", System.Data.SqlDbType.VarChar, methodName);
                                id = Convert.ToInt32(command.ExecuteScalar());
                            }
                        }
                        // If TryAdd fails, 0 is returned and _write drops the message.
                        if (!_methods.TryAdd(methodName, id))
                            return 0;
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Opens its own connection and returns the ID that trace.AddSource yields for the source
        /// name.
        /// </summary>
        private int _getSourceID(string source)
        {
            using (var connection = new MySqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand("trace.AddSource", connection))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.AddParameter("@SourceName", System.Data.SqlDbType.VarChar, source);
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Works the same way as _getMethodID but uses trace.AddCategory. Both share _sync, so only
        /// one new name is inserted at a time.
        /// </summary>
        private int _getCategoryID(string category)
        {
            int id = 0;
            if (!_categories.TryGetValue(category, out id))
            {
                lock (_sync)
                {
                    if (!_categories.TryGetValue(category, out id))
                    {

                        using (var connection = new MySqlConnection(_connectionString))
                        {
                            connection.Open();
                            using (var command = new MySqlCommand("trace.AddCategory", connection))
                            {
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                command.AddParameter("@CategoryName", System.Data.SqlDbType.VarChar, category);
                                id = Convert.ToInt32(command.ExecuteScalar());
                            }
                        }
                        if (!_categories.TryAdd(category, id))
                            return 0;
                    }
                }
            }
            return id;
        }
    }
}
