/*
 * Exercises DeviceManager against devices built by StandInDevices. The tests seed each device with
 * named line lists and read them back with StandInDevices.Read. Each test builds a Device and
 * opens a DeviceManager around it in a using block. It then calls one operation and checks both
 * what comes back and what the device holds afterwards. Attendance downloads are also checked
 * through an in-memory NLog target that catches what DeviceManager writes to the logger it is
 * given. The theories run the same steps with the tft flag true and false.
 */
using System;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using TimeClockService;
using TimeClockService.Data;
using TimeClockService.Exceptions;
using Xunit;

namespace TimeClock.Tests
{
    public class DeviceManagerTests
    {
        /// <summary>
        /// Keeps only the message text of each log event, so the assertions see each CSV line
        /// exactly as DeviceManager formats it.
        /// </summary>
        private readonly MemoryTarget _Csv = new MemoryTarget("csv") { Layout = "${message}" };
        private readonly ILogger _CsvLogger;

        public DeviceManagerTests()
        {
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(_Csv);
            // xUnit creates a new class instance for each test, and each instance gets its own
            // LogFactory. As a result _Csv holds only the lines logged during the current test.
            _CsvLogger = new LogFactory { Configuration = config }.GetLogger("AttendanceLogBackup");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DownloadsAttendanceLogsIntoTheCsvBackupAndClearsThem(bool tft)
        {
            // The first array element names the device file and the rest are its lines. The
            // asserts below read the UserID from the first field, the TACode from the third and
            // the time from the fourth, so user 16 comes back with TACode 1.
            Device device = StandInDevices.TcpIp("logs-" + tft, tft, new[] { "attlog.txt",
                "15,1,0,2026-03-02 08:01:05,0",
                "16,1,1,2026-03-02 17:30:00,0" });

            // Disposing the manager at the end of the block comes before the backup and device
            // checks below.
            using (var manager = new DeviceManager(device, _CsvLogger))
            {
                var logs = manager.GetAllAttendanceLogs();

                Assert.Equal(new[] { 15, 16 }, logs.Select(l => l.UserID));
                Assert.Equal(new DateTime(2026, 3, 2, 17, 30, 0), logs[1].AttendanceTime);
                Assert.Equal(1, logs[1].TACode);
            }
            // DeviceID,UserID,AttendanceTime,TACode, then the download time; a header may come first.
            Assert.Equal(new[] { "1,15,2026-03-02 08:01:05,0", "1,16,2026-03-02 17:30:00,1" },
                _Csv.Logs.Where(l => !l.StartsWith("DeviceID")).Select(l => l.Substring(0, l.LastIndexOf(','))));
            // A successful download clears the device's log, so attlog.txt is left with no lines.
            Assert.Empty(StandInDevices.Read(device, "attlog.txt"));
        }

        [Fact]
        public void SetsTheClock()
        {
            // No files are seeded; the clock file only gets content from SynchronizeTime.
            Device device = StandInDevices.TcpIp("clock", true);

            using (var manager = new DeviceManager(device, _CsvLogger))
            {
                manager.SynchronizeTime(new DateTime(2026, 5, 6, 7, 8, 9));
            }

            // The clock is written as yyyy-MM-dd HH:mm:ss, with the seconds of the passed time
            // kept.
            Assert.Equal(new[] { "2026-05-06 07:08:09" }, StandInDevices.Read(device, "clock.txt"));
        }

        [Fact]
        public void RefusesAClockBefore2000()
        {
            Device device = StandInDevices.TcpIp("clock-1999", true);

            using (var manager = new DeviceManager(device, _CsvLogger))
            {
                // A time before 2000 is refused with DeviceDataException rather than sent to the
                // device.
                Assert.Throws<DeviceDataException>(() => manager.SynchronizeTime(new DateTime(1999, 12, 31)));
            }

            // After the refusal nothing was written, so clock.txt stays empty.
            Assert.Empty(StandInDevices.Read(device, "clock.txt"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReadsUsersWithTheirTemplates(bool tft)
        {
            // Users lines give id, name and, in the fourth field, privilege. Template lines give a
            // user id, an index and the template text.
            Device device = StandInDevices.TcpIp("users-" + tft, tft,
                new[] { "users.txt", "7,Ann,,0,True", "8,Bob,1234,14,True" },
                new[] { "templates.txt", "8,0,AAA", "8,6,BBB" });

            using (var manager = new DeviceManager(device, _CsvLogger))
            {
                var users = manager.GetAllUsers();

                Assert.Equal(new long[] { 7, 8 }, users.Select(u => u.UserID));
                Assert.Equal("Bob", users[1].UserName);
                Assert.Equal(14, users[1].Privilege);
                // A user with no template lines keeps a null HandTemplate, not an empty string.
                Assert.Null(users[0].HandTemplate);
                // Several template lines for one user are joined with a semicolon in the order
                // they were listed.
                Assert.Equal("AAA;BBB", users[1].HandTemplate);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DeletesAUser(bool tft)
        {
            Device device = StandInDevices.TcpIp("delete-" + tft, tft,
                new[] { "users.txt", "7,Ann,,0,True", "8,Bob,,0,True" },
                new[] { "templates.txt", "8,0,AAA" });

            using (var manager = new DeviceManager(device, _CsvLogger))
            {
                // Deleting user 8 removes both its user line and its template line. Asking for
                // user 9, who is absent, throws DeviceDataException.
                manager.DeleteUser(8);
                Assert.Throws<DeviceDataException>(() => manager.DeleteUser(9));
            }

            Assert.Equal(new[] { "7,Ann,,0,True" }, StandInDevices.Read(device, "users.txt"));
            Assert.Empty(StandInDevices.Read(device, "templates.txt"));
        }

        [Fact]
        public void ClosesTheConnectionWhenNothingIsDownloadedOrAStepFails()
        {
            // attlog.txt exists but has no lines, so the download finds nothing.
            Device device = StandInDevices.TcpIp("close", true, new[] { "attlog.txt" });

            using (var manager = new DeviceManager(device, _CsvLogger))
            {
                Assert.Empty(manager.GetAllAttendanceLogs());
                // The connected file being empty shows the connection was closed after an empty
                // download. The second check shows it is closed again after a failed delete.
                Assert.Empty(StandInDevices.Read(device, "connected"));

                Assert.Throws<DeviceDataException>(() => manager.DeleteUser(9));
                Assert.Empty(StandInDevices.Read(device, "connected"));
            }
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerDoesNotConnect()
        {
            // Builds a TcpIpConnection whose host StandInDevices has no device for. Connecting
            // fails and surfaces as DeviceConnectionException, not as a data error.
            var device = new Device("absent", new TcpIpConnection { IpOrHost = "absent" }, 4370, 1);
            Assert.NotNull(StandInDevices.Root); // the stand-in's root is set, without this device

            using (var manager = new DeviceManager(device, _CsvLogger))
            {
                Assert.Throws<DeviceConnectionException>(() => manager.GetAllAttendanceLogs());
            }
        }
    }
}
