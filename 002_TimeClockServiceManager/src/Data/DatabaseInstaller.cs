/*
 * Prepares the SQL Server database the service uses. TestConnection checks that the server can be
 * reached, is at least major version 10 and accepts SQL logins. InstallOrUpdate then creates the
 * database, a login with a database user in db_owner and a Versions table if any are missing,
 * reads the stored revision and runs embedded scripts split into batches at GO lines. IsOldVersion
 * compares that revision with CURRENT_VERSION. SaveConnectionString writes a connection string for
 * the login to a file beside the program, through a helper process when not running as
 * administrator.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using TimeClockServiceManager.Model;

namespace TimeClockServiceManager.Data
{
    public class DatabaseInstaller
    {
        private const string DATABASE_NAME = "TimeClockData";
        private const string LOGIN_NAME = "TCDUser";
        private const string PASSWORD = "YOUR_SQL_LOGIN_PASSWORD";
        /// <summary>
        /// Target schema revision; RunSqlScript and IsOldVersion compare the Revision of the
        /// Versions row 'DB' against it.
        /// </summary>
        private const int CURRENT_VERSION = 1;

        private readonly string _ConnectionString;

        public DatabaseInstaller(string connectionString)
        {
            _ConnectionString = connectionString;
        }

        public bool TestConnection()
        {
            using (var connection = new SqlConnection(_ConnectionString))
            {
                float version = 0; bool windowsAuth = false;
                try
                {
                    connection.Open();
                    var tuple = GetSqlServerProperties(connection);
                    version = tuple.Item1; windowsAuth = tuple.Item2;
                    connection.Close();
                }
                catch
                {
                    // Any failure to connect or read the properties counts as an unreachable
                    // server. The version and authentication checks below throw instead, so
                    // callers get false for connection problems and an exception for an
                    // unsupported server.
                    return false;
                }
                // Version is the first four characters of ProductVersion read as a number:
                // "10.50.1600.1" gives 10.5 and passes, while "9.00.4035.00" gives 9 and throws.
                if(version < 10)
                {
                    throw new ApplicationException("TimeClock Service does not support your MS SQL version. Minimum MS SQL version is 2008 .");
                }
                if (windowsAuth)
                {
                    throw new ApplicationException("Your SQL Server is not set to Mixed Mode Authentication. Please change Authentication mode to Mixed Mode and then try again.");
                }
            }
            return true;
        }

        private Tuple<float, bool> GetSqlServerProperties(SqlConnection connection)
        {
            // IsIntegratedSecurityOnly is 1 when the server accepts Windows authentication only,
            // which TestConnection rejects because the saved connection string signs in with a SQL
            // login and password.
            var command = new SqlCommand(@"SELECT CAST(LEFT(CAST(SERVERPROPERTY('ProductVersion') AS varchar), 4) AS real) Version,
                                  CAST(SERVERPROPERTY('IsIntegratedSecurityOnly') AS bit) IsWindowsAuthentication", connection);
            var reader = command.ExecuteReader();
            // Only the first row is read, and the query yields a single row of two columns.
            reader.Read();
            return Tuple.Create<float, bool>(reader.GetFloat(0), reader.GetBoolean(1));
        }

        /// <summary>
        /// Any failure, including a missing database, gives DatabaseError. A revision below
        /// CURRENT_VERSION gives OldVersion; anything else gives CurrentVersion.
        /// </summary>
        public DatabaseState IsOldVersion()
        {
            using (var connection = new SqlConnection(_ConnectionString))
            {
                try
                {
                    connection.Open();
                    connection.ChangeDatabase(DATABASE_NAME);
                    // GetRevisionOfDatabaseVersion creates the Versions table and its 'DB' row if
                    // they are absent, so this check can write to the database. A database with no
                    // recorded revision reads as 0 and reports OldVersion.
                    return GetRevisionOfDatabaseVersion(connection) < CURRENT_VERSION 
                        ? DatabaseState.OldVersion 
                        : DatabaseState.CurrentVersion;
                }
                catch {
                    return DatabaseState.DatabaseError;
                }
            }
        }

        public void InstallOrUpdate()
        {
            using (var connection = new SqlConnection(_ConnectionString))
            {
                connection.Open();
                // The database and login are created from master before the connection can switch
                // into the database in the following step.
                connection.ChangeDatabase("master");
                CreateDatabaseAndUser(connection);
                connection.ChangeDatabase(DATABASE_NAME);
                // Read after creation, so a new database returns 0 and gets the full 0000 script.
                int version = GetRevisionOfDatabaseVersion(connection);
                RunSqlScript(connection, version);
                connection.Close();
            }
        }

        public string SaveConnectionString()
        {
            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = new SqlConnectionStringBuilder(_ConnectionString).DataSource,
                InitialCatalog = DATABASE_NAME,
                UserID = LOGIN_NAME,
                Password = PASSWORD
            };
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connection.db");
            // An identical file is left as it is, which skips both the write and the helper
            // process when nothing changed.
            if (File.Exists(path) && File.ReadAllText(path) == connectionStringBuilder.ConnectionString)
            {
                return connectionStringBuilder.ConnectionString;
            }

            // Administrators write the file directly and other users go through
            // ConnectionStringSaver.exe; either branch returns the same string.
            if (IsInAdminRole())
            {
                File.WriteAllText(path, connectionStringBuilder.ConnectionString);
            }
            else
            {
                RunConsole(path, connectionStringBuilder.ConnectionString);
            }
            return connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Each of the three batches is guarded by an existence check, so running it again on an
        /// installed server changes nothing. db_owner membership is granted only in the same step
        /// that creates the missing database user.
        /// </summary>
        private void CreateDatabaseAndUser(SqlConnection connection)
        {
            var command = new SqlCommand($@"
                            IF NOT EXISTS (SELECT * FROM sys.databases WHERE name = N'{DATABASE_NAME}')
                              CREATE DATABASE [{DATABASE_NAME}]
                          ", connection);
            command.ExecuteNonQuery();

            command.CommandText = $@"
                                 IF NOT EXISTS (SELECT * FROM syslogins WHERE name = N'{LOGIN_NAME}')
                                   CREATE LOGIN [{LOGIN_NAME}] WITH PASSWORD=N'{PASSWORD}'
                                ";
            command.ExecuteNonQuery();

            command.CommandText = $@"
                                 USE [{DATABASE_NAME}];
                                 IF USER_ID(N'{LOGIN_NAME}') IS NULL
                                 BEGIN
                                   CREATE USER {LOGIN_NAME} FOR LOGIN {LOGIN_NAME}
                                   EXEC sp_addrolemember N'db_owner', N'{LOGIN_NAME}'
                                 END
                                ";
            command.ExecuteNonQuery();
        }

        private int GetRevisionOfDatabaseVersion(SqlConnection connection)
        {
            var command = new SqlCommand($@"
                           IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Versions]') AND type in (N'U'))
                             CREATE TABLE [dbo].[Versions](
	                             [AppCode] [nvarchar](8) NOT NULL,
	                             [Major] [int] NOT NULL,
	                             [Minor] [int] NOT NULL,
	                             [Build] [int] NOT NULL,
	                             [Revision] [int] NOT NULL,
	                             [ModifiedOn] [datetime] NOT NULL DEFAULT GETDATE(),
                              CONSTRAINT [PK_Versions] PRIMARY KEY CLUSTERED ([AppCode] ASC)
                             )", connection);
            command.ExecuteNonQuery();

            command.CommandText = @"
                   IF NOT EXISTS (SELECT * FROM Versions WHERE AppCode = 'DB')
                     INSERT INTO Versions (AppCode, Major, Minor, Build, Revision, ModifiedOn)
                     VALUES ('DB', 0, 0, 0, 0, GETDATE())
                   ";
            command.ExecuteNonQuery();

            command.CommandText = "SELECT Revision FROM dbo.Versions WHERE AppCode = 'DB'";
            return Convert.ToInt32(command.ExecuteScalar());
        }


        private void RunSqlScript(SqlConnection connection, int revision)
        {
            // A stored revision at or above the target runs nothing.
            if (revision >= CURRENT_VERSION)
            {
                return;
            }
            // Revision 0 gets the full 0000 script alone rather than a chain of patches.
            if (revision == 0)
            {
                RunSqlScript(connection, "TimeClockServiceManager.SqlScripts.0000.sql");
                return;
            }
            // Patches start at the stored revision: with revision 3 and CURRENT_VERSION 5, scripts
            // 0003 and 0004 run in that order.
            for (var i = revision; i < CURRENT_VERSION; i++) // Run patches one by one
            {
                var scriptName = $"TimeClockServiceManager.SqlScripts.{i.ToString("0000")}.sql";
                RunSqlScript(connection, scriptName);
            }
        }

        /// <summary>
        /// Reads an embedded script by its manifest resource name and runs it batch by batch, since
        /// GO is a batch separator for script tools and not a T-SQL statement SqlCommand can run.
        /// </summary>
        private void RunSqlScript(SqlConnection connection, string scriptName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            var sb = new StringBuilder();
            using (var stream = assembly.GetManifestResourceStream(scriptName))
            using (var reader = new StreamReader(stream))
            {
                string line;
                long lineNumber = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    // A line holding only GO, in any case and with surrounding spaces, ends a
                    // batch and is not sent itself. Consecutive GO lines send nothing because the
                    // buffer is empty.
                    if (line.Trim().ToUpper() == "GO")
                    {
                        if (sb.Length > 0)
                        {
                            // lineNumber here is the line of the GO that closed the batch, so an
                            // error message points just after the failing batch.
                            ExecuteSqlCommandAndLogError(connection, sb.ToString(), lineNumber, scriptName);
                            sb.Clear();
                        }
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }
                // Text after the last GO, or a script with no GO at all, runs as a final batch
                // reported with the last line number.
                if (sb.Length > 0)
                {
                    ExecuteSqlCommandAndLogError(connection, sb.ToString(), lineNumber, scriptName);
                }
            }
        }

        /// <summary>
        /// Any execution error is rethrown as InvalidOperationException carrying the script name,
        /// line, batch text and original message, which stops the remaining batches and scripts.
        /// </summary>
        private void ExecuteSqlCommandAndLogError(SqlConnection connection, string commandText, long lineNumber, string scriptName)
        {
            try
            {
                var command = new SqlCommand(commandText, connection);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed in SQL script \"{scriptName}\" line {lineNumber}. Command:\n{commandText}\nException:\n{ex.Message}");
            }
        }

        /// <summary>
        /// True when the current Windows identity belongs to the built-in Administrators role.
        /// </summary>
        private bool IsInAdminRole()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private void RunConsole(string path, string connectionString)
        {
            var exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnectionStringSaver.exe");

            var process = new Process();
            process.StartInfo.FileName = exePath;
            // The file path and the connection string go to the helper as two quoted arguments.
            process.StartInfo.Arguments = $@"""{path}"" ""{connectionString}""";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
            for (var i = 0; i < 10; i++)
            {
                if (process.HasExited)
                    break;
                Thread.Sleep(100);
            }

            // A nonzero exit code from the helper is treated as failure and raised as an
            // exception.
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException("The connection string is not saved.");
            }
        }
    }
}
