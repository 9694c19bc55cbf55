/*
 * Runs the manager's DataService and DataManager against the database held by the StandInDatabase
 * fixture. xUnit passes that fixture to every class in the "database" collection. Classes in that
 * collection share one database and do not run in parallel. For that reason each test picks out
 * its own rows by device ID, host or date instead of expecting an empty table. Writes go through
 * DataService's async methods, blocked on with Wait or Result. The data is then read back through
 * DataService or through DataManager built on the fixture's connection string.
 */
extern alias Manager;

using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Manager::TimeClockServiceManager.Data;
using Manager::TimeClockServiceManager.Model;
using TimeClockService;
using TimeClockService.Data;
using Xunit;
using AttendanceLog = Manager::TimeClockServiceManager.Model.AttendanceLog;

namespace TimeClock.Tests
{
    /// <summary>
    /// The manager's jobs against the SQL Server stand-in, through DataService as its view models call it.
    /// </summary>
    [Collection("database")]
    public class ManagerDatabaseTests
    {
        private readonly StandInDatabase _Database;
        /// <summary>
        /// DataService is given no connection string here, unlike DataManager below.
        /// </summary>
        private readonly DataService _DataService = new DataService();

        public ManagerDatabaseTests(StandInDatabase database)
        {
            _Database = database;
        }

        [Fact]
        public void DatabaseSetupCreatesTheDatabaseOnceAndSavesItsConnectionString()
        {
            var installer = new DatabaseInstaller(StandInDatabase.AdminConnectionString);

            Assert.True(installer.TestConnection());
            // Changing the password value makes the login fail, and TestConnection must report
            // that as false rather than throw.
            Assert.False(new DatabaseInstaller(StandInDatabase.AdminConnectionString.Replace("Password=", "Password=x")).TestConnection());
            // The fixture recorded DatabaseError before any install had run.
            Assert.Equal(DatabaseState.DatabaseError, _Database.StateBeforeInstall);
            // Installing also brings the version to current, which IsOldVersion then reports.
            installer.InstallOrUpdate();
            Assert.Equal(DatabaseState.CurrentVersion, installer.IsOldVersion());
            // Installing writes the fixture's connection string to ConnectionFile. After that,
            // DataService, which was given no connection string, sees the current version too.
            Assert.Equal(_Database.ConnectionString, File.ReadAllText(StandInDatabase.ConnectionFile));
            Assert.Equal(DatabaseState.CurrentVersion, _DataService.CheckStateDatabaseInstallerAsync().Result);
        }

