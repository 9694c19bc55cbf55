/*
 * Runs TimeClockService.RunCycle end to end and checks what one cycle does to the database and to
 * the devices from StandInDevices. Each test registers its devices as active DeviceModel rows with
 * AddDevice and may add rows straight in SQL with Execute. It then calls RunCycle, which saves a
 * schedule with every operation due at midnight on every day. Licence state lives in the Settings
 * table. Because the database is shared with the other classes of the collection, queries are
 * narrowed to this test's device IDs.
 */
extern alias Manager;

using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Manager::TimeClockServiceManager.Data;
using Manager::TimeClockServiceManager.Model;
using TimeClockService;
using TimeClockService.Data;
using Xunit;
using ApplicationId = Manager::TimeClockServiceManager.Model.ApplicationId;

namespace TimeClock.Tests
{
    /// <summary>
    /// The service's cycle end to end: the database on the SQL Server stand-in, stand-in devices.
    /// </summary>
    [Collection("database")]
    public class ServiceCycleTests
    {
        private readonly StandInDatabase _Database;
        private readonly DataService _DataService = new DataService();

        public ServiceCycleTests(StandInDatabase database)
        {
            _Database = database;
        }

        [Fact]
        public void TrialDownloadsLogsIntoTheDatabaseOnlyAfterADownloadRequest()
        {
            // A TCP/IP device with tft false and a serial device on port 7, each seeded with
            // attendance lines.
            var device = AddDevice(StandInDevices.TcpIp("trial", false, new[] { "attlog.txt", "31,1,0,2025-06-02 08:00:00,0", "32,1,1,2025-06-02 17:00:00,0" }));
            var serial = AddDevice(StandInDevices.Serial(7, new[] { "attlog.txt", "33,1,0,2025-06-02 09:00:00,0" }));
            var dataManager = new DataManager(_Database.ConnectionString);
            // No ApplicationId is stored at this point, so the schedule is a demo.
            Assert.True(dataManager.GetSchedule().IsDemo);

            // In the demo, a cycle without a request leaves both lines on the device, and
            // DownloadDisabled reports true for a 30-minute window.
            RunCycle();
            Assert.Equal(2, StandInDevices.Read(device, "attlog.txt").Length);
            Assert.True(dataManager.DownloadDisabled(TimeSpan.FromMinutes(30)));

            // SetRequest lifts that block, so the next cycle empties both devices.
            _DataService.SetRequest().Wait();
            Assert.False(dataManager.DownloadDisabled(TimeSpan.FromMinutes(30)));
            RunCycle();

            Assert.Empty(StandInDevices.Read(device, "attlog.txt"));
            Assert.Empty(StandInDevices.Read(serial, "attlog.txt"));
            // Only logs from this test's devices and later ones are kept, leaving out logs that
            // earlier tests put in the shared database.
            var logs = _DataService.GetAttendancesLogAsync(new DateTime(2025, 6, 2), new DateTime(2025, 6, 2)).Result.Where(l => l.Device.ID >= device.ID);
            // Logs come back in time order across devices: 08:00 on the TCP/IP device, 09:00 on
            // the serial one, then 17:00, with TACode from the third attendance field.
            Assert.Equal(new[] { $"{device.ID} 31 0", $"{serial.ID} 33 0", $"{device.ID} 32 1" }, logs.Select(l => $"{l.Device.ID} {l.DeviceUserId} {l.TACode}"));
        }

        [Fact]
        public void ALicenceThatTheServerNeverConfirmedDownloadsNothing()
        {
            var device = AddDevice(StandInDevices.TcpIp("licensed", false, new[] { "attlog.txt", "41,1,0,2025-06-03 08:00:00,0" }));
            // The key is stored but never confirmed. The schedule stops being a demo, yet even
            // after SetRequest the cycle leaves the line on the device.
            _DataService.AddApplicationIdAsync(new ApplicationId { Key = "AB12-CD34-EF56-GH78-IJ90", ActivationCode = "code" }).Wait();
            _DataService.SetRequest().Wait();
            try
            {
                Assert.False(new DataManager(_Database.ConnectionString).GetSchedule().IsDemo);

                RunCycle();

                Assert.Single(StandInDevices.Read(device, "attlog.txt"));
            }
            finally
            {
                // The ApplicationId row is removed even on failure, so later tests on the shared
                // database see a demo schedule again.
                Execute("DELETE FROM Settings WHERE VariableName = @Name", ("@Name", "ApplicationId"));
            }
        }

