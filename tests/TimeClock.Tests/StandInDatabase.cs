/*
 * Sets up one shared test database: the constructor reads the database's state, installs or
 * updates it through the sa login, then keeps the connection string the installer returns.
 */
extern alias Manager;

using System;
using System.IO;
using Manager::TimeClockServiceManager.Data;
using Manager::TimeClockServiceManager.Model;
using Xunit;

namespace TimeClock.Tests
{
    /// <summary>
    /// The TimeClockData database on the SQL Server stand-in that test.sh starts
    /// (TIMECLOCK_SQL_PORT, SQLSTANDIN_SA_PASSWORD), made once through DatabaseInstaller.
    /// </summary>
    public sealed class StandInDatabase
    {
        /// <summary>
        /// Falls back to fixed port and password defaults when the environment variables are unset.
        /// </summary>
        public static readonly string AdminConnectionString = string.Format(
            "Data Source=127.0.0.1,{0};User ID=sa;Password={1};Connect Timeout=10",
            Environment.GetEnvironmentVariable("TIMECLOCK_SQL_PORT") ?? "14330",
            Environment.GetEnvironmentVariable("SQLSTANDIN_SA_PASSWORD") ?? "StandIn-sa-1");

        public DatabaseState StateBeforeInstall { get; }
        public string ConnectionString { get; }

        public StandInDatabase()
        {
            var installer = new DatabaseInstaller(AdminConnectionString);
            // Read before InstallOrUpdate, so it records the database as found rather than after
            // installation.
            StateBeforeInstall = installer.IsOldVersion();
            installer.InstallOrUpdate();
            ConnectionString = installer.SaveConnectionString();
        }

        public static string ConnectionFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connection.db");
    }

    /// <summary>
    /// xUnit builds one StandInDatabase for all tests in the "database" collection, so installation
    /// runs once.
    /// </summary>
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<StandInDatabase>
    {
    }
}
