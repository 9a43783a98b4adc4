// The SQL side of the SQL Server stand-in: a fresh in-memory SQLite database per start. Only the
// T-SQL forms this project's own SQL uses are rewritten for SQLite; CREATE PROCEDURE bodies are
// kept and run for EXEC and stored-procedure calls. Every result is computed by SQLite.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

sealed class Engine
{
    const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    static readonly Regex CreateProcedure = new(@"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)\s*(.*?)\s+AS\s+(.*)$", Options);
    static readonly Regex Exec = new(@"^\s*EXEC(?:UTE)?\s+([\w.\[\]]+)\s*(.*)$", Options);
    static readonly Regex UpdateFrom = new(@"^\s*UPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+(\S+)\s+\1\s+(WHERE\s+.*)$", Options);
    readonly SqliteConnection db = new("Data Source=:memory:");
    readonly Dictionary<string, (List<(string Name, string Default)> Parameters, string Body)> procedures = new(StringComparer.OrdinalIgnoreCase);
    string lastError;

    public Engine()
    {
        db.Open();
    }

    public static string FormatDate(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.fff", Invariant);

    /// <summary>Runs a schema or data file, batch by batch (GO lines); returns the first error or null.</summary>
    public string LoadScript(string script)
    {
        foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            if (!RunBatch(batch, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), new TdsWriter(), false))
                return lastError;
        }
        return null;
    }

    public string Execute(string sql)
    {
        try
        {
            using var command = db.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
            return null;
        }
        catch (SqliteException e)
        {
            return e.Message;
        }
    }

    /// <summary>Runs the statements of a batch in turn; the first failure is answered as an error and ends it.</summary>
    public bool RunBatch(string sql, IDictionary<string, object> args, TdsWriter w, bool inProcedure)
    {
        // The first failing statement ends the batch here, while SQL Server goes on with the next
        // statement after most statement errors.
        byte done = inProcedure ? TdsWriter.DoneInProcToken : TdsWriter.DoneToken;
        try
        {
            sql = StripComments(sql);
            Match create = CreateProcedure.Match(sql);
            if (create.Success)
            {
                string list = create.Groups[2].Value.Trim();
                if (list.StartsWith('(') && list.EndsWith(')'))
                    list = list[1..^1];
                var parameters = new List<(string, string)>();
                foreach (string parameter in Split(list, ','))
                {
                    Match m = Regex.Match(parameter, @"^\s*(@\w+)[^=]*?(?:=\s*(.*?))?\s*$", Options);
                    if (m.Success)
                        parameters.Add((m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value : null));
                }
                Match body = Regex.Match(create.Groups[3].Value, @"^\s*BEGIN\b(.*)\bEND\s*;?\s*$", Options);
                // A second CREATE PROCEDURE of the same name silently replaces the kept one, where
                // SQL Server refuses an existing name. Parameter types are dropped, so arguments
                // reach the body unconverted.
                procedures[Name(create.Groups[1].Value)] = (parameters, body.Success ? body.Groups[1].Value : create.Groups[3].Value);
                w.Done(done, 0, -1);
                return true;
            }

            foreach (string statement in Split(sql, ';'))
            {
                if (statement.Trim().Length == 0)
                    continue;
                Match exec = Exec.Match(statement);
                if (!exec.Success)
                {
                    Run(Rewrite(statement), args, w, done);
                    continue;
                }
                var positional = new List<object>();
                var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string arg in Split(exec.Groups[2].Value, ','))
                {
                    Match m = Regex.Match(arg, @"^\s*(@\w+)\s*=(.*)$", Options);
                    if (m.Success)
                        named[m.Groups[1].Value] = Literal(m.Groups[2].Value, args);
                    else if (arg.Trim().Length != 0)
                        positional.Add(Literal(arg, args));
                }
                if (!CallProcedure(exec.Groups[1].Value, positional, named, w))
                    return false;
                w.Done(done, 0, -1);
            }
            return true;
        }
        catch (Exception e)
        {
            lastError = e.Message;
            w.Error(e.Message);
            w.Done(done, TdsWriter.DoneError, -1);
            return false;
        }
    }

    /// <summary>Binds the arguments to a kept procedure's parameters, by position or by name, then runs its body.</summary>
    public bool CallProcedure(string name, List<object> positional, IDictionary<string, object> named, TdsWriter w)
    {
        var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        try
        {
            if (!procedures.TryGetValue(Name(name), out var procedure))
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            if (positional.Count > procedure.Parameters.Count || named.Keys.Any(k => !procedure.Parameters.Exists(p => p.Name.Equals(k, StringComparison.OrdinalIgnoreCase))))
                throw new InvalidOperationException("Procedure or function " + name + " has too many arguments specified.");
            for (int i = 0; i < procedure.Parameters.Count; i++)
            {
                var (parameter, fallback) = procedure.Parameters[i];
                if (i < positional.Count)
                    values[parameter] = positional[i];
                else if (named.TryGetValue(parameter, out object value))
                    values[parameter] = value;
                else if (fallback != null)
                    values[parameter] = Literal(fallback, values);
                else
                    throw new InvalidOperationException("Procedure or function '" + name + "' expects parameter '" + parameter + "', which was not supplied.");
            }
            return RunBatch(procedure.Body, values, w, true);
        }
        catch (Exception e)
        {
            lastError = e.Message;
            w.Error(e.Message);
            w.Done(TdsWriter.DoneInProcToken, TdsWriter.DoneError, -1);
            return false;
        }
    }

    void Run(string sql, IDictionary<string, object> args, TdsWriter w, byte done)
    {
        using var command = db.CreateCommand();
        command.CommandText = sql;
        foreach (Match m in Regex.Matches(sql, @"@\w+"))
        {
            if (command.Parameters.Contains(m.Value))
                continue;
            if (!args.TryGetValue(m.Value, out object value))
                throw new InvalidOperationException("Must declare the scalar variable \"" + m.Value + "\".");
            command.Parameters.AddWithValue(m.Value, value ?? DBNull.Value);
        }
        using var reader = command.ExecuteReader();
        if (reader.FieldCount == 0)
        {
            w.Done(done, 0, reader.RecordsAffected);
            return;
        }
        string[] names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
        Kind[] kinds = null;
        var rows = new List<object[]>();
        while (reader.Read())
        {
            kinds ??= names.Select((_, i) => KindOf(reader.GetDataTypeName(i))).ToArray();
            rows.Add(names.Select((_, i) => ToKind(reader.GetValue(i), kinds[i])).ToArray());
        }
        kinds ??= names.Select((_, i) => KindOf(DeclaredType(reader, i))).ToArray();
        w.ColMetadata(names, kinds);
        foreach (object[] row in rows)
            w.Row(kinds, row);
        w.Done(done, 0, rows.Count, 0xC1);
    }

    static string DeclaredType(SqliteDataReader reader, int column)
    {
        try
        {
            return reader.GetDataTypeName(column);
        }
        catch (InvalidOperationException)
        {
            return "";
        }
    }

    /// <summary>
    /// DECIMAL, NUMERIC and MONEY columns come back as float, so clients get double rather than the
    /// decimal SQL Server returns.
    /// </summary>
    static Kind KindOf(string declared) => Regex.Replace(declared ?? "", @"\(.*", "").Trim().ToUpperInvariant() switch
    {
        "SMALLINT" or "TINYINT" => Kind.Int16,
        "INT" or "INTEGER" => Kind.Int32,
        "BIGINT" => Kind.Int64,
        "FLOAT" or "REAL" or "DOUBLE" or "DECIMAL" or "NUMERIC" or "MONEY" => Kind.Double,
        "BIT" => Kind.Boolean,
        "DATETIME" or "DATE" or "SMALLDATETIME" or "DATETIME2" => Kind.DateTime,
        "VARBINARY" or "BINARY" or "IMAGE" or "BLOB" => Kind.Bytes,
        _ => Kind.String
    };

    static object ToKind(object value, Kind kind)
    {
        if (value is DBNull)
            return null;
        return kind switch
        {
            Kind.Int16 => Convert.ToInt16(value, Invariant),
            Kind.Int32 => Convert.ToInt32(value, Invariant),
            Kind.Int64 => Convert.ToInt64(value, Invariant),
            Kind.Double => Convert.ToDouble(value, Invariant),
            Kind.Boolean => Convert.ToInt64(value, Invariant) != 0,
            Kind.DateTime => DateTime.Parse(Convert.ToString(value, Invariant), Invariant),
            Kind.Bytes => value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, Invariant)),
            _ => value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value, Invariant)
        };
    }

    /// <summary>The T-SQL forms this project uses, in SQLite's words.</summary>
    static string Rewrite(string sql)
    {
        // Every "name.." prefix is removed, so all database names point at the one in-memory
        // database.
        sql = Regex.Replace(sql, @"\b\w+\.\.", "");
        sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", Options);
        sql = Regex.Replace(sql, @"\bgetdate\(\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", Options);
        sql = Regex.Replace(sql, @"\bcast\(([^()]+?)\s+as\s+date\)", "date($1)", Options);
        sql = Regex.Replace(sql, @"\bOUTPUT\s+Inserted\.(\w+)\s+(VALUES\s*\(.*\))\s*$", "$2 RETURNING $1", Options);
        sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
        Match update = UpdateFrom.Match(sql);
        if (update.Success)
        {
            string alias = update.Groups[1].Value;
            sql = "UPDATE " + update.Groups[3].Value + " AS " + alias + " SET " +
                Regex.Replace(update.Groups[2].Value, @"\b" + alias + @"\.", "") + " " + update.Groups[4].Value;
        }
        return sql;
    }

    /// <summary>An EXEC argument or a parameter default: a quoted text, NULL, a number or a variable.</summary>
    static object Literal(string text, IDictionary<string, object> args)
    {
        text = text.Trim();
        if (text.StartsWith('@'))
            return args.TryGetValue(text, out object value) ? value : throw new InvalidOperationException("Must declare the scalar variable \"" + text + "\".");
        if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            return null;
        Match quoted = Regex.Match(text, @"^N?'(.*)'$", Options);
        if (quoted.Success)
            return quoted.Groups[1].Value.Replace("''", "'");
        if (long.TryParse(text, NumberStyles.Integer, Invariant, out long number))
            return number;
        return double.Parse(text, Invariant);
    }

    /// <summary>
    /// Brackets and schema are dropped, so dbo.P and another schema's P are the same procedure
    /// here.
    /// </summary>
    static string Name(string name) => name.Replace("[", "").Replace("]", "").Split('.')[^1];

    /// <summary>The index just past the quoted text or bracketed name that starts at start.</summary>
    static int SkipQuoted(string sql, int start)
    {
        char close = sql[start] == '[' ? ']' : sql[start];
        for (int i = start + 1; i < sql.Length; i++)
        {
            if (sql[i] != close)
                continue;
            if (close != ']' && i + 1 < sql.Length && sql[i + 1] == close)
                i++;
            else
                return i + 1;
        }
        return sql.Length;
    }

    static string StripComments(string sql)
    {
        var result = new StringBuilder();
        for (int i = 0; i < sql.Length;)
        {
            if (sql[i] == '\'' || sql[i] == '[' || sql[i] == '"')
            {
                int end = SkipQuoted(sql, i);
                result.Append(sql, i, end - i);
                i = end;
            }
            else if (sql.AsSpan(i).StartsWith("--"))
            {
                while (i < sql.Length && sql[i] != '\n')
                    i++;
            }
            else if (sql.AsSpan(i).StartsWith("/*"))
            {
                int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = end < 0 ? sql.Length : end + 2;
                result.Append(' ');
            }
            else
            {
                result.Append(sql[i++]);
            }
        }
        return result.ToString();
    }

    /// <summary>Splits on the separator where it stands outside quotes, brackets and parentheses.</summary>
    static List<string> Split(string sql, char separator)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c == '\'' || c == '[' || c == '"')
                i = SkipQuoted(sql, i) - 1;
            else if (c == '(')
                depth++;
            else if (c == ')')
                depth--;
            else if (c == separator && depth == 0)
            {
                parts.Add(sql[start..i]);
                start = i + 1;
            }
        }
        parts.Add(sql[start..]);
        return parts;
    }
}