        [Fact]
        public void DevicesAreAddedEditedListedAndKeptWhileTheyHaveLogs()
        {
            // IDs are taken from GetNextDeviceIdAsync before each add. Once one device is added
            // the next ID is one higher; for example, tcpId 5 gives serialId 6.
            var tcpId = _DataService.GetNextDeviceIdAsync().Result;
            _DataService.AddDeviceAsync(new DeviceModel("Door", "door-host", 4370, 1) { ID = tcpId, Active = true, Timeout = 6, TimeZoneId = "UTC" }).Wait();
            var serialId = _DataService.GetNextDeviceIdAsync().Result;
            Assert.Equal(tcpId + 1, serialId);
            // The serial constructor takes a port name and a BaudRate in place of a host and TCP
            // port.
            _DataService.AddDeviceAsync(new DeviceModel("Gate", "COM3", BaudRate.BR9600, 2) { ID = serialId, Active = false, Timeout = 30, TimeZoneId = "UTC" }).Wait();

            var serial = _DataService.GetDevicesAsync().Result.Single(d => d.ID == serialId);
            Assert.False(serial.IsModeTcpIp);
            Assert.Equal("COM3", serial.ComPort);
            Assert.Equal(BaudRate.BR9600, serial.BaudRate);
            serial.Name = "Back gate";
            _DataService.UpdateDeviceAsync(serial).Wait();

            var devices = _DataService.GetDevicesAsync().Result;
            var tcp = devices.Single(d => d.ID == tcpId);
            Assert.True(tcp.IsModeTcpIp);
            // Port and Timeout come back as nullable ushort and byte, so the expected values are
            // boxed as those types; a boxed int would not be equal.
            Assert.Equal(new object[] { "door-host", (ushort?)4370, (byte?)6, true }, new object[] { tcp.IpOrHost, tcp.Port, tcp.Timeout, tcp.Active });
            Assert.Equal("Back gate", devices.Single(d => d.ID == serialId).Name);
            // The serial device was added with Active false, so GetActiveDevicesAsync leaves it
            // out.
            Assert.DoesNotContain(_DataService.GetActiveDevicesAsync().Result, d => d.ID == serialId);

            _DataService.AddAttendanceLogAsync(new AttendanceLog { Device = tcp, DeviceUserId = 5, AttendanceTime = DateTime.Now, TACode = 1, DownloadTime = DateTime.Now }).Wait();
            // A device that has an attendance log cannot be deleted. The database raises a
            // SqlException with State 31, which Wait wraps in AggregateException.
            var refused = Assert.IsType<SqlException>(Assert.ThrowsAny<AggregateException>(() => _DataService.DeleteDeviceAsync(tcp).Wait()).InnerException);
            Assert.Equal(31, refused.State);
            // The serial device has no logs and is deleted. The check below keeps only IDs from
            // tcpId up, so devices left by earlier tests do not count.
            _DataService.DeleteDeviceAsync(serial).Wait();
            Assert.Equal(new[] { tcpId }, _DataService.GetDevicesAsync().Result.Select(d => d.ID.Value).Where(id => id >= tcpId));
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            _DataService.UpdateSynchronizationDataAsync(new SynchronizationData
            {
                SynchronizationDayOfWeek = new[] { "MO", "FR" },
                SynchronizeTimeAt = new TimeSpan(5, 30, 0),
                SynchronizeTimeWith = VariablesConst.DatabaseServer
            }).Wait();
            _DataService.UpdateSettingsDownloadIntervalAsync(new TimeSpan(1, 30, 0)).Wait();
            // An empty day array is saved; as asserted below, it reads back as one empty string
            // rather than an empty array.
            _DataService.UpdateBackupDataAsync(new BackupData { DownloadUsersDayOfWeek = new string[0], DownloadUsersTimeAt = new TimeSpan(3, 0, 0), TotalBackups = 10 }).Wait();

            var sync = _DataService.GetSynchronizationDataAsync().Result;
            Assert.Equal(new[] { "MO", "FR" }, sync.SynchronizationDayOfWeek);
            Assert.Equal(new TimeSpan(5, 30, 0), sync.SynchronizeTimeAt);
            Assert.Equal(VariablesConst.DatabaseServer, sync.SynchronizeTimeWith);
            // One hour thirty is saved and read back unchanged; GetSchedule later reports it as 90
            // minutes.
            Assert.Equal(new TimeSpan(1, 30, 0), _DataService.GetSettingsDownloadIntervalAsync().Result);
            Assert.Equal(new[] { "" }, _DataService.GetBackupDataAsync().Result.DownloadUsersDayOfWeek);

            // DataManager reads the same rows. DatabaseServer maps to SynchronizeServer.Database,
            // and the MO and FR codes become Monday and Friday flags, so Friday is set and Sunday
            // is not.
            var schedule = new DataManager(_Database.ConnectionString).GetSchedule();
            Assert.Equal(Schedule.SynchronizeServer.Database, schedule.Server);
            Assert.Equal(TimeSpan.FromMinutes(90), schedule.DownloadLogsInterval);
            Assert.True(schedule.OperationDays[Schedule.Operation.Synchronize][DayOfWeek.Friday]);
            Assert.False(schedule.OperationDays[Schedule.Operation.Synchronize][DayOfWeek.Sunday]);
        }

