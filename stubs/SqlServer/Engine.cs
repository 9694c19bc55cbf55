/*
 * Executes T-SQL batches and stored procedures for one session on top of SQLite. Statements are
 * parsed and control flow is run here, while queries and data statements are translated to SQLite
 * SQL with variables bound as parameters. Results and errors go to an IResultSink instead of being
 * returned. Procedures are stored as source text and parsed again on each call.
 */
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public interface IResultSink
{
    void Columns(IReadOnlyList<Column> columns);
    void Row(IReadOnlyList<Column> columns, object[] values);
    void Done(bool select, long count);
    void Error(int number, byte state, byte severity, string message, string procedure = null);
    void DatabaseChanged(string newDatabase, string oldDatabase);
}

/// <summary>
/// An error that ends the batch or procedure, reported with its number, state and severity.
/// </summary>
public sealed class SqlError : Exception
{
    public int Number { get; }
    public byte State { get; }
    public byte Severity { get; }

    public SqlError(int number, byte state, byte severity, string message) : base(message)
    {
        Number = number;
        State = state;
        Severity = severity;
    }
}

/// <summary>
/// Runs T-SQL for one session: control flow (IF/ELSE, BEGIN/END, DECLARE, SET, RETURN, RAISERROR,
/// EXEC), the catalogue statements (USE, CREATE DATABASE/LOGIN/USER/PROCEDURE), and hands every
/// query and data statement, translated, to SQLite.
/// </summary>
public sealed class Engine : IDisposable
{
    private const string LocalNow = "(strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'))";
    private const string UtcNow = "(strftime('%Y-%m-%d %H:%M:%f', 'now'))";

