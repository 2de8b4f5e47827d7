/*
 * Owns the path of the single on-device SQLite file and the connection logic every provider
 * inherits. The static Current accessor creates the file and all tables on first use, or adds any
 * missing tables to an existing file, and it backs the static Log and GetLog helpers. Tables are
 * generated by reflection from each model type: the class name becomes the table name and each
 * writable, non-list property becomes a column. Callers pair openConnection with closeConnection
 * around each command, and closeConnection also disposes the connection object.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Linq;
using Android.App;
using Mono.Data.Sqlite;
using ServiceTimesheet.App.Native.Models;
using System.Collections.Generic;
using System.Diagnostics;

namespace ServiceTimesheet.App.Native.Providers
{
    public class DataConnection
    {
        /// <summary>
        /// Shared instance created lazily by Current; derived providers each construct their own
        /// instance and so their own connection object.
        /// </summary>
        private static DataConnection current;
        SqliteConnection connection;
        private static string dbpath = Path.Combine(Application.Context.FilesDir.Path, "RENVATEC_Local.db3");

        public static DataConnection Current
        {
            get
            {
                // On first access only, a missing file is created and filled with tables by the
                // constructor, while an existing file just gets any missing tables added by
                // UpdateDB.
                if (current == null)
                {
                    bool exists = File.Exists(dbpath);
                    current = new DataConnection(!exists);
                    if (exists) { current.UpdateDB(); }
                }
                return current;
            }
        }

        /// <summary>
        /// Only with forced true does the constructor create the file and its tables; the default
        /// used by the derived providers touches nothing on disk.
        /// </summary>
        public DataConnection(bool forced = false)
        {
            if (forced)
            {
                //create
                SqliteConnection.CreateFile(dbpath);
                UpdateDB();
            }
        }

        /// <summary>
        /// Creates each of the eleven model tables that does not yet exist; existing tables are
        /// left as they are, so properties added to a model later get no new column here.
        /// </summary>
        public void UpdateDB()
        {
            if (!tableExists(typeof(Client))) createTabel(typeof(Client));
            if (!tableExists(typeof(Materials))) createTabel(typeof(Materials));
            if (!tableExists(typeof(ServiceReport))) createTabel(typeof(ServiceReport));
            if (!tableExists(typeof(Project))) createTabel(typeof(Project));
            if (!tableExists(typeof(Timesheet))) createTabel(typeof(Timesheet));
            if (!tableExists(typeof(TimesheetEntry))) createTabel(typeof(TimesheetEntry));
            if (!tableExists(typeof(TimesheetPicture))) createTabel(typeof(TimesheetPicture));
            if (!tableExists(typeof(User))) createTabel(typeof(User));
            if (!tableExists(typeof(Ship))) createTabel(typeof(Ship));
            if (!tableExists(typeof(Engine))) createTabel(typeof(Engine));
            if (!tableExists(typeof(LogEntry))) createTabel(typeof(LogEntry));
        }

        /// <summary>
        /// Drops and recreates seven tables, which empties them; User, Ship, Engine and LogEntry
        /// are not touched. If a drop fails, that table is not recreated.
        /// </summary>
        public void ClearDB()
        {
            if (tableDrop(typeof(Client))) createTabel(typeof(Client));
            if (tableDrop(typeof(Materials))) createTabel(typeof(Materials));
            if (tableDrop(typeof(ServiceReport))) createTabel(typeof(ServiceReport));
            if (tableDrop(typeof(Project))) createTabel(typeof(Project));
            if (tableDrop(typeof(Timesheet))) createTabel(typeof(Timesheet));
            if (tableDrop(typeof(TimesheetEntry))) createTabel(typeof(TimesheetEntry));
            if (tableDrop(typeof(TimesheetPicture))) createTabel(typeof(TimesheetPicture));
        }

        /// <summary>
        /// True when the select built by the model returns at least one row; the finally block
        /// closes the connection even if the query throws.
        /// </summary>
        public bool Exists(LocalModel model)
        {
            openConnection();
            bool exists = false;
            try
            {
                using (var comm = Connection.CreateCommand())
                {
                    comm.CommandText = model.ParseToSelectCommand();
                    using var rdr = comm.ExecuteReader();
                    exists = rdr.HasRows;
                }
            }
            finally
            {
                closeConnection();
            }


            return exists;
        }

        public SqliteConnection Connection {
            get {
                if (connection == null)
                    connection = new SqliteConnection("Data Source=" + dbpath);
                return connection;
            }

            
        }

        /// <summary>
        /// Writes one LogEntry stamped with the current UTC time through the shared Current
        /// instance, opening and closing its connection around the insert.
        /// </summary>
        public static void Log(string Message)
        {
            using (var comm = Current.Connection.CreateCommand())
            {
                LogEntry entry = new LogEntry();
                entry.Date = DateTime.UtcNow;
                entry.Message = Message;

                Current.openConnection();
                comm.CommandText = entry.ParseToInsertCommand();
                comm.ExecuteNonQuery();
                Current.closeConnection();
            }
        }

        /// <summary>
        /// Reads all log rows through Current. A row that fails to parse is skipped. If the query
        /// itself fails, the list gets an extra entry holding only the exception message, placed
        /// after any rows already read.
        /// </summary>
        public static List<LogEntry> GetLog()
        {
            List<LogEntry> result = new List<LogEntry>();
            try
            {
                using (var comm = Current.Connection.CreateCommand())
                {
                    comm.CommandText = "select * from [LogEntry]";


                    Current.openConnection();
                    using var rdr = comm.ExecuteReader();
                    while (rdr.Read())
                    {
                        try
                        {
                            result.Add(new LogEntry().ParseFromReader(rdr) as LogEntry);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    Current.closeConnection();
                }
            }
            catch (Exception ex)
            {

                Debug.WriteLine(ex.Message);
                Current.closeConnection();
                result.Add(new LogEntry() { Message = ex.Message });
            }
            return result;
        }

        /// <summary>
        /// Returns early when already open, so a caller may call this repeatedly without error.
        /// </summary>
        public void openConnection()
        {
            if (Connection.State == System.Data.ConnectionState.Open)
                return;
            Connection.Open();
        }
        /// <summary>
        /// Closes when not already closed, then disposes the connection object and forces a full
        /// garbage collection on every call.
        /// </summary>
        public void closeConnection()
        {
            if (Connection.State != System.Data.ConnectionState.Closed)
            {
                Connection.Close();
            }
            Connection.Dispose();
            GC.Collect();
        }
        /// <summary>
        /// Probes the table with a select on the type's name; any exception, such as one for a
        /// missing table, is read as the table being absent.
        /// </summary>
        private bool tableExists(Type Model)
        {
            try
            {
                openConnection();
                using (var comm = Connection.CreateCommand())
                {
                    comm.CommandText = string.Format(@"SELECT * FROM [{0}]", Model.Name);
                    comm.ExecuteNonQuery();
                }
                closeConnection();
                return true;
            }
            catch (Exception) { return false; }
        }
        private bool tableDrop(Type Model)
        {
            try
            {
                openConnection();
                using (var comm = Connection.CreateCommand())
                {
                    comm.CommandText = string.Format(@"DROP TABLE [{0}]", Model.Name);
                    comm.ExecuteNonQuery();
                }
                closeConnection();
                return true;
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// For a type Note with properties LocalId (int), Text (string), Lines (List&lt;string&gt;)
        /// and Due (DateTime?), this builds CREATE TABLE [Note] ([LocalId] INTEGER PRIMARY KEY
        /// AUTOINCREMENT ,[Text] TEXT,[Due] TEXT); with columns in the order reflection returns the
        /// properties.
        /// </summary>
        private void createTabel(Type Model)
        {
            StringBuilder sb = new StringBuilder();


            var Props = Model.GetProperties();

            sb.AppendFormat(@"CREATE TABLE [{0}] (", Model.Name);
            int addedCount = 0;
            foreach (var item in Props)
            {
                // List properties (the child collections) and read-only properties get no column.
                if (typeof(System.Collections.IList).IsAssignableFrom(item.PropertyType))
                {
                    continue;
                }
                if (!item.CanWrite)
                {
                    continue;
                }
                // The comma goes before every column after the first, so skipped properties never
                // leave a stray separator.
                if (addedCount > 0)
                    sb.AppendFormat(@",");
                // Only a property named exactly LocalId becomes the autoincrementing primary key;
                // an Id property gets an ordinary column.
                if (item.Name.Equals("LocalId"))
                {
                    sb.AppendFormat(@"[{0}] {1} PRIMARY KEY AUTOINCREMENT ", item.Name, getSqlTypeName(item.PropertyType));
                }
                else
                {
                    sb.AppendFormat(@"[{0}] {1}", item.Name, getSqlTypeName(item.PropertyType));
                }

                addedCount++;
            }

            sb.AppendFormat(@");");
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = sb.ToString();
                comm.ExecuteNonQuery();
            }
            closeConnection();
        }
        /// <summary>
        /// Maps a CLR type to a SQLite column type. Every Nullable&lt;&gt; type, even int?, is
        /// stored as TEXT. Enums map by their underlying type, so an int-based enum becomes
        /// INTEGER. Byte, SByte and other unlisted types fall through to TEXT.
        /// </summary>
        private string getSqlTypeName(Type PropertyType)
        {
            TypeCode typeCode = Type.GetTypeCode(PropertyType);
            if (PropertyType.IsGenericType && PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return (@"TEXT");
            }
            else
            {
                switch (typeCode)
                {
                    case TypeCode.Boolean:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    case TypeCode.UInt16:
                    case TypeCode.UInt32:
                    case TypeCode.UInt64:
                        return "INTEGER";

                    case TypeCode.Decimal:
                    case TypeCode.Double:
                    case TypeCode.Single:
                        return "REAL";

                    case TypeCode.Char:
                    case TypeCode.DateTime:
                    case TypeCode.String:
                        return "TEXT";
                    default:
                        return "TEXT";
                }
            }
        }
    }
}
