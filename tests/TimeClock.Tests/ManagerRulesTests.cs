/*
 * Checks rules of the manager application that need no database. These are storing an
 * ApplicationId encrypted, writing CSV, validating a DeviceModel, and reading the error log folder
 * named in the manager's settings. The last two tests point ManagerSettings.Default.PathErrorLog
 * at a fresh temporary folder before building DataService or ErrorLogViewModel.
 */
extern alias Manager;

using System;
using System.IO;
using System.Linq;
using System.Text;
using Manager::TimeClockServiceManager.CSV;
using Manager::TimeClockServiceManager.Data;
using Manager::TimeClockServiceManager.Model;
using Manager::TimeClockServiceManager.Protector;
using Manager::TimeClockServiceManager.Services;
using Manager::TimeClockServiceManager.ViewModel;
using Moq;
using Xunit;
using ApplicationId = Manager::TimeClockServiceManager.Model.ApplicationId;
using ManagerSettings = Manager::TimeClockServiceManager.Properties.Settings;

namespace TimeClock.Tests
{
    /// <summary>
    /// The manager's rules that need no database.
    /// </summary>
    public class ManagerRulesTests
    {
        [Fact]
        public void ApplicationIdSurvivesSerializeThenEncryptAndBack()
        {
            var crypto = new Crypto();
            var serialize = new SerializeData();
            // The ApplicationId is serialized to a string first and then encrypted.
            var stored = crypto.EncryptString(serialize.ConvertToString(new ApplicationId { Key = "AB12-CD34-EF56-GH78-IJ90", ActivationCode = "code" }));

            Assert.DoesNotContain("AB12", stored);
            // A second Crypto instance decrypts the value, so decryption does not need the
            // instance that encrypted it.
            var read = serialize.ConvertFromString<ApplicationId>(new Crypto().DecryptString(stored));
            Assert.Equal("AB12-CD34-EF56-GH78-IJ90", read.Key);
            Assert.Equal("code", read.ActivationCode);
            // A string that EncryptString did not produce must make DecryptString throw rather
            // than return text.
            Assert.ThrowsAny<Exception>(() => crypto.DecryptString("bm90IGVuY3J5cHRlZA=="));
        }

        [Fact]
        public void CsvHasTheHeaderThenAQuotedFieldWhereItHoldsACommaOrQuote()
        {
            var file = new CsvFile();
            // Headers come from CsvWorker.HEADER split on commas; the record below has seven
            // fields.
            file.Headers.AddRange(CsvWorker.HEADER.Split(','));
            var record = new CsvRecord();
            record.Fields.AddRange(new[] { "7", "Doe, \"Jo\"", "0", "", "", "", "" });
            file.Records.Add(record);
            var stream = new MemoryStream();

            using (var writer = new CsvWriter())
            {
                writer.WriteCsv(file, stream, Encoding.ASCII);
            }

            // A field holding a comma or a quote is wrapped in quotes, with each inner quote
            // doubled. Empty fields stay bare, and every row, header included, ends with a line
            // break. Replace turns Environment.NewLine into CRLF so the check holds either way.
            Assert.Equal(CsvWorker.HEADER + "\r\n" + "7,\"Doe, \"\"Jo\"\"\",0,,,,\r\n", Encoding.ASCII.GetString(stream.ToArray()).Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void ValidateAcceptsAWholeDeviceAndRefusesOneBadField()
        {
            DeviceModel tcpIp() => new DeviceModel("Door", "clock1", 4370, 1) { ID = 1, Timeout = 6, TimeZoneId = "UTC" };
            DeviceModel serial() => new DeviceModel("Gate", "COM3", BaudRate.BR9600, 1) { ID = 2, Timeout = 30, TimeZoneId = "UTC" };

            // A TCP/IP device with timeout 6 and a serial device with timeout 30 both pass.
            Assert.True(tcpIp().Validate());
            Assert.True(serial().Validate());

            var badPort = tcpIp();
            badPort.Port = 0;
            // A port of 0 is refused.
            Assert.False(badPort.Validate());
            var badTimeout = serial();
            badTimeout.Timeout = 6;
            // Timeout 6 is accepted for TCP/IP but refused for serial, so the allowed timeout
            // depends on the connection type.
            Assert.False(badTimeout.Validate());
        }

        [Fact]
        public void ErrorLogNamesPutTheLogWithoutDigitsFirst()
        {
            // A GUID-named folder keeps each run apart from earlier runs and from the real log
            // folder.
            var folder = Path.Combine(Path.GetTempPath(), "timeclock-logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var name in new[] { "ErrorLog_2026-12-01.log", "ErrorLog.log", "ErrorLog_2026-12-02.log" })
            {
                File.WriteAllText(Path.Combine(folder, name), name);
            }

            // PathErrorLog is set on the shared Default settings before DataService is built,
            // which then reads that folder.
            ManagerSettings.Default.PathErrorLog = folder;
            var service = new DataService();
            var names = service.GetNamesErrorLog();

            Assert.Equal("ErrorLog", names[0]);
            // Names come back without the .log extension. The name without digits comes first; the
            // dated ones follow in an order not checked here, so they are sorted before comparing.
            Assert.Equal(new[] { "ErrorLog_2026-12-01", "ErrorLog_2026-12-02" }, names.Skip(1).OrderBy(n => n));
            // Each file was written with its own name as content, so this proves the undated file
            // is the one loaded.
            Assert.Equal("ErrorLog.log", service.LoadCurrentErrorLog(names[0]));
        }

        [Fact]
        public void TheErrorLogScreenOpensBeforeTheServiceHasMadeItsLogFolder()
        {
            // This folder is never created.
            ManagerSettings.Default.PathErrorLog = Path.Combine(Path.GetTempPath(), "timeclock-logs-" + Guid.NewGuid().ToString("N"));
            var dialog = new Mock<IDialogService>();

            new ErrorLogViewModel(new DataService(), dialog.Object, null, NLog.LogManager.GetLogger("test"));

            // The constructor does not throw on the missing folder; it reports
            // UnableRetrieveErrorLog through the dialog service.
            dialog.Verify(d => d.ShowError(It.IsAny<string>(), MessegesApp.UnableRetrieveErrorLog));
        }
    }
}