        [Fact]
        public void SetsTheDevicesClockFromTheDatabaseServer()
        {
            var device = AddDevice(StandInDevices.TcpIp("sync", true));

            RunCycle();

            // The cycle writes exactly one clock line, and it falls within a minute of UtcNow
            // either way.
            var clock = DateTime.ParseExact(StandInDevices.Read(device, "clock.txt").Single(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(clock, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public void BacksUpTheDevicesUsers()
        {
            var device = AddDevice(StandInDevices.TcpIp("backup", true, new[] { "users.txt", "51,Ann,,0,True", "52,Bob,,14,True" }, new[] { "templates.txt", "52,1,TPL" }));

            RunCycle();

            var backups = _DataService.GetLatestBackupsAllUsersAsync().Result.Where(b => b.Device.ID == device.ID).ToList();
            // The latest backups hold one row per user. User 51 has no template, so its empty
            // Fingerprints leaves a trailing space.
            Assert.Equal(new[] { "51 Ann 0 ", "52 Bob 14 TPL" }, backups.Select(b => $"{b.UserID} {b.UserName} {b.Privilege} {b.Fingerprints}"));
        }

        [Fact]
        public void DeletesTheUsersListedForDeletion()
        {
            var device = AddDevice(StandInDevices.TcpIp("delete", false, new[] { "users.txt", "61,Ann,,0,True", "62,Bob,,0,True" }));
            // User 62 is queued for deletion on this device only.
            Execute("INSERT INTO UsersToDelete (DeviceID, UserID) VALUES (@DeviceID, @UserID)", ("@DeviceID", device.ID), ("@UserID", 62L));

            RunCycle();

            Assert.Equal(new[] { "61,Ann,,0,True" }, StandInDevices.Read(device, "users.txt"));
            // The cycle removes user 62 from the device and then clears its row from
            // UsersToDelete.
            Assert.Empty(new DataManager(_Database.ConnectionString).GetUsersToDelete(device.ID));
        }

        /// <summary>
        /// Runs one SQL statement with named parameters on a connection of its own, opened and
        /// disposed per call.
        /// </summary>
        private void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using (var connection = new SqlConnection(_Database.ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                foreach (var (name, value) in parameters)
                {
                    command.Parameters.AddWithValue(name, value);
                }

                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        private Device AddDevice(Device device)
        {
            // The Device gets the same ID as its database row, so the cycle and the queries here
            // refer to the same device.
            device.ID = _DataService.GetNextDeviceIdAsync().Result;
            // TCP/IP devices keep host and port with timeout 6. Serial devices become COM plus the
            // port number at 9600 baud with timeout 30; port 7 gives COM7.
            var model = device.Connection is TcpIpConnection tcpIp
                ? new DeviceModel(device.Name, tcpIp.IpOrHost, device.Port, device.Number) { Timeout = 6 }
                : new DeviceModel(device.Name, "COM" + device.Port, BaudRate.BR9600, device.Number) { Timeout = 30 };
            model.ID = device.ID;
            model.Active = true;
            model.TimeZoneId = device.TimeZoneId;
            _DataService.AddDeviceAsync(model).Wait();
            return device;
        }

        /// <summary>
        /// A cycle late on a Sunday, every operation scheduled on every day at midnight; the clock
        /// from the database server.
        /// </summary>
        private void RunCycle()
        {
            // Every day code is listed, so each operation is due on every day of the week.
            var days = new[] { "MO", "TU", "WE", "TH", "FR", "SA", "SU" };
            _DataService.UpdateSynchronizationDataAsync(new SynchronizationData { SynchronizationDayOfWeek = days, SynchronizeTimeAt = TimeSpan.Zero, SynchronizeTimeWith = VariablesConst.DatabaseServer }).Wait();
            _DataService.UpdateBackupDataAsync(new BackupData { DownloadUsersDayOfWeek = days, DownloadUsersTimeAt = TimeSpan.Zero, TotalBackups = 10 }).Wait();
            // Moves to the first Sunday after today at 23:00. On a Wednesday, DayOfWeek 3, this
            // adds 4 days; on a Sunday, DayOfWeek 0, it adds 7.
            var sunday = DateTime.Today.AddDays(7 - (int)DateTime.Today.DayOfWeek).AddHours(23);
            // A new TimeClockService over a new DataManager and LicensingService runs one cycle at
            // that moment.
            new TimeClockService.TimeClockService(new DataManager(_Database.ConnectionString), new LicensingService()).RunCycle(sunday);
        }
    }
}
