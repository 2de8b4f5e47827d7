/*
 * Maps model objects to and from a local SQLite database by reflection. Each stored model derives
 * from LocalModel, which gives it a LocalId and a CurrentState. The extension methods build
 * SELECT, INSERT, UPDATE and DELETE text whose table name is the runtime class name and whose
 * columns are the public property names. ParseFromReader copies a result row back onto those
 * properties. Values are inlined into the SQL as literals, so what the insert and update builders
 * write must fit the reader's type rules: bools as 1/0, dates as yyyy/MM/dd HH:mm text, null
 * numbers as 0, and null dates and strings as the text NULL.
 */
using Mono.Data.Sqlite;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ServiceTimesheet.App.Native.Models
{
    /// <summary>
    /// Base of every stored model. LocalId is the key of the local row, and CurrentState is stored
    /// as the name of its enum member.
    /// </summary>
    public class LocalModel
    {
        /// <summary>
        /// Never written by the insert builder. Update targets this column whenever it is non-zero,
        /// and select falls back to it when the server Id is 0.
        /// </summary>
        public int LocalId { get; set; }
        /// <summary>
        /// Written as the enum member's name in quotes and read back with Enum.Parse, so renaming a
        /// LocalModelState member stops rows that were already stored from parsing.
        /// </summary>
        public LocalModelState CurrentState { get; set; }
    }

    /// <summary>
    /// Converts between LocalModel subclasses and SQL text. Every method walks
    /// GetType().GetProperties(), so properties declared on the subclass are included, and a column
    /// name must match its property name exactly.
    /// </summary>
    public static class LocalExtentions
    {
        /// <summary>
        /// Set the properties from the model, based on the given reader
        /// </summary>
        /// <param name="model"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static LocalModel ParseFromReader(this LocalModel model, SqliteDataReader result)
        {
            foreach (var prop in model.GetType().GetProperties())
            {
                // CanWrite skips read-only computed properties such as Project.DisplayId,
                // ServiceReport.ServiceNumber and ServiceReport.Editable, which have no columns.
                if (prop.CanWrite && result.GetOrdinal(prop.Name) >= 0)
                {
                    // CurrentState is matched by name before the type switch. An enum's type code
                    // is that of its underlying integer, so it would otherwise fall into the Int32
                    // case, while the column actually holds text.
                    if (prop.Name.Equals("CurrentState"))
                    {
                        var value = result.GetString(result.GetOrdinal(prop.Name));
                        prop.SetValue(model, (LocalModelState)Enum.Parse(typeof(LocalModelState), value));
                    }
                    else
                    {

                        var t = prop.PropertyType;
                        var isNullable = false;
                        // Unwraps Nullable<T> so that, for example, int? takes the Int32 case,
                        // with isNullable choosing the lenient text-parsing path.
                        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            isNullable = true;
                            t = t.GetGenericArguments()[0];
                        }
                        switch (Type.GetTypeCode(t))
                        {
                            case TypeCode.Int32:
                                if (isNullable)
                                {
                                    // Nullable ints are parsed from the value's text, so
                                    // non-numeric content sets null instead of throwing. For
                                    // example, "42" gives 42, while the text NULL or a DBNull
                                    // (whose text is empty) gives null.
                                    var val = -1;
                                    if (int.TryParse(result.GetValue(result.GetOrdinal(prop.Name)).ToString(), out val))
                                    {
                                        prop.SetValue(model, val);
                                    }
                                    else
                                    {
                                        prop.SetValue(model, null);
                                    }
                                }
                                else
                                    prop.SetValue(model, result.GetInt32(result.GetOrdinal(prop.Name)));
                                break;
                            case TypeCode.Boolean:
                                // Booleans are stored as integers (as text for bool?); only 1
                                // reads as true.
                                prop.SetValue(model, Convert.ToInt32(result.GetValue(result.GetOrdinal(prop.Name))) == 1); break;
                            // Int16 and unsigned properties are read through a 32-bit int and then
                            // converted to the exact property type with Convert.ChangeType. The
                            // non-nullable path uses GetInt32, so the column must hold an integer.
                            case TypeCode.Int16:
                            case TypeCode.UInt16:
                            case TypeCode.UInt32:
                                if (isNullable)
                                {
                                    var val = -1;
                                    if (int.TryParse(result.GetValue(result.GetOrdinal(prop.Name)).ToString(), out val))
                                    {
                                        // The parsed value is an int, so it is converted to the
                                        // property's Int16 or unsigned type.
                                        prop.SetValue(model, Convert.ChangeType(val, t));
                                    }
                                    else
                                    {
                                        prop.SetValue(model, null);
                                    }
                                }
                                else
                                    prop.SetValue(model, Convert.ChangeType(result.GetInt32(result.GetOrdinal(prop.Name)), t));
                                break;
                            // 64-bit properties use long parsing or GetInt64, then ChangeType to
                            // Int64 or UInt64.
                            case TypeCode.Int64:
                            case TypeCode.UInt64:
                                if (isNullable)
                                {
                                    long val = -1;
                                    if (long.TryParse(result.GetValue(result.GetOrdinal(prop.Name)).ToString(), out val))
                                    {
                                        prop.SetValue(model, Convert.ChangeType(val, t));
                                    }
                                    else
                                    {
                                        prop.SetValue(model, null);
                                    }
                                }
                                else
                                    prop.SetValue(model, Convert.ChangeType(result.GetInt64(result.GetOrdinal(prop.Name)), t));
                                break;
                            // Parsed with the invariant culture, which matches how the builders
                            // format numbers. A value stored as "2.5" therefore reads back as 2.5
                            // even on a device whose culture uses a decimal comma. Single values
                            // go through double and are narrowed by ChangeType.
                            case TypeCode.Double:
                            case TypeCode.Single:
                                if (isNullable)
                                {
                                    double val = -1;
                                    if (double.TryParse(result.GetValue(result.GetOrdinal(prop.Name)).ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                                    {
                                        prop.SetValue(model, Convert.ChangeType(val, t));
                                    }
                                    else
                                    {
                                        prop.SetValue(model, null);
                                    }
                                }
                                else
                                    prop.SetValue(model, Convert.ChangeType(result.GetDouble(result.GetOrdinal(prop.Name)), t));
                                break;
                            case TypeCode.Decimal:
                                if (isNullable)
                                {
                                    // Decimals are parsed with the invariant culture they are
                                    // written with.
                                    decimal val = Decimal.MinusOne;
                                    if (decimal.TryParse(result.GetValue(result.GetOrdinal(prop.Name)).ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                                    {
                                        prop.SetValue(model, val);
                                    }
                                    else
                                    {
                                        prop.SetValue(model, null);
                                    }
                                }
                                else
                                    prop.SetValue(model, result.GetDecimal(result.GetOrdinal(prop.Name)));
                                break;
                            // Dates are parsed with DateTime.TryParse under the current culture
                            // from the yyyy/MM/dd HH:mm text the builders write, so seconds are
                            // lost on a round trip.
                            case TypeCode.DateTime:
                                if (isNullable)
                                {
                                    // The UtcNow starting value is always overwritten, because
                                    // TryParse assigns its out parameter whether or not parsing
                                    // succeeds.
                                    DateTime val = DateTime.UtcNow;
                                    var stringValue = result.GetValue(result.GetOrdinal(prop.Name)).ToString();
                                    // The quoted text NULL that the builders write for a null date
                                    // fails to parse here, so it reads back as null.
                                    if (DateTime.TryParse(stringValue, out val))
                                    {
                                        prop.SetValue(model, val);
                                    }
                                    else
                                    {
                                        prop.SetValue(model, null);
                                    }
                                }
                                else
                                {
                                    // A non-nullable date whose text fails to parse is not
                                    // assigned, so the property keeps whatever value it held
                                    // before the call.
                                    DateTime val;
                                    if (DateTime.TryParse(result.GetString(result.GetOrdinal(prop.Name)), out val))
                                        prop.SetValue(model, val);
                                }
                                break;
                            // The text NULL, which the builders write for a null string, becomes
                            // an empty string here, so a null string reads back as "" and not
                            // null.
                            case TypeCode.String:
                                if (result.GetValue(result.GetOrdinal(prop.Name)).ToString().Equals("NULL"))
                                    prop.SetValue(model, "");
                                else
                                    prop.SetValue(model, result.GetValue(result.GetOrdinal(prop.Name)).ToString());
                                break;
                        }
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Compose the Sql query for a select for the model
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string ParseToSelectCommand(this LocalModel model)
        {
            if (model == null)
            {
                return string.Empty;
            }
            // Id is found by reflection because LocalModel declares none. Models without an Id
            // property, such as LogEntry, are always selected by LocalId.
            var prop = model.GetType().GetProperties().FirstOrDefault(m => m.Name.Equals("Id"));
            var key = "LocalId";
            var id = model.LocalId;
            if(prop != null)
            {
                // The direct cast requires Id to be a non-nullable int, which is how the models
                // here declare it.
                var value = (int)prop.GetValue(model);
                if(value != 0)
                {
                    key = "Id";
                    id = value;
                }
            }
            return string.Format("Select * FROM [{0}] WHERE {1} = {2}", model.GetType().Name, key, id);
        }

        /// <summary>
        /// Compose the Sql query to insert the model
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string ParseToInsertCommand(this LocalModel model)
        {
            if (model == null)
            {
                return string.Empty;
            }
            var columns = string.Empty;
            var values = string.Empty;
            foreach (var prop in model.GetType().GetProperties())
            {
                if (prop.CanWrite)
                {
                    if (prop.Name.Equals("CurrentState"))
                    {
                        // A comma is added before an item only once its list is non-empty, so the
                        // first column and the first value get none.
                        if (!string.IsNullOrEmpty(columns))
                            columns += ",";
                        if (!string.IsNullOrEmpty(values))
                            values += ",";
                        columns += prop.Name;
                        // Inside quoted text, commas become dots and single quotes become double
                        // quotes, so a single quote in a value cannot close the SQL literal.
                        // Strings get the same replacement, so a name such as "a,b" is stored as
                        // "a.b".
                        values += string.Format("'{0}'", prop.GetValue(model).ToString().Replace(',', '.').Replace('\'', '"')); continue;
                    }
                    // LocalId is never inserted, so whatever value the model holds for it is
                    // ignored here.
                    if (prop.Name.Equals("LocalId"))
                        continue;

                    // Nullable properties are switched on their underlying type, so int? and int
                    // share a case.
                    switch (Type.GetTypeCode(Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType))
                    {
                        case TypeCode.Int32:
                        case TypeCode.Int16:
                        case TypeCode.Int64:
                        case TypeCode.UInt16:
                        case TypeCode.UInt32:
                        case TypeCode.UInt64:
                        case TypeCode.Double:
                        case TypeCode.Single:
                        case TypeCode.Decimal:
                            if (!string.IsNullOrEmpty(columns))
                                columns += ",";
                            if (!string.IsNullOrEmpty(values))
                                values += ",";
                            columns += prop.Name;
                            // Null numbers are written as 0, so a nullable number that was null
                            // reads back as 0 and not null. Numbers are formatted with the
                            // invariant culture.
                            values += string.Format(CultureInfo.InvariantCulture, "{0}", prop.GetValue(model) == null ? 0 : prop.GetValue(model)); break;
                        case TypeCode.Boolean:
                            if (!string.IsNullOrEmpty(columns))
                                columns += ",";
                            if (!string.IsNullOrEmpty(values))
                                values += ",";
                            columns += prop.Name;
                            // Bools become 1 or 0, and ParseFromReader reads only 1 back as true.
                            values += string.Format("{0}", prop.GetValue(model) == null ? 0 : ((bool)prop.GetValue(model)) ? 1 : 0); break;
                        case TypeCode.DateTime:
                            if (!string.IsNullOrEmpty(columns))
                                columns += ",";
                            if (!string.IsNullOrEmpty(values))
                                values += ",";
                            columns += prop.Name;
                            // Dates are written as quoted yyyy/MM/dd HH:mm text. A null date is
                            // written as the quoted text NULL, not as SQL NULL, and
                            // ParseFromReader reads that back as null for a nullable date.
                            values += string.Format("'{0}'", prop.GetValue(model) == null ? "NULL" : ((DateTime)prop.GetValue(model)).ToString("yyyy/MM/dd HH:mm")); break;
                        case TypeCode.String:
                            if (!string.IsNullOrEmpty(columns))
                                columns += ",";
                            if (!string.IsNullOrEmpty(values))
                                values += ",";
                            columns += prop.Name;
                            // A null string is stored as the text 'NULL', which ParseFromReader
                            // turns into an empty string.
                            values += string.Format("'{0}'", prop.GetValue(model) == null ? "NULL" : prop.GetValue(model).ToString().Replace(',', '.').Replace('\'', '"')); break;
                    }
                }
            }
            // The table name is the runtime class name, so a Materials instance inserts into
            // [Materials].
            return string.Format("INSERT INTO [{0}] ({1}) VALUES({2});", model.GetType().Name, columns, values);
        }

        /// <summary>
        /// Compose the Sql query to update the model
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string ParseToUpdateCommand(this LocalModel model)
        {
            if (model == null)
            {
                return string.Empty;
            }
            var updateOnLocal = model.LocalId != 0;
            var idProperty = updateOnLocal ? "LocalId" : "Id";
            // Starts as LocalId and is replaced by the Id value below only when updating on the
            // server Id.
            var idValue = model.LocalId;
            var statement = string.Empty;
            foreach (var prop in model.GetType().GetProperties())
            {
                if (prop.CanWrite)
                {
                    if (prop.Name.Equals("CurrentState"))
                    {
                        if (!string.IsNullOrEmpty(statement))
                            statement += ",";
                        statement += string.Format("{1} = '{0}'", prop.GetValue(model).ToString().Replace(',', '.').Replace('\'', '"'), prop.Name); continue;
                    }
                    if (prop.Name.Equals("LocalId"))
                        continue;
                    //if we are not updating on the local id, we update with the server id
                    if (prop.Name.Equals("Id") && !updateOnLocal)
                        idValue = ((int?)prop.GetValue(model)).GetValueOrDefault(0);
                    // Id itself also reaches the Int32 case and is written into the SET list, so
                    // an update keyed on LocalId copies the model's current Id into the row.
                    switch (Type.GetTypeCode(Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType))
                    {
                        case TypeCode.Int32:
                        case TypeCode.Int16:
                        case TypeCode.Int64:
                        case TypeCode.UInt16:
                        case TypeCode.UInt32:
                        case TypeCode.UInt64:
                        case TypeCode.Double:
                        case TypeCode.Single:
                        case TypeCode.Decimal:
                            if (!string.IsNullOrEmpty(statement))
                                statement += ",";
                            // A null number is written as 0 here as well, so saving a null
                            // ModifiedBy stores 0.
                            statement += string.Format(CultureInfo.InvariantCulture, "{1} = {0}", prop.GetValue(model) == null ? 0 : prop.GetValue(model), prop.Name); break;
                        case TypeCode.Boolean:
                            if (!string.IsNullOrEmpty(statement))
                                statement += ",";
                            // A null bool? is written as 0, as on insert.
                            statement += string.Format("{1} = {0}", prop.GetValue(model) == null ? 0 : ((bool)prop.GetValue(model)) ? 1 : 0, prop.Name); break;
                        case TypeCode.DateTime:
                            if (!string.IsNullOrEmpty(statement))
                                statement += ",";
                            // Uses the same yyyy/MM/dd HH:mm text as the insert builder, and a
                            // null date becomes the quoted text NULL.
                            statement += string.Format("{1} = '{0}'", prop.GetValue(model) == null ? "NULL" : ((DateTime)prop.GetValue(model)).ToString("yyyy/MM/dd HH:mm"), prop.Name); break;
                        case TypeCode.String:
                            if (!string.IsNullOrEmpty(statement))
                                statement += ",";
                            statement += string.Format("{1} = '{0}'", prop.GetValue(model) == null ? "NULL" : prop.GetValue(model).ToString().Replace(',', '.').Replace('\'', '"'), prop.Name); break;
                    }
                }
            }
            // In this format string, {1} is the key column, {2} the SET list and {3} the key
            // value.
            return string.Format("UPDATE [{0}] SET {2} WHERE {1}={3};", model.GetType().Name, idProperty, statement, idValue);
        }

        /// <summary>
        /// Compose the Sql query to delete the model
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string ParseToDeleteCommand(this LocalModel model, bool local = false)
        {
            if (model == null)
            {
                return string.Empty;
            }
            var idValue = model.LocalId;
            var idProperty = local ? "LocalId" : "Id";
            foreach (var prop in model.GetType().GetProperties())
            {
                if (prop.Name.Equals("Id") && !local)
                {
                    // Unboxing the boxed int Id as int? is valid, because a boxed int can be
                    // unboxed to Nullable<int>.
                    idValue = ((int?)prop.GetValue(model)).GetValueOrDefault(0);
                    continue;
                }
            }
            return string.Format("DELETE FROM [{0}] WHERE {1}={2}", model.GetType().Name, idProperty, idValue);
        }
    }
}
