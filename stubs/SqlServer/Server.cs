/*
 * Keeps each database as one SQLite file in DataFolder, named by the lowercased database name.
 * Open creates the catalogue tables on demand and attaches master. DatabaseExists and CheckLogin
 * then read the databases and logins tables in master.
 */
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// The databases (one SQLite file each, master among them) and the logins kept in master.
/// </summary>
public sealed class Server
{
    public const string Master = "master";

    public string DataFolder { get; }
    private readonly string _SaPassword;

    public Server(string dataFolder, string saPassword)
    {
        DataFolder = dataFolder;
        _SaPassword = saPassword;
        Directory.CreateDirectory(dataFolder);
        using var master = Open(Master);
        Execute(master, "INSERT OR IGNORE INTO databases (name) VALUES ('master')");
    }

    /// <summary>
    /// A connection to the database, with master attached as "master" and the catalogue tables
    /// (sys_users, sys_procedures and the view sys_objects) in place.
    /// </summary>
    public SqliteConnection Open(string database)
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine(DataFolder, database.ToLowerInvariant() + ".db"),
            DefaultTimeout = 30,
            Pooling = false
        }.ToString());
        connection.Open();
        Execute(connection, "CREATE TABLE IF NOT EXISTS sys_users (uid INTEGER PRIMARY KEY, name TEXT NOT NULL UNIQUE COLLATE NOCASE, login TEXT)");
        Execute(connection, "CREATE TABLE IF NOT EXISTS sys_role_members (role TEXT NOT NULL, member TEXT NOT NULL)");
        Execute(connection, "CREATE TABLE IF NOT EXISTS sys_procedures (name TEXT NOT NULL PRIMARY KEY COLLATE NOCASE, definition TEXT NOT NULL)");
        Execute(connection, "CREATE TEMP VIEW IF NOT EXISTS sys_objects AS"
            + " SELECT rowid AS object_id, name, 'U' AS type FROM main.sqlite_master WHERE type = 'table'"
            + " UNION ALL SELECT -rowid, name, 'P' FROM main.sys_procedures");
        if (string.Equals(database, Master, StringComparison.OrdinalIgnoreCase))
        {
            Execute(connection, "CREATE TABLE IF NOT EXISTS databases (database_id INTEGER PRIMARY KEY, name TEXT NOT NULL UNIQUE COLLATE NOCASE)");
            Execute(connection, "CREATE TABLE IF NOT EXISTS logins (name TEXT NOT NULL PRIMARY KEY COLLATE NOCASE, password TEXT NOT NULL)");
        }
        else
        {
            Execute(connection, "ATTACH DATABASE @path AS master", ("@path", Path.Combine(DataFolder, Master + ".db")));
        }

        return connection;
    }

    public bool DatabaseExists(string database)
    {
        using var master = Open(Master);
        return Scalar(master, "SELECT COUNT(*) FROM databases WHERE name = @name", ("@name", database)) is long n && n > 0;
    }

    public bool CheckLogin(string user, string password)
    {
        // The sa password is the one given to the constructor, not a row in logins. Other logins
        // are compared as stored text.
        if (string.Equals(user, "sa", StringComparison.OrdinalIgnoreCase))
        {
            return password == _SaPassword;
        }

        using var master = Open(Master);
        return Scalar(master, "SELECT password FROM logins WHERE name = @name", ("@name", user)) as string == password;
    }

    public static int Execute(SqliteConnection connection, string sql, params (string Name, object Value)[] parameters)
    {
        using var command = Command(connection, sql, parameters);
        return command.ExecuteNonQuery();
    }

    public static object Scalar(SqliteConnection connection, string sql, params (string Name, object Value)[] parameters)
    {
        using var command = Command(connection, sql, parameters);
        return command.ExecuteScalar();
    }

    private static SqliteCommand Command(SqliteConnection connection, string sql, (string Name, object Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        return command;
    }
}