    private static readonly HashSet<string> _StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "DECLARE", "SET", "EXEC", "EXECUTE",
        "RETURN", "RAISERROR", "USE", "CREATE", "PRINT", "ALTER", "DROP"
    };

    private readonly Server _Server;
    private readonly IResultSink _Sink;
    private SqliteConnection _Connection;
    private string _Procedure;

    public string Database { get; private set; }

    public Engine(Server server, IResultSink sink)
    {
        _Server = server;
        _Sink = sink;
    }

    public void Dispose() => _Connection?.Dispose();

    /// <summary>
    /// Back to the login's database, as on login and on a pooled connection's reset.
    /// </summary>
    public void Reset(string database)
    {
        if (!string.Equals(database, Database, StringComparison.OrdinalIgnoreCase))
        {
            _Connection?.Dispose();
            _Connection = _Server.Open(database);
            Database = database;
        }
    }

    public static string Text(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    public void ExecuteBatch(string sql, Dictionary<string, object> variables)
    {
        Run(() => Execute(new Parser(sql).ParseAll(), new Dictionary<string, object>(variables, StringComparer.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Runs a stored procedure with named arguments; returns its status.
    /// </summary>
    public int ExecuteProcedure(string name, List<(string Name, object Value)> arguments)
    {
        var status = 0;
        Run(() => status = Call(name, arguments));
        return status;
    }

    private void Run(Action action)
    {
        try
        {
            action();
        }
        catch (SqlError error)
        {
            _Sink.Error(error.Number, error.State, error.Severity, error.Message, _Procedure);
        }
        catch (SqliteException error)
        {
            // Every SQLite constraint failure, whether a duplicate key, a NULL in a NOT NULL
            // column or a foreign key, is reported here as 2627, and every other SQLite error as
            // 50000. SQL Server gives such cases their own numbers, such as 515 for a NULL and 547
            // for a foreign key.
            _Sink.Error(error.SqliteErrorCode == 19 ? 2627 : 50000, 1, 16, error.Message, _Procedure);
        }
        finally
        {
            _Procedure = null;
        }
    }

    private int Call(string name, List<(string Name, object Value)> arguments)
    {
        name = name.Replace("[", "").Replace("]", "");
        name = name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name.Substring(4) : name;
        if (string.Equals(name, "sp_addrolemember", StringComparison.OrdinalIgnoreCase))
        {
            // Neither the role nor the member is checked here, unlike SQL Server, which raises an
            // error for a role or principal that does not exist.
            Server.Execute(_Connection, "INSERT INTO sys_role_members (role, member) VALUES (@role, @member)",
                ("@role", arguments[0].Value), ("@member", arguments[1].Value));
            return 0;
        }

        if (Server.Scalar(_Connection, "SELECT definition FROM sys_procedures WHERE name = @name", ("@name", name)) is not string definition)
        {
            throw new SqlError(2812, 62, 16, $"Could not find stored procedure '{name}'.");
        }

        var procedure = new Parser(definition).ParseProcedure();
        var variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        var position = 0;
        // Arguments that match no parameter are ignored in this stub, while SQL Server rejects a
        // call with too many arguments or an unknown parameter name.
        foreach (var (parameter, defaultValue) in procedure.Parameters)
        {
            var argument = arguments.FindIndex(a => string.Equals(a.Name, parameter, StringComparison.OrdinalIgnoreCase));
            if (argument < 0 && position < arguments.Count && string.IsNullOrEmpty(arguments[position].Name))
            {
                argument = position;
            }

            position++;
            if (argument >= 0)
            {
                variables[parameter] = arguments[argument].Value;
            }
            else if (defaultValue != null)
            {
                variables[parameter] = Evaluate(defaultValue, variables);
            }
            else
            {
                throw new SqlError(201, 4, 16, $"Procedure or function '{name}' expects parameter '{parameter}', which was not supplied.");
            }
        }

        var caller = _Procedure;
        _Procedure = name;
        try
        {
            Execute(procedure.Body, variables);
            return 0;
        }
        catch (ReturnSignal signal)
        {
            return signal.Status;
        }
        finally
        {
            _Procedure = caller;
        }
    }

    private sealed class ReturnSignal : Exception
    {
        public int Status { get; }
        public ReturnSignal(int status) { Status = status; }
    }

    private void Execute(List<Statement> statements, Dictionary<string, object> variables)
    {
        foreach (var statement in statements)
        {
            Execute(statement, variables);
        }
    }

    private void Execute(Statement statement, Dictionary<string, object> variables)
    {
        switch (statement)
        {
            case Block block:
                Execute(block.Body, variables);
                break;
            case IfStatement condition:
                var holds = Evaluate("CASE WHEN " + Translate(condition.Condition) + " THEN 1 ELSE 0 END", condition.Condition, variables);
                var branch = TdsWriter.ToLong(holds) == 1 ? condition.Then : condition.Else;
                if (branch != null)
                {
                    Execute(branch, variables);
                }
                break;
            case CreateProcedure create:
                if (Server.Scalar(_Connection, "SELECT COUNT(*) FROM sys_procedures WHERE name = @name", ("@name", create.Name)) is long n && n > 0)
                {
                    throw new SqlError(2714, 3, 16, $"There is already an object named '{create.Name}' in the database.");
                }

                Server.Execute(_Connection, "INSERT INTO sys_procedures (name, definition) VALUES (@name, @definition)",
                    ("@name", create.Name), ("@definition", create.Source));
                break;
            case Simple simple:
                Execute(simple.Tokens, variables);
                break;
        }
    }

    private void Execute(List<Token> t, Dictionary<string, object> variables)
    {
        switch (t[0].Upper)
        {
            case "SELECT":
                Query(t, variables);
                break;
            case "DECLARE":
                foreach (var part in Split(t, 1, t.Count))
                {
                    var equals = part.FindIndex(x => x.Is("="));
                    variables[part[0].Text] = equals < 0 ? null : Evaluate(part.GetRange(equals + 1, part.Count - equals - 1), variables);
                }
                break;
            case "SET":
                // Only SET @variable = expression has an effect here. Options such as SET NOCOUNT
                // ON do nothing in this stub, while SQL Server applies them.
                if (t.Count > 2 && t[1].Kind == Kind.Variable && t[2].Is("="))
                {
                    variables[t[1].Text] = Evaluate(t.GetRange(3, t.Count - 3), variables);
                }
                break;
            case "EXEC":
            case "EXECUTE":
                var arguments = Split(t, 2, t.Count).Select(a => a.Count > 2 && a[0].Kind == Kind.Variable && a[1].Is("=")
                    ? (a[0].Text, Evaluate(a.GetRange(2, a.Count - 2), variables))
                    : ((string)null, Evaluate(a, variables))).ToList();
                Call(t[1].Text, arguments);
                break;
            case "RETURN":
                throw new ReturnSignal(t.Count > 1 ? (int)TdsWriter.ToLong(Evaluate(t.GetRange(1, t.Count - 1), variables)) : 0);
            case "RAISERROR":
                var raise = Split(t, 2, t.FindLastIndex(x => x.Is(")")));
                // The first argument is always treated as message text, and no %s or %d is filled
                // in from arguments after the state. SQL Server formats the message with those
                // arguments and treats a number in the first position as a message id.
                _Sink.Error(50000, (byte)TdsWriter.ToLong(Evaluate(raise[2], variables)), (byte)TdsWriter.ToLong(Evaluate(raise[1], variables)),
                    Convert.ToString(Evaluate(raise[0], variables), CultureInfo.InvariantCulture), _Procedure);
                break;
            case "USE":
                Use(t[1].Text);
                break;
            case "CREATE":
                Create(t, variables);
                break;
            // PRINT sends nothing here, while SQL Server returns the text to the client as an
            // informational message.
            case "PRINT":
                break;
            default:
                NonQuery(t, variables);
                break;
        }
    }

    private void Use(string database)
    {
        if (!_Server.DatabaseExists(database))
        {
            throw new SqlError(911, 1, 16, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
        }

        var old = Database;
        Reset(database);
        _Sink.DatabaseChanged(database, old);
    }

    private void Create(List<Token> t, Dictionary<string, object> variables)
    {
        switch (t[1].Upper)
        {
            case "DATABASE":
                var database = t[2].Text;
                if (_Server.DatabaseExists(database))
                {
                    throw new SqlError(1801, 3, 16, $"Database '{database}' already exists. Choose a different database name.");
                }

                _Server.Open(database).Dispose();
                Server.Execute(_Connection, $"INSERT INTO {MasterSchema}.databases (name) VALUES (@name)", ("@name", database));
                break;
            case "LOGIN":
                var password = t.FindIndex(x => x.Upper == "PASSWORD");
                if (Server.Scalar(_Connection, $"SELECT COUNT(*) FROM {MasterSchema}.logins WHERE name = @name", ("@name", t[2].Text)) is long n && n > 0)
                {
                    throw new SqlError(15025, 1, 16, $"The server principal '{t[2].Text}' already exists.");
                }

                Server.Execute(_Connection, $"INSERT INTO {MasterSchema}.logins (name, password) VALUES (@name, @password)",
                    ("@name", t[2].Text), ("@password", t[password + 2].Text));
                break;
            case "USER":
                var login = t.FindIndex(x => x.Upper == "LOGIN");
                Server.Execute(_Connection, "INSERT INTO sys_users (name, login) VALUES (@name, @login)",
                    ("@name", t[2].Text), ("@login", login < 0 ? null : t[login + 1].Text));
                break;
            default:
                NonQuery(t, variables);
                break;
        }
    }

    private string MasterSchema => string.Equals(Database, Server.Master, StringComparison.OrdinalIgnoreCase) ? "main" : "master";

    private void NonQuery(List<Token> t, Dictionary<string, object> variables)
    {
        using var command = Command(Translate(t), t, variables);
        var count = command.ExecuteNonQuery();
        if (t[0].Upper is "INSERT" or "UPDATE" or "DELETE")
        {
            _Sink.Done(false, count);
        }
    }

    /// <summary>
    /// A SELECT: its rows are read first, so that each column's type can be declared before them:
    /// the table's declared type, else the CAST that makes the column, else what the values hold.
    /// </summary>
    private void Query(List<Token> t, Dictionary<string, object> variables)
    {
        using var command = Command(Translate(t), t, variables);
        using var reader = command.ExecuteReader();
        var rows = new List<object[]>();
        var declared = new string[reader.FieldCount];
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            for (var i = 0; i < row.Length; i++)
            {
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                declared[i] ??= reader.GetDataTypeName(i);
            }

            rows.Add(row);
        }

        var casts = SelectListTypes(t);
        var columns = new List<Column>();
        for (var i = 0; i < reader.FieldCount; i++)
        {
            var values = rows.Select(r => r[i]).Where(v => v != null).ToList();
            var type = TypeOf(i < casts.Count ? casts[i] : null) ?? TypeOf(declared[i]) ?? ColumnType.NVarChar;
            if (type == ColumnType.Int && values.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)))
            {
                type = ColumnType.BigInt;
            }

            var plp = type == ColumnType.NVarChar && values.Any(v => Convert.ToString(v, CultureInfo.InvariantCulture).Length > 4000);
            columns.Add(new Column(reader.GetName(i), type, plp));
        }

        _Sink.Columns(columns);
        foreach (var row in rows)
        {
            _Sink.Row(columns, row);
        }

        _Sink.Done(true, rows.Count);
    }

    /// <summary>
    /// The type of each select-list item that is a CAST, or GETDATE() or GETUTCDATE(); null for the others.
    /// </summary>
    private static List<string> SelectListTypes(List<Token> t)
    {
        var start = t.Count > 1 && t[1].Upper == "DISTINCT" ? 2 : 1;
        var end = start;
        for (var depth = 0; end < t.Count; end++)
        {
            depth += t[end].Is("(") ? 1 : t[end].Is(")") ? -1 : 0;
            if (depth == 0 && t[end].Upper is "FROM" or "WHERE" or "ORDER" or "GROUP")
            {
                break;
            }
        }

        return Split(t, start, end).Select(item =>
        {
            if (item[0].Upper is "GETDATE" or "GETUTCDATE")
            {
                return "datetime";
            }

            if (item[0].Upper != "CAST" || item.Count < 2 || !item[1].Is("("))
            {
                return null;
            }

            var close = Matching(item, 1);
            var rest = item.Count - close - 1;
            if (rest > 2 || rest == 2 && item[close + 1].Upper != "AS")
            {
                return null;
            }

            return item[LastAs(item, 1, close) + 1].Text;
        }).ToList();
    }

    private static ColumnType? TypeOf(string declared)
    {
        if (declared == null)
        {
            return null;
        }

        var name = declared.Trim('"', '[', ']').Split('(')[0].Trim('"', '[', ']', ' ').ToLowerInvariant();
        return name switch
        {
            "tinyint" => ColumnType.TinyInt,
            "smallint" => ColumnType.SmallInt,
            "int" or "integer" => ColumnType.Int,
            "bigint" => ColumnType.BigInt,
            "bit" => ColumnType.Bit,
            "real" => ColumnType.Real,
            "float" => ColumnType.Float,
            "datetime" or "smalldatetime" or "datetime2" => ColumnType.DateTime,
            "date" => ColumnType.Date,
            "nvarchar" or "varchar" or "nchar" or "char" or "text" or "ntext" or "sysname" => ColumnType.NVarChar,
            _ => null
        };
    }

    private object Evaluate(List<Token> expression, Dictionary<string, object> variables) =>
        Evaluate(Translate(expression), expression, variables);

    private object Evaluate(string translated, List<Token> expression, Dictionary<string, object> variables)
    {
        using var command = Command("SELECT " + translated, expression, variables);
        var value = command.ExecuteScalar();
        return value is DBNull ? null : value;
    }

    private SqliteCommand Command(string sql, List<Token> tokens, Dictionary<string, object> variables)
    {
        var command = _Connection.CreateCommand();
        command.CommandText = sql;
        foreach (var name in tokens.Where(x => x.Kind == Kind.Variable).Select(x => x.Text).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!variables.TryGetValue(name, out var value))
            {
                throw new SqlError(137, 2, 15, $"Must declare the scalar variable \"{name}\".");
            }

            command.Parameters.AddWithValue(name.ToLowerInvariant(), value ?? DBNull.Value);
        }

        return command;
    }

    /// <summary>
    /// T-SQL to SQLite: drops dbo., maps the catalogue views and the functions SQLite lacks, and
    /// turns IDENTITY columns into SQLite's INTEGER PRIMARY KEY.
    /// </summary>
    private string Translate(List<Token> t) => Translate(t, 0, t.Count);

    private string Translate(List<Token> t, int from, int to)
    {
        var sql = new StringBuilder();
        for (var i = from; i < to; i++)
        {
            var token = t[i];
            string next(int k) => i + k < to ? t[i + k].Upper : null;
            if (next(1) == "IDENTITY")
            {
                // An IDENTITY column becomes SQLite's INTEGER PRIMARY KEY, which numbers the rows.
                sql.Append("INTEGER ");
                continue;
            }

            if (token.Upper == "DBO" && next(1) == ".")
            {
                i++;
                continue;
            }

            switch (token.Kind)
            {
                case Kind.String:
                    sql.Append('\'').Append(token.Text.Replace("'", "''")).Append("' ");
                    continue;
                case Kind.Quoted:
                    sql.Append('"').Append(token.Text.Replace("\"", "\"\"")).Append("\" ");
                    continue;
                case Kind.Variable:
                    sql.Append(token.Text.ToLowerInvariant()).Append(' ');
                    continue;
                case Kind.Word:
                    break;
                default:
                    sql.Append(token.Text).Append(' ');
                    continue;
            }

            var call = next(1) == "(";
            switch (token.Upper)
            {
                case "SYS" when next(1) == "." && next(2) == "OBJECTS":
                    sql.Append("sys_objects ");
                    i += 2;
                    continue;
                case "SYS" when next(1) == "." && next(2) == "DATABASES":
                    sql.Append(MasterSchema).Append(".databases ");
                    i += 2;
                    continue;
                case "SYSLOGINS":
                    sql.Append(MasterSchema).Append(".logins ");
                    continue;
                case "GETDATE" when call:
                    sql.Append(LocalNow).Append(' ');
                    i += 2;
                    continue;
                case "GETUTCDATE" when call:
                    sql.Append(UtcNow).Append(' ');
                    i += 2;
                    continue;
                case "ISNULL" when call:
                    sql.Append("IFNULL ");
                    continue;
                case "CLUSTERED":
                case "NONCLUSTERED":
                    continue;
                case "MAX" when i > from && t[i - 1].Is("(") && next(1) == ")":
                    sql.Append("2147483647 ");
                    continue;
                case "IDENTITY" when call:
                    i = Matching(t, i + 1);
                    continue;
                case "CAST" when call:
                    var close = Matching(t, i + 1);
                    var at = LastAs(t, i + 1, close);
                    var inner = Translate(t, i + 2, at);
                    sql.Append(t[at + 1].Upper switch
                    {
                        "DATE" => $"(date({inner}) || ' 00:00:00.000') ",
                        "DATETIME" or "SMALLDATETIME" or "DATETIME2" => $"({inner}) ",
                        "INT" or "BIGINT" or "SMALLINT" or "TINYINT" or "BIT" => $"CAST({inner} AS INTEGER) ",
                        "REAL" or "FLOAT" or "DECIMAL" or "NUMERIC" or "MONEY" => $"CAST({inner} AS REAL) ",
                        _ => $"CAST({inner} AS TEXT) "
                    });
                    i = close;
                    continue;
                case "LEFT" when call:
                    var leftClose = Matching(t, i + 1);
                    var parts = Split(t, i + 2, leftClose);
                    sql.Append($"substr({Translate(parts[0])}, 1, {Translate(parts[1])}) ");
                    i = leftClose;
                    continue;
                case "SERVERPROPERTY" when call:
                    sql.Append(t[i + 2].Text.ToUpperInvariant() switch
                    {
                        "PRODUCTVERSION" => "'10.50.0.0' ",
                        "ISINTEGRATEDSECURITYONLY" => "0 ",
                        _ => "NULL "
                    });
                    i = Matching(t, i + 1);
                    continue;
                case "OBJECT_ID" when call:
                    sql.Append($"(SELECT object_id FROM sys_objects WHERE name = '{ObjectName(t[i + 2].Text)}' COLLATE NOCASE) ");
                    i = Matching(t, i + 1);
                    continue;
                case "USER_ID" when call:
                    sql.Append($"(SELECT uid FROM sys_users WHERE name = '{ObjectName(t[i + 2].Text)}' COLLATE NOCASE) ");
                    i = Matching(t, i + 1);
                    continue;
            }

            sql.Append(token.Text).Append(' ');
        }

        return sql.ToString();
    }

    private static string ObjectName(string name) =>
        name.Replace("[dbo].", "").Replace("dbo.", "").Replace("[", "").Replace("]", "").Replace("'", "''");

    internal static int Matching(List<Token> t, int open)
    {
        for (int i = open, depth = 0; i < t.Count; i++)
        {
            depth += t[i].Is("(") ? 1 : t[i].Is(")") ? -1 : 0;
            if (depth == 0)
            {
                return i;
            }
        }

        throw new SqlError(102, 1, 15, "Incorrect syntax: a parenthesis is not closed.");
    }

    private static int LastAs(List<Token> t, int open, int close)
    {
        for (int i = close - 1, depth = 0; i > open; i--)
        {
            depth += t[i].Is(")") ? 1 : t[i].Is("(") ? -1 : 0;
            if (depth == 0 && t[i].Upper == "AS")
            {
                return i;
            }
        }

        throw new SqlError(102, 1, 15, "Incorrect syntax near 'CAST'.");
    }

    /// <summary>
    /// The tokens from..to, split at the commas outside parentheses.
    /// </summary>
    internal static List<List<Token>> Split(List<Token> t, int from, int to)
    {
        var parts = new List<List<Token>> { new List<Token>() };
        for (int i = from, depth = 0; i < to; i++)
        {
            depth += t[i].Is("(") ? 1 : t[i].Is(")") ? -1 : 0;
            if (depth == 0 && t[i].Is(","))
            {
                parts.Add(new List<Token>());
            }
            else
            {
                parts[^1].Add(t[i]);
            }
        }

        return parts.Where(p => p.Count > 0).ToList();
    }

    internal static bool StartsStatement(Token token, string first) =>
        token.Kind == Kind.Word && _StatementStarts.Contains(token.Text)
        && !(token.Upper == "SELECT" && first == "INSERT") && !(token.Upper == "SET" && first == "UPDATE");
}
