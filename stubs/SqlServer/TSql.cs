// Part of the SQL Server stand-in: the catalogue of databases and the T-SQL that VersionLog sends,
// run on SQLite. Batches and procedures are interpreted statement by statement (DECLARE, SET,
// IF/ELSE, BEGIN/END, EXEC sp_executesql, RETURN, CREATE DATABASE/TABLE/TYPE/PROCEDURE); SELECT,
// INSERT, UPDATE and DELETE are rewritten token by token into SQLite's dialect: TOP n becomes
// LIMIT n, [name] "name", N'..' '..', Db..Table and Db.dbo.Table an attached schema, @@ROWCOUNT its
// value, SCOPE_IDENTITY() last_insert_rowid(); CHARINDEX, GETDATE and DB_NAME are functions
// added to SQLite. Strings are concatenated with CONCAT, not +.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>An error that reaches the client as an ERROR token.</summary>
    public sealed class TSqlException : Exception
    {
        public readonly int Number;
        public TSqlException(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>master..sysdatabases: one SQLite file per database in the data folder.</summary>
    public static class Catalog
    {
        public static string Folder;
        private static readonly object sync = new object();

        public static void Init(string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            string master = Path.Combine(Folder, "master.db");
            Exec(master, "CREATE TABLE IF NOT EXISTS sysdatabases (name NVARCHAR COLLATE NOCASE PRIMARY KEY, filename NVARCHAR, crdate DATETIME)");
            Exec(master, "INSERT OR IGNORE INTO sysdatabases VALUES ('master', @f, @d)", master);
        }

        public static string FileOf(string name)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(Folder, "master.db") + ";Pooling=False"))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = "SELECT filename FROM sysdatabases WHERE name = @n";
                cmd.Parameters.AddWithValue("@n", name);
                return cmd.ExecuteScalar() as string;
            }
        }

        public static void Create(string name)
        {
            lock (sync)
            {
                if (FileOf(name) != null) throw new TSqlException(1801, "Database '" + name + "' already exists. Choose a different database name.");
                string file = Path.Combine(Folder, name + ".db");
                Exec(file, "PRAGMA user_version = 1");
                Exec(Path.Combine(Folder, "master.db"), "INSERT INTO sysdatabases VALUES (@n, @f, @d)", file, name);
            }
        }

        private static void Exec(string file, string sql, string fileName = null, string name = null)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                c.Open();
                SqliteCommand cmd = c.CreateCommand();
                cmd.CommandText = sql;
                if (fileName != null)
                {
                    cmd.Parameters.AddWithValue("@f", fileName);
                    cmd.Parameters.AddWithValue("@d", DateTime.Now.ToString(TSql.DateFormat));
                }
                if (name != null) cmd.Parameters.AddWithValue("@n", name);
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>The T-SQL of one session, run on its SQLite connection.</summary>
    public sealed class TSql : IDisposable
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public sealed class Param
        {
            public string Name;
            public byte Status;
            public SqlType Type;
            public object Value;
            public List<object[]> Rows;
        }

        private sealed class Tok
        {
            public char Kind; // w word, q quoted name, v variable, s string, n number, o operator
            public string Text;
            public bool Is(string s) => (Kind == 'o' || Kind == 'w') && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
        }

        private sealed class Scope
        {
            public readonly Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public readonly HashSet<string> Tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        private static readonly string[] statementWords = { "BEGIN", "SET", "SELECT", "INSERT", "UPDATE", "DELETE", "EXEC", "EXECUTE", "RETURN", "DECLARE", "IF", "PRINT" };
        private readonly string database;
        private readonly SqliteConnection db;
        private readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private long rowCount;
        private int doneToken = 0xFD;
        private bool returned, inTransaction;

        public TSql(string database, string file)
        {
            this.database = database;
            db = new SqliteConnection("Data Source=" + file + ";Pooling=False");
            db.Open();
            db.CreateFunction("CHARINDEX", (string find, string text) => CharIndex(find, text, 1));
            db.CreateFunction("CHARINDEX", (string find, string text, long start) => CharIndex(find, text, start));
            // GETDATE gives text in DateFormat here, not a datetime value as in SQL Server, so any
            // date arithmetic or comparison on it works on that string.
            db.CreateFunction("GETDATE", () => DateTime.Now.ToString(DateFormat), false);
            db.CreateFunction("DB_NAME", () => database);
            Sqlite("CREATE TABLE IF NOT EXISTS __procs (name NVARCHAR COLLATE NOCASE PRIMARY KEY, body NVARCHAR)");
            Sqlite("CREATE TABLE IF NOT EXISTS __types (name NVARCHAR COLLATE NOCASE PRIMARY KEY, body NVARCHAR)");
        }

        public void Dispose() => db.Dispose();

        private static object CharIndex(string find, string text, long start)
        {
            if (find == null || text == null) return null;
            return (long)text.IndexOf(find, (int)Math.Max(0, Math.Min(start - 1, text.Length)), StringComparison.OrdinalIgnoreCase) + 1;
        }

        #region Transactions

        public void Begin() { Sqlite("BEGIN"); inTransaction = true; }
        public void Commit() { Sqlite("COMMIT"); inTransaction = false; }

        public void Rollback()
        {
            try
            {
                if (inTransaction) Sqlite("ROLLBACK");
            }
            catch (SqliteException)
            {
                // SQLite has already rolled the transaction back.
            }
            inTransaction = false;
        }

        /// <summary>A pooled connection taken again: an open transaction is rolled back.</summary>
        public void Reset() => Rollback();

        #endregion

        #region Entry points

        public void RunBatch(string text, TdsWriter w)
        {
            doneToken = 0xFD;
            returned = false;
            try
            {
                Run(Tokenize(text), new Scope(), w);
                w.Done(0xFD, 0, 0);
            }
            catch (Exception ex)
            {
                Fail(w, ex, null, 0xFD);
            }
        }

        public void RunProcedure(string name, List<Param> parameters, TdsWriter w)
        {
            doneToken = 0xFF;
            returned = false;
            Scope scope = new Scope();
            try
            {
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    // The second argument, the parameter definition string, is skipped, so each
                    // value keeps the type the client sent it with; SQL Server declares the
                    // parameters from that string.
                    foreach (Param p in parameters.Skip(2)) scope.Vars[p.Name] = p.Value;
                    Run(Tokenize((string)parameters[0].Value), scope, w);
                    // The RETURNSTATUS token (0x79) always carries 0 here. A RETURN value in the
                    // text is never evaluated, whereas SQL Server reports it.
                    w.U8(0x79); w.U32(0);
                    w.Done(0xFE, 0, 0);
                    return;
                }
                string body = ProcedureText(name.Split('.').Last().Trim('[', ']'));
                if (body == null) throw new TSqlException(2812, "Could not find stored procedure '" + name + "'.");
                List<Tok> t = Tokenize(body);
                int i = 2;
                while (i + 1 < t.Count && t[i + 1].Is(".")) i += 2;
                string procName = t[i++].Text;
                if (t[i].Is("(")) i++;
                List<Tuple<string, string>> outputs = new List<Tuple<string, string>>();
                while (t[i].Kind == 'v')
                {
                    string pname = t[i++].Text;
                    while (t[i + 1].Is(".")) i += 2;
                    string type = t[i++].Text;
                    if (t[i].Is("(")) i = Close(t, i) + 1;
                    List<Tok> dflt = null;
                    bool output = false;
                    for (; !t[i].Is(",") && !t[i].Is("AS") && !t[i].Is(")"); i++)
                    {
                        if (t[i].Is("OUTPUT") || t[i].Is("OUT")) output = true;
                        else if (t[i].Is("=")) dflt = new List<Tok>();
                        else if (dflt != null) dflt.Add(t[i]);
                    }
                    if (t[i].Is(",")) i++;
                    Param given = parameters.FirstOrDefault(p => p.Name.Equals(pname, StringComparison.OrdinalIgnoreCase));
                    string columns = (string)Sqlite("SELECT body FROM __types WHERE name = @p0", type);
                    if (columns != null)
                    {
                        // The table-valued parameter becomes a writable temp table, while SQL
                        // Server requires such parameters to be READONLY; the READONLY keyword is
                        // skipped by the loop above.
                        Sqlite("CREATE TEMP TABLE \"" + pname + "\" " + columns);
                        scope.Tables.Add(pname);
                        foreach (object[] row in given?.Rows ?? new List<object[]>())
                        {
                            Sqlite("INSERT INTO temp.\"" + pname + "\" VALUES (" + string.Join(",", row.Select((v, k) => "@p" + k)) + ")", row.Select(ToSqlite).ToArray());
                        }
                    }
                    else if (given != null && (given.Status & 0x02) == 0)
                    {
                        scope.Vars[pname] = given.Value;
                    }
                    else if (dflt != null)
                    {
                        scope.Vars[pname] = Eval(dflt, scope);
                    }
                    else
                    {
                        throw new TSqlException(201, "Procedure or function '" + procName + "' expects parameter '" + pname + "', which was not supplied.");
                    }
                    if (output && given != null && (given.Status & 0x01) != 0) outputs.Add(Tuple.Create(pname, type));
                }
                if (t[i].Is(")")) i++;
                i++; // AS
                ExecBlock(t, ref i, scope, w, true, false);
                w.U8(0x79); w.U32(0);
                foreach (Tuple<string, string> o in outputs)
                {
                    SqlType type = SqlType.FromDeclared(o.Item2);
                    w.U8(0xAC); w.U16(parameters.FindIndex(p => p.Name.Equals(o.Item1, StringComparison.OrdinalIgnoreCase)));
                    w.BVarChar(o.Item1); w.U8(1); w.U32(0); w.U16(0x09); w.TypeInfo(type);
                    w.Value(type, scope.Vars[o.Item1]);
                }
                w.Done(0xFE, 0, 0);
            }
            catch (Exception ex)
            {
                Fail(w, ex, name, 0xFE);
            }
            finally
            {
                foreach (string table in scope.Tables) Sqlite("DROP TABLE IF EXISTS temp.\"" + table + "\"");
            }
        }

        private static void Fail(TdsWriter w, Exception ex, string proc, int token)
        {
            // Every error not raised as TSqlException, SQLite's included, is reported as number
            // 50000, where SQL Server gives each error its own number.
            w.Error(ex is TSqlException te ? te.Number : 50000, ex is SqliteException se ? se.Message.Replace("SQLite Error " + se.SqliteErrorCode + ": ", string.Empty).Trim('\'', '.') : ex.Message, proc);
            w.Done(token, 0x02, 0);
        }

        private string ProcedureText(string name) => (string)Sqlite("SELECT body FROM __procs WHERE name = @p0", name);

        #endregion

        #region Statements

        private void Run(List<Tok> t, Scope scope, TdsWriter w)
        {
            if (t.Count > 1 && t[0].Is("CREATE") && (t[1].Is("PROCEDURE") || t[1].Is("PROC")))
            {
                int i = 2;
                while (i + 1 < t.Count && t[i + 1].Is(".")) i += 2;
                // INSERT OR REPLACE quietly overwrites a procedure of the same name, where SQL
                // Server's CREATE PROCEDURE fails if the name already exists.
                Sqlite("INSERT OR REPLACE INTO __procs VALUES (@p0, @p1)", t[i].Text, string.Join(" ", t.Select(Render)));
                w.Done(doneToken, 0x01, 0);
                return;
            }
            int pos = 0;
            ExecBlock(t, ref pos, scope, w, true, false);
        }

        private void ExecBlock(List<Tok> t, ref int i, Scope scope, TdsWriter w, bool run, bool untilEnd)
        {
            while (i < t.Count)
            {
                if (t[i].Is(";")) { i++; continue; }
                if (untilEnd && t[i].Is("END")) return;
                Statement(t, ref i, scope, w, run && !returned);
            }
        }

        private void Statement(List<Tok> t, ref int i, Scope scope, TdsWriter w, bool run)
        {
            Tok first = t[i];
            if (first.Is("BEGIN"))
            {
                i++;
                ExecBlock(t, ref i, scope, w, run, true);
                i++;
                return;
            }
            if (first.Is("IF"))
            {
                int start = ++i;
                for (int depth = 0; depth > 0 || !statementWords.Any(t[i].Is) || t[i].Kind != 'w'; i++)
                {
                    depth += t[i].Is("(") ? 1 : t[i].Is(")") ? -1 : 0;
                }
                bool condition = run && Convert.ToInt64(Eval(new[] { Word("CASE"), Word("WHEN") }.Concat(t.GetRange(start, i - start)).Concat(new[] { Word("THEN"), Word("1"), Word("ELSE"), Word("0"), Word("END") }).ToList(), scope)) == 1;
                Statement(t, ref i, scope, w, run && condition);
                int j = i;
                while (j < t.Count && t[j].Is(";")) j++;
                if (j < t.Count && t[j].Is("ELSE"))
                {
                    i = j + 1;
                    Statement(t, ref i, scope, w, run && !condition);
                }
                return;
            }
            int end = StatementEnd(t, i);
            List<Tok> s = t.GetRange(i, end - i);
            i = end;
            if (!run) return;
            if (first.Is("DECLARE"))
            {
                foreach (List<Tok> part in Split(s.Skip(1).ToList()))
                {
                    int eq = part.FindIndex(k => k.Is("="));
                    scope.Vars[part[0].Text] = eq < 0 ? null : Eval(part.Skip(eq + 1).ToList(), scope);
                }
            }
            else if (first.Is("SET"))
            {
                // A SET whose second token is not a variable, such as SET NOCOUNT ON, is ignored
                // here. Row counts therefore still go out in DONE tokens where SQL Server would
                // leave them out.
                if (s[1].Kind == 'v') scope.Vars[s[1].Text] = Eval(s.Skip(3).ToList(), scope);
            }
            else if (first.Is("EXEC") || first.Is("EXECUTE"))
            {
                if (!s[1].Is("sp_executesql")) throw new TSqlException(50000, "EXEC supports sp_executesql only");
                // Only the statement text is run. Any parameter list and values after it are
                // ignored, unlike SQL Server's sp_executesql.
                Run(Tokenize(Convert.ToString(s[2].Kind == 'v' ? scope.Vars[s[2].Text] : s[2].Text)), new Scope(), w);
            }
            else if (first.Is("RETURN"))
            {
                returned = true;
            }
            else if (first.Is("CREATE") && s[1].Is("DATABASE"))
            {
                Catalog.Create(s[2].Text);
                w.Done(doneToken, 0x01, 0);
            }
            else if (first.Is("CREATE") && s[1].Is("TYPE"))
            {
                int n = s.FindIndex(k => k.Is("("));
                // An existing type of the same name is replaced, where SQL Server's CREATE TYPE
                // fails.
                Sqlite("INSERT OR REPLACE INTO __types VALUES (@p0, @p1)", s[n - 3].Text, Translate(Ddl(s.Skip(n).ToList(), out _), scope, null));
                w.Done(doneToken, 0x01, 0);
            }
            else if (first.Is("CREATE") && s[1].Is("TABLE"))
            {
                string identity;
                List<Tok> ddl = Ddl(s, out identity);
                Sqlite(Translate(ddl, scope, null));
                if (identity != null)
                {
                    string table = "\"" + s[s.FindIndex(k => k.Is("(")) - 1].Text + "\"";
                    Sqlite("CREATE TRIGGER " + table.Insert(table.Length - 1, "_identity") + " AFTER INSERT ON " + table + " WHEN NEW.\"" + identity + "\" IS NULL BEGIN UPDATE " + table + " SET \"" + identity + "\" = NEW.rowid WHERE rowid = NEW.rowid; END");
                }
                w.Done(doneToken, 0x01, 0);
            }
            else if (!first.Is("PRINT"))
            {
                // PRINT statements are dropped without a message, while SQL Server sends their
                // text to the client as an INFO token.
                Execute(s, scope, w);
            }
        }

        private static int StatementEnd(List<Tok> t, int i)
        {
            for (int depth = 0, cases = 0; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (t[i].Is("CASE")) cases++;
                else if (t[i].Is("END") && cases > 0) cases--;
                else if (depth == 0 && (t[i].Is(";") || t[i].Is("END") || t[i].Is("ELSE") && cases == 0)) break;
            }
            return i;
        }

        private static List<List<Tok>> Split(List<Tok> t)
        {
            List<List<Tok>> parts = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            foreach (Tok k in t)
            {
                depth += k.Is("(") ? 1 : k.Is(")") ? -1 : 0;
                if (depth == 0 && k.Is(",")) parts.Add(new List<Tok>());
                else parts.Last().Add(k);
            }
            return parts;
        }

        private static int Close(List<Tok> t, int open)
        {
            for (int depth = 0, i = open; ; i++)
            {
                depth += t[i].Is("(") ? 1 : t[i].Is(")") ? -1 : 0;
                if (depth == 0) return i;
            }
        }

        /// <summary>A SELECT, INSERT, UPDATE or DELETE: its result set or its row count goes to the client.</summary>
        private void Execute(List<Tok> s, Scope scope, TdsWriter w)
        {
            List<string> vars = new List<string>();
            SqliteCommand cmd = Command(Translate(s, scope, vars), scope, vars);
            if (!s[0].Is("SELECT") && !s[0].Is("WITH"))
            {
                rowCount = cmd.ExecuteNonQuery();
                w.Done(doneToken, 0x11, rowCount);
                return;
            }
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                string[] names = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray();
                string[] declared = Enumerable.Range(0, r.FieldCount).Select(k => { try { return r.GetDataTypeName(k); } catch (InvalidOperationException) { return "BLOB"; } }).ToArray();
                List<object[]> rows = new List<object[]>();
                while (r.Read())
                {
                    object[] row = new object[r.FieldCount];
                    r.GetValues(row);
                    rows.Add(row);
                }
                SqlType[] types = new SqlType[names.Length];
                for (int k = 0; k < names.Length; k++)
                {
                    bool untyped = new[] { "INTEGER", "REAL", "TEXT", "BLOB", "" }.Contains(declared[k].ToUpperInvariant());
                    types[k] = untyped ? SqlType.FromValue(rows.Select(row => row[k]).FirstOrDefault(v => !(v is DBNull))) : SqlType.FromDeclared(declared[k]);
                }
                w.ColMetaData(names, types);
                foreach (object[] row in rows) w.Row(row, types);
                rowCount = rows.Count;
                w.Done(doneToken, 0x11, rowCount);
            }
        }

        private object Eval(List<Tok> expression, Scope scope)
        {
            List<string> vars = new List<string>();
            object value = Command(Translate(new[] { Word("SELECT") }.Concat(expression).ToList(), scope, vars), scope, vars).ExecuteScalar();
            return value is DBNull ? null : value;
        }

        private SqliteCommand Command(string sql, Scope scope, List<string> vars)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (string v in vars.Distinct())
            {
                object value;
                if (!scope.Vars.TryGetValue(v, out value)) throw new TSqlException(137, "Must declare the scalar variable \"" + v + "\".");
                cmd.Parameters.AddWithValue(v.ToLowerInvariant(), ToSqlite(value));
            }
            return cmd;
        }

        /// <summary>SQLite's own SQL, values as @p0, @p1...; gives the first value.</summary>
        private object Sqlite(string sql, params object[] values)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = sql;
            for (int k = 0; k < values.Length; k++) cmd.Parameters.AddWithValue("@p" + k, values[k]);
            return cmd.ExecuteScalar();
        }

        private static object ToSqlite(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                // A decimal with a fractional part reaches SQLite as a double, so it can lose
                // digits that SQL Server's exact decimal keeps.
                case decimal m: return m == decimal.Truncate(m) ? (object)(long)m : (double)m;
                case byte or short or int: return Convert.ToInt64(v);
                default: return v;
            }
        }

        #endregion

        #region Translation

        private static Tok Word(string text) => new Tok { Kind = 'w', Text = text };

        private static string Render(Tok k)
        {
            switch (k.Kind)
            {
                case 'q': return "[" + k.Text.Replace("]", "]]") + "]";
                case 's': return "N'" + k.Text.Replace("'", "''") + "'";
                default: return k.Text;
            }
        }

        /// <summary>CREATE TABLE/TYPE columns: DECIMAL(p,s) keeps its size in the type name; IDENTITY is taken out and its column named.</summary>
        private static List<Tok> Ddl(List<Tok> t, out string identity)
        {
            identity = null;
            List<Tok> r = new List<Tok>();
            string column = null;
            bool expectColumn = false;
            for (int i = 0, depth = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                if (k.Is("(") && ++depth == 1 || k.Is(",") && depth == 1)
                {
                    expectColumn = true;
                    r.Add(k);
                    continue;
                }
                if (k.Is(")")) depth--;
                if (expectColumn) { column = k.Text; expectColumn = false; }
                if ((k.Is("DECIMAL") || k.Is("NUMERIC")) && i + 1 < t.Count && t[i + 1].Is("("))
                {
                    // DECIMAL_p_s has SQLite's NUMERIC affinity, so stored values are not rounded
                    // or checked against the precision and scale as SQL Server does.
                    r.Add(Word("DECIMAL_" + t[i + 2].Text + "_" + (t[i + 3].Is(",") ? t[i + 4].Text : "0")));
                    i = Close(t, i + 1);
                }
                else if (k.Is("IDENTITY"))
                {
                    identity = column;
                    // The IDENTITY seed and increment are dropped. Values come from SQLite's rowid
                    // through the trigger, and an explicit value is accepted without
                    // IDENTITY_INSERT, unlike SQL Server.
                    if (i + 1 < t.Count && t[i + 1].Is("(")) i = Close(t, i + 1);
                }
                else
                {
                    r.Add(k);
                }
            }
            return r;
        }

        /// <summary>One statement in SQLite's dialect; the variables it reads are added to vars.</summary>
        private string Translate(List<Tok> t, Scope scope, List<string> vars)
        {
            StringBuilder sb = new StringBuilder();
            Stack<Tuple<int, string>> limits = new Stack<Tuple<int, string>>();
            int depth = 0;
            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                string text = k.Text;
                if (k.Is("("))
                {
                    depth++;
                }
                else if (k.Is(")"))
                {
                    while (limits.Count > 0 && limits.Peek().Item1 == depth) sb.Append(" LIMIT " + limits.Pop().Item2);
                    depth--;
                }
                else if (k.Is("SELECT") && i + 1 < t.Count && t[i + 1].Is("TOP"))
                {
                    i += 2;
                    string n = t[i].Is("(") ? t[++i].Text : t[i].Text;
                    if (t[i + 1].Is(")") && t[i - 1].Is("(")) i++;
                    limits.Push(Tuple.Create(depth, n));
                }
                else if (k.Kind == 's')
                {
                    text = "'" + text.Replace("'", "''") + "'";
                }
                else if (k.Kind == 'w' || k.Kind == 'q')
                {
                    bool threeParts = i + 3 < t.Count && t[i + 1].Is(".") && (t[i + 2].Is(".") || i + 4 < t.Count && t[i + 3].Is("."));
                    if (threeParts)
                    {
                        i += t[i + 2].Is(".") ? 3 : 4;
                        text = Schema(k.Text) + ".\"" + t[i].Text + "\"";
                    }
                    else if (k.Is("dbo") && i + 1 < t.Count && t[i + 1].Is("."))
                    {
                        i++;
                        continue;
                    }
                    else if (k.Kind == 'q')
                    {
                        text = "\"" + text.Replace("\"", "\"\"") + "\"";
                    }
                    else if (k.Is("SCOPE_IDENTITY"))
                    {
                        text = "last_insert_rowid";
                    }
                }
                else if (k.Kind == 'v')
                {
                    if (text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) text = rowCount.ToString(CultureInfo.InvariantCulture);
                    else if (scope.Tables.Contains(text)) text = "temp.\"" + text + "\"";
                    else { vars?.Add(text); text = text.ToLowerInvariant(); }
                }
                sb.Append(text).Append(' ');
            }
            while (limits.Count > 0) sb.Append(" LIMIT " + limits.Pop().Item2);
            return sb.ToString();
        }

        /// <summary>The SQLite schema of a database: main for this session's, else attached under its name.</summary>
        private string Schema(string name)
        {
            if (name.Equals(database, StringComparison.OrdinalIgnoreCase)) return "main";
            if (!attached.Contains(name))
            {
                string file = Catalog.FileOf(name);
                if (file == null) throw new TSqlException(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
                Sqlite("ATTACH DATABASE @p0 AS \"" + name + "\"", file);
                attached.Add(name);
            }
            return "\"" + name + "\"";
        }

        private static List<Tok> Tokenize(string s)
        {
            List<Tok> r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { c = '\''; i++; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    StringBuilder sb = new StringBuilder();
                    for (i++; i < n; i++)
                    {
                        if (s[i] == close)
                        {
                            if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i++; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i]);
                    }
                    r.Add(new Tok { Kind = c == '\'' ? 's' : 'q', Text = sb.ToString() });
                    continue;
                }
                if (c == '@' || c == '_' || c == '#' || char.IsLetter(c))
                {
                    for (i++; i < n && (char.IsLetterOrDigit(s[i]) || "_@#$".IndexOf(s[i]) >= 0); i++) { }
                    r.Add(new Tok { Kind = c == '@' ? 'v' : 'w', Text = s.Substring(start, i - start) });
                    continue;
                }
                if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]) && (r.Count == 0 || !r.Last().Is(".")))
                {
                    for (i++; i < n && (char.IsDigit(s[i]) || s[i] == '.' && i + 1 < n && char.IsDigit(s[i + 1])); i++) { }
                    r.Add(new Tok { Kind = 'n', Text = s.Substring(start, i - start) });
                    continue;
                }
                string two = i + 1 < n ? s.Substring(i, 2) : string.Empty;
                i += new[] { "<>", "<=", ">=", "!=", "||" }.Contains(two) ? 2 : 1;
                r.Add(new Tok { Kind = 'o', Text = s.Substring(start, i - start) });
            }
            return r;
        }

        #endregion
    }
}