        [Fact]
        public void AttendanceLogsAreReadForADateRange()
        {
            var device = AddDevice("range-host");
            // Logs at 9:00 on days 1, 2 and 3, for device users 71, 72 and 73.
            foreach (var day in new[] { 1, 2, 3 })
            {
                _DataService.AddAttendanceLogAsync(new AttendanceLog { Device = device, DeviceUserId = 70 + day, AttendanceTime = new DateTime(2025, 2, day, 9, 0, 0), TACode = 1, DownloadTime = DateTime.Now }).Wait();
            }

            // The range ends at midnight of day 3, yet day 3's 9:00 log is returned. The end date
            // therefore covers its whole day, while day 1 falls outside.
            var logs = _DataService.GetAttendancesLogAsync(new DateTime(2025, 2, 2), new DateTime(2025, 2, 3)).Result;

            // Results come in time order, and each log comes with its device loaded, so its host
            // can be read.
            Assert.Equal(new long[] { 72, 73 }, logs.Select(l => l.DeviceUserId));
            Assert.Equal("range-host", logs[0].Device.IpOrHost);
            Assert.Equal(new DateTime(2025, 2, 3, 9, 0, 0), logs[1].AttendanceTime);
        }

        [Fact]
        public void UserBackupsAreListedByDateLoadedAndDeleted()
        {
            var device = AddDevice("backup-host");
            var dataManager = new DataManager(_Database.ConnectionString);
            var older = new DateTime(2024, 5, 1, 3, 0, 0);
            var newer = new DateTime(2024, 5, 8, 3, 0, 1);
            // User 41 is backed up twice, a week apart, once with a template. User 42 is backed up
            // only on the later date.
            dataManager.AddUserBackup(new DeviceUser { UserID = 41, UserName = "Ann", Privilege = 0, HandTemplate = "AAA", DownloadTime = older }, device.ID.Value);
            dataManager.AddUserBackup(new DeviceUser { UserID = 41, UserName = "Ann", Privilege = 14, DownloadTime = newer }, device.ID.Value);
            dataManager.AddUserBackup(new DeviceUser { UserID = 42, UserName = "Bob", Privilege = 0, DownloadTime = newer }, device.ID.Value);

            var dates = _DataService.GetAllBackupDatesAsync().Result.Select(d => d.Date).ToList();
            Assert.Contains(older.Date, dates);
            // Backup dates are listed newest first.
            Assert.True(dates.IndexOf(newer.Date) < dates.IndexOf(older.Date));
            // Loading the older date returns user 41's first backup. Its HandTemplate reads back
            // as Fingerprints, and its device carries the name.
            var first = _DataService.GetUserBackupsAsync(older.Date).Result.Single(b => b.Device.ID == device.ID);
            Assert.Equal(new object[] { 41L, "Ann", "AAA", "backup-host" }, new object[] { first.UserID, first.UserName, first.Fingerprints, first.Device.Name });
            var latest = _DataService.GetLatestBackupsAllUsersAsync().Result.Where(b => b.Device.ID == device.ID).ToList();
            // The latest backup per user is user 41's newer one, privilege 14, then user 42's,
            // privilege 0. The older backup of 41 is not among them.
            Assert.Equal(new byte[] { 14, 0 }, latest.Select(b => b.Privilege));

            // Deleting the latest backups removes everything from the newer date for this device
            // and leaves the single older backup.
            _DataService.DeleteUserBackupsAsync(latest).Wait();

            Assert.DoesNotContain(_DataService.GetUserBackupsAsync(newer.Date).Result, b => b.Device.ID == device.ID);
            Assert.Single(_DataService.GetUserBackupsAsync(older.Date).Result, b => b.Device.ID == device.ID);
        }

        /// <summary>
        /// Adds an inactive device whose name and host are both the given string, with an ID taken
        /// from GetNextDeviceIdAsync just before the add.
        /// </summary>
        private DeviceModel AddDevice(string host)
        {
            var device = new DeviceModel(host, host, 4370, 1) { ID = _DataService.GetNextDeviceIdAsync().Result, Active = false, Timeout = 6, TimeZoneId = "UTC" };
            _DataService.AddDeviceAsync(device).Wait();
            return device;
        }
    }
}
