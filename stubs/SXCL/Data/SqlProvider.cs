// Stand-in for the maker's library SXCL, written from its callers: the data layer.
// SQL Server is not available here, so the project's T-SQL runs on SQLite through Mono.Data.Sqlite.
// Only the T-SQL forms the project uses are turned into SQLite's, by rewriting the text outside
// quoted literals: Top n, GetDate(), DateAdd, Convert(..,101), Len, Replicate, string "+" beside a
// quoted literal, "Delete X Where" and parenthesised union operands. Dates are stored as text
// 'yyyy-MM-dd HH:mm:ss'.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using SXCL.Core;

namespace SXCL.Data
{
    public class SqlProvider : IDisposable
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private SqliteConnection connection;

        /// <summary>connectionString: "Data Source=Data/TeldeRen.db"; a relative file is taken from the web root.</summary>
        public SqlProvider(string connectionString)
        {
            connection = new SqliteConnection(Resolve(connectionString));
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA busy_timeout=5000;";
                command.ExecuteNonQuery();
            }
        }

        private static string Resolve(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString ?? string.Empty;
            string key = builder.ContainsKey("Data Source") ? "Data Source" : (builder.ContainsKey("DataSource") ? "DataSource" : null);
            if (key == null) return builder.ConnectionString;
            string file = Convert.ToString(builder[key]).Replace('\\', '/');
            if (file != ":memory:" && !Path.IsPathRooted(file)) file = Path.Combine(WebRoot(), file);
            builder.Remove(key);
            builder["Data Source"] = file;
            // Open sets the journal mode (Delete unless given); WAL lets readers and a writer meet.
            if (!builder.ContainsKey("Journal Mode")) builder["Journal Mode"] = "WAL";
            return builder.ConnectionString;
        }

        private static string WebRoot()
        {
            return SXCL.Current.PhysicalPath;
        }

        public void Dispose()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        // ---- raw SQL ----------------------------------------------------------------------

        /// <summary>Runs the statements; the rows affected.</summary>
        public int SqlQuery(string sql, params SqlParameter[] parameters)
        {
            using (SqliteCommand command = Command(sql, parameters))
                return command.ExecuteNonQuery();
        }

        /// <summary>The first column of the first row; null when there is no row.</summary>
        public object SqlScalar(string sql, params SqlParameter[] parameters)
        {
            using (SqliteCommand command = Command(sql, parameters))
            using (SqliteDataReader reader = command.ExecuteReader())
                return reader.Read() ? Value(reader, 0) : null;
        }

        /// <summary>The first row; an empty Hash when there is none.</summary>
        public Hash SqlReader(string sql, params SqlParameter[] parameters)
        {
            using (SqliteCommand command = Command(sql, parameters))
            using (SqliteDataReader reader = command.ExecuteReader())
                return reader.Read() ? Row(reader) : new Hash();
        }

        /// <summary>All rows.</summary>
        public Table SqlSelect(string sql, params SqlParameter[] parameters)
        {
            using (SqliteCommand command = Command(sql, parameters))
                return Rows(command);
        }

        /// <summary>Page pageId (from 1) of sql, which ends with its Order By; countSql gives the total.</summary>
        public Table SqlSelect(string sql, string countSql, int pageId, int pageSize, params SqlParameter[] parameters)
        {
            int count = Count(SqlScalar(countSql, parameters));
            return Page(Translate(sql).TrimEnd().TrimEnd(';'), count, pageId, pageSize, parameters);
        }

        /// <summary>Fills a DataSet with one table of the rows.</summary>
        public void SqlFill(string sql, SqlParameter[] parameters, out DataSet dataSet)
        {
            dataSet = new DataSet();
            DataTable table = dataSet.Tables.Add("Table");
            using (SqliteCommand command = Command(sql, parameters))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(UniqueName(table, reader.GetName(i)), typeof(object));
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++) values[i] = Value(reader, i);
                    table.Rows.Add(values);
                }
            }
        }

        // ---- table helpers ----------------------------------------------------------------

        public object DoScalar(string table, string field, bool and, params string[] terms)
        {
            return SqlScalar(Select(table, field, and, terms));
        }

        public Hash DoReader(string table, string fields, bool and, params string[] terms)
        {
            return SqlReader(Select(table, fields, and, terms));
        }

        public Table DoSelect(string table, string fields, bool and, params string[] terms)
        {
            return SqlSelect(Select(table, fields, and, terms));
        }

        /// <summary>Page pageId (from 1) of the rows, with ItemCount the total.</summary>
        public Table DoSelect(string table, int pageId, int pageSize, string fields, bool and, params string[] terms)
        {
            string where = Where(and, terms), order = OrderBy(terms);
            int count = Count(SqlScalar("SELECT COUNT(*) FROM " + table + where));
            return Page(Translate("SELECT " + fields + " FROM " + table + where + order), count, pageId, pageSize, null);
        }

        /// <summary>Inserts the values whose keys are real, non-identity columns of table.</summary>
        public int DoInsert(string table, Hash values)
        {
            List<string> names = new List<string>();
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            Columns(table, values, names, parameters);
            if (names.Count == 0) return 0;
            StringBuilder sql = new StringBuilder("INSERT INTO " + table + " (");
            StringBuilder list = new StringBuilder();
            for (int i = 0; i < names.Count; i++)
            {
                if (i > 0) { sql.Append(", "); list.Append(", "); }
                sql.Append("[" + names[i] + "]");
                list.Append(parameters[i].ParameterName);
            }
            sql.Append(") VALUES (").Append(list).Append(")");
            return Execute(sql.ToString(), parameters);
        }

        /// <summary>Updates the rows matching terms with the values whose keys are real, non-identity columns.</summary>
        public int DoUpdate(string table, Hash values, bool and, params string[] terms)
        {
            List<string> names = new List<string>();
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            Columns(table, values, names, parameters);
            if (names.Count == 0) return 0;
            StringBuilder sql = new StringBuilder("UPDATE " + table + " SET ");
            for (int i = 0; i < names.Count; i++)
                sql.Append(i > 0 ? ", " : string.Empty).Append("[" + names[i] + "]=" + parameters[i].ParameterName);
            sql.Append(Where(and, terms));
            return Execute(Translate(sql.ToString()), parameters);
        }

        public int DoDelete(string table, bool and, params string[] terms)
        {
            return SqlQuery("DELETE FROM " + table + Where(and, terms));
        }

        // ---- helper SQL -------------------------------------------------------------------

        private static readonly Regex OrderTerm = new Regex(@"^\s*[\w.\[\]]+\s+(asc|desc)\s*$", RegexOptions.IgnoreCase);

        private static string Select(string table, string fields, bool and, string[] terms)
        {
            return "SELECT " + fields + " FROM " + table + Where(and, terms) + OrderBy(terms);
        }

        /// <summary>Each condition parenthesised, joined with And (true) or Or (false); "Col Asc|Desc" terms left out.</summary>
        private static string Where(bool and, string[] terms)
        {
            List<string> conditions = new List<string>();
            if (terms != null)
                foreach (string term in terms)
                    if (!string.IsNullOrWhiteSpace(term) && !OrderTerm.IsMatch(term)) conditions.Add("(" + term + ")");
            return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(and ? " AND " : " OR ", conditions.ToArray());
        }

        private static string OrderBy(string[] terms)
        {
            List<string> orders = new List<string>();
            if (terms != null)
                foreach (string term in terms)
                    if (term != null && OrderTerm.IsMatch(term)) orders.Add(term.Trim());
            return orders.Count == 0 ? string.Empty : " ORDER BY " + string.Join(", ", orders.ToArray());
        }

        /// <summary>Parameters for the keys of values that are real, non-identity columns of table (case-insensitive).</summary>
        private void Columns(string table, Hash values, List<string> names, List<SqliteParameter> parameters)
        {
            Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> order = new List<string>();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA table_info([" + table + "])";
                List<string[]> rows = new List<string[]>();
                int keys = 0;
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        string[] row = { Convert.ToString(reader["name"]), Convert.ToString(reader["type"]), Convert.ToString(reader["pk"]) };
                        if (row[2] != "0") keys++;
                        rows.Add(row);
                    }
                foreach (string[] row in rows)
                {
                    // An INTEGER PRIMARY KEY on its own is the rowid: an identity column.
                    if (keys == 1 && row[2] != "0" && string.Equals(row[1], "INTEGER", StringComparison.OrdinalIgnoreCase)) continue;
                    types[row[0]] = row[1];
                    order.Add(row[0]);
                }
            }
            if (values == null) return;
            foreach (string column in order)
            {
                if (!values.ContainsKey(column)) continue;
                SqliteParameter parameter = new SqliteParameter("@p" + names.Count, ColumnValue(types[column], values[column]));
                names.Add(column);
                parameters.Add(parameter);
            }
        }

        /// <summary>A value as SQL Server would store it in a column of the declared type.</summary>
        private static object ColumnValue(string type, object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            type = (type ?? string.Empty).ToLowerInvariant();
            if (type.Contains("date") || type.Contains("time"))
            {
                if (value is DateTime) return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
                string text = value.ToString().Trim();
                DateTime date;
                if (text.Length == 0) return new DateTime(1900, 1, 1).ToString(DateFormat, CultureInfo.InvariantCulture);
                if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ||
                    DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    return date.ToString(DateFormat, CultureInfo.InvariantCulture);
                return text;
            }
            if (type.Contains("int") && value is string && ((string)value).Trim().Length == 0) return 0;
            if (value is bool) return (bool)value ? 1 : 0;
            return value;
        }

        // ---- execution --------------------------------------------------------------------

        private SqliteCommand Command(string sql, SqlParameter[] parameters)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = Translate(sql);
            if (parameters != null)
                foreach (SqlParameter parameter in parameters)
                {
                    if (parameter == null) continue;
                    string name = parameter.ParameterName ?? string.Empty;
                    if (!name.StartsWith("@") && !name.StartsWith(":") && !name.StartsWith("$")) name = "@" + name;
                    object value = parameter.Value;
                    if (value == null) value = DBNull.Value;
                    else if (value is DateTime) value = ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
                    command.Parameters.Add(new SqliteParameter(name, value));
                }
            return command;
        }

        private int Execute(string sql, List<SqliteParameter> parameters)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (SqliteParameter parameter in parameters) command.Parameters.Add(parameter);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs sql (already translated) for one page and sets the paging figures.</summary>
        private Table Page(string sql, int count, int pageId, int pageSize, SqlParameter[] parameters)
        {
            int pageCount = pageSize > 0 ? (count + pageSize - 1) / pageSize : 1;
            if (pageId > pageCount) pageId = pageCount;
            if (pageId < 1) pageId = 1;
            if (pageSize > 0) sql += " LIMIT " + pageSize + " OFFSET " + ((pageId - 1) * pageSize);
            Table table;
            using (SqliteCommand command = Command(string.Empty, parameters))
            {
                command.CommandText = sql;
                table = Rows(command);
            }
            table.ItemCount = count;
            table.PageCount = pageCount;
            table.PageId = pageId;
            table.PageSize = pageSize;
            return table;
        }

        private static int Count(object value)
        {
            return value == null || value is DBNull ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        private static Table Rows(SqliteCommand command)
        {
            Table table = new Table();
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++) table.Columns.Add(reader.GetName(i));
                while (reader.Read()) table.Items.Add(Row(reader));
            }
            return table;
        }

        private static Hash Row(SqliteDataReader reader)
        {
            Hash row = new Hash();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                if (!row.ContainsKey(name)) row[name] = Value(reader, i);
            }
            return row;
        }

        /// <summary>A column value; DBNull for NULL; a date text that is not ISO is returned as text.</summary>
        private static object Value(SqliteDataReader reader, int i)
        {
            if (reader.IsDBNull(i)) return DBNull.Value;
            try
            {
                return reader.GetValue(i);
            }
            catch (Exception)
            {
                return reader.GetString(i);
            }
        }

        private static string UniqueName(DataTable table, string name)
        {
            string unique = name;
            for (int i = 1; table.Columns.Contains(unique); i++) unique = name + i;
            return unique;
        }

        // ---- T-SQL to SQLite --------------------------------------------------------------

        private const char LitOpen = '\u0001', LitClose = '\u0002';

        /// <summary>Turns the T-SQL forms the project uses into SQLite's; quoted literals are left as written.</summary>
        private static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            List<string> literals = new List<string>();
            string text = Mask(sql, literals);

            // string + beside a quoted literal
            text = Regex.Replace(text, @"(\u0001\d+\u0002)\s*\+", "$1 ||");
            text = Regex.Replace(text, @"\+(\s*\u0001\d+\u0002)", "||$1");
            // Delete X Where
            text = Regex.Replace(text, @"\bDelete\s+(?!From\b)(?=[\w\[])", "DELETE FROM ", RegexOptions.IgnoreCase);
            // Len(
            text = Regex.Replace(text, @"\bLen\s*\(", "length(", RegexOptions.IgnoreCase);
            // GetDate()
            text = Regex.Replace(text, @"\bGetDate\s*\(\s*\)", m => "datetime(" + Lit(literals, "now") + "," + Lit(literals, "localtime") + ")", RegexOptions.IgnoreCase);
            // DateAdd(unit, n, date)
            text = Functions(text, "DateAdd", args =>
            {
                if (args.Count != 3) return null;
                string unit = Unit(args[0].Trim());
                if (unit == null) return null;
                string n = args[1].Trim();
                if (unit == "weeks") { unit = "days"; n = "(" + n + ")*7"; }
                // SQLite's month and year modifiers roll past the end of a short month. Adding one
                // month to 31 January gives 3 March here (2 March in a leap year), where SQL
                // Server's DateAdd gives the last day of February.
                return "datetime(" + args[2].Trim() + ", (" + n + ") || " + Lit(literals, " " + unit) + ")";
            });
            // Convert(varchar(n), date, 101)
            text = Functions(text, "Convert", args =>
            {
                if (args.Count != 3 || args[2].Trim() != "101") return null;
                return "strftime(" + Lit(literals, "%m/%d/%Y") + ", " + args[1].Trim() + ")";
            });
            // Replicate(s, n)
            text = Functions(text, "Replicate", args =>
            {
                if (args.Count != 2) return null;
                return "replace(hex(zeroblob(" + args[1].Trim() + ")), " + Lit(literals, "00") + ", " + args[0].Trim() + ")";
            });
            text = UnionOperands(text);
            text = Tops(text);
            return Unmask(text, literals);
        }

        private static string Mask(string sql, List<string> literals)
        {
            StringBuilder text = new StringBuilder(sql.Length);
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] != '\'') { text.Append(sql[i]); continue; }
                int start = i++;
                while (i < sql.Length)
                {
                    if (sql[i] == '\'')
                    {
                        if (i + 1 < sql.Length && sql[i + 1] == '\'') { i += 2; continue; }
                        break;
                    }
                    i++;
                }
                literals.Add(sql.Substring(start, Math.Min(i, sql.Length - 1) - start + 1));
                text.Append(LitOpen).Append(literals.Count - 1).Append(LitClose);
            }
            return text.ToString();
        }

        private static string Lit(List<string> literals, string value)
        {
            literals.Add("'" + value.Replace("'", "''") + "'");
            return LitOpen.ToString() + (literals.Count - 1) + LitClose;
        }

        private static string Unmask(string text, List<string> literals)
        {
            return Regex.Replace(text, @"\u0001(\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        private static string Unit(string unit)
        {
            switch (unit.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "years";
                case "month": case "mm": case "m": return "months";
                case "week": case "wk": case "ww": return "weeks";
                case "day": case "dd": case "d": return "days";
                case "hour": case "hh": return "hours";
                case "minute": case "mi": case "n": return "minutes";
                case "second": case "ss": case "s": return "seconds";
                default: return null;
            }
        }

        /// <summary>The index of the parenthesis that closes the one at open, or -1.</summary>
        private static int Close(string text, int open)
        {
            int depth = 0;
            for (int i = open; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        /// <summary>Rewrites each call name(args) with rewrite (null keeps it), innermost arguments included.</summary>
        private static string Functions(string text, string name, Func<List<string>, string> rewrite)
        {
            Regex call = new Regex(@"\b" + name + @"\s*\(", RegexOptions.IgnoreCase);
            int from = 0;
            while (true)
            {
                Match m = call.Match(text, from);
                if (!m.Success) return text;
                int open = m.Index + m.Length - 1, close = Close(text, open);
                if (close < 0) return text;
                List<string> args = new List<string>();
                int depth = 0, start = open + 1;
                for (int i = open + 1; i < close; i++)
                {
                    if (text[i] == '(') depth++;
                    else if (text[i] == ')') depth--;
                    else if (text[i] == ',' && depth == 0) { args.Add(text.Substring(start, i - start)); start = i + 1; }
                }
                args.Add(text.Substring(start, close - start));
                for (int i = 0; i < args.Count; i++) args[i] = Functions(args[i], name, rewrite);
                string replaced = rewrite(args);
                if (replaced == null) { from = m.Index + m.Length; continue; }
                text = text.Substring(0, m.Index) + replaced + text.Substring(close + 1);
                from = m.Index + replaced.Length;
            }
        }

        /// <summary>(Select ..) Union (Select ..) → Select .. Union Select ..</summary>
        private static string UnionOperands(string text)
        {
            Regex open = new Regex(@"\(\s*Select\b", RegexOptions.IgnoreCase);
            Regex unionAfter = new Regex(@"^\s*Union\b", RegexOptions.IgnoreCase);
            Regex unionBefore = new Regex(@"\bUnion(\s+All)?\s*$", RegexOptions.IgnoreCase);
            bool[] drop = new bool[text.Length];
            foreach (Match m in open.Matches(text))
            {
                int close = Close(text, m.Index);
                if (close < 0) continue;
                if (unionAfter.IsMatch(text.Substring(close + 1)) || unionBefore.IsMatch(text.Substring(0, m.Index)))
                    drop[m.Index] = drop[close] = true;
            }
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++) result.Append(drop[i] ? ' ' : text[i]);
            return result.ToString();
        }

        /// <summary>Select Top n .. → Select .. LIMIT n, at the end of its statement or before its closing parenthesis.</summary>
        private static string Tops(string text)
        {
            Regex top = new Regex(@"\bSelect(\s+Distinct)?\s+(Top\s*\(?\s*(\d+)\s*\)?)\s", RegexOptions.IgnoreCase);
            while (true)
            {
                Match m = top.Match(text);
                if (!m.Success) return text;
                Group topGroup = m.Groups[2];
                int depth = 0, end = text.Length;
                for (int i = topGroup.Index; i < text.Length; i++)
                {
                    if (text[i] == '(') depth++;
                    else if (text[i] == ')' && --depth < 0) { end = i; break; }
                    else if (text[i] == ';' && depth == 0) { end = i; break; }
                }
                string before = text.Substring(0, end), after = text.Substring(end);
                before = before.TrimEnd() + " LIMIT " + m.Groups[3].Value + " ";
                text = before.Substring(0, topGroup.Index) + before.Substring(topGroup.Index + topGroup.Length) + after;
            }
        }
    }
}
