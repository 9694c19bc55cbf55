/*
 * Stores and reads time clock devices, attendance logs, user backups and named settings through
 * stored procedures, and reads error log files from a folder set in application settings. The
 * constructor loads a connection string from a connection.db file beside the application. Every
 * database method builds a new Db from that one shared field, and CreateOrUpdateDatabaseAsync can
 * replace it. Public Async methods wrap private synchronous workers in Task.Factory.StartNew, so
 * callers get a task while the database work runs inside it. Settings are name/value rows fetched
 * together by GetSettings and picked out by name; lists are joined with semicolons, and the
 * application ID is serialized and then encrypted before it is stored.
 */
namespace TimeClockServiceManager.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Data;
    using Protector;

    public class DataService : IDataService
    {
        /// <summary>
        /// Every database call in the class reads this field. It is null when connection.db was
        /// absent at construction, and CreateOrUpdateDatabaseAsync replaces it after saving a new
        /// string.
        /// </summary>
        private string _ConnectionString;

        public DataService()
        {
            // The connection string is read from disk only once, here, so later edits to
            // connection.db are not seen unless CreateOrUpdateDatabaseAsync sets the field.
            _ConnectionString = GetConnectionString();
        }

        #region Devices

        /// <summary>
        ///     Save the device by ID
        /// </summary>
        /// <param name="device"></param>
        /// <returns>Object Task</returns>
        public Task AddDeviceAsync(DeviceModel device)
        {
            // StartNew runs AddDevice as a task on the current task scheduler; an exception from
            // the insert is stored in the returned task and rethrown when the task is awaited or
            // waited on.
            return Task.Factory.StartNew(
                () =>
                {
                    AddDevice(device);
                });
        }

        /// <summary>
        ///     Save the device by ID
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private void AddDevice(DeviceModel device)
        {
            // Each call opens its own Db over the shared connection string, and no Db object is
            // kept between calls.
            var db = new Db(_ConnectionString);

            // TCP/IP and serial devices go to different procedures. Both send the same ID, Active,
            // name, number, timeout and time zone, and differ only in how the port is given.
            if (device.IsModeTcpIp)
            {
                // The arguments after the procedure name alternate parameter name and value. Port
                // is read through Value, so a TCP/IP device must have a port set, or the nullable
                // throws InvalidOperationException before any database work.
                db.Insert(
                           "PR_AddTcpIpDevice",
                           "@DeviceID",
                           device.ID,
                           "@Active",
                           device.Active,
                           "@DeviceName",
                           device.Name,
                           "@DeviceHost",
                           device.IpOrHost,
                           "@DevicePort",
                           (int)device.Port.Value,
                           "@DeviceNumber",
                           device.DeviceNumber,
                           "@Timeout",
                           device.Timeout,
                           "@TimeZoneID",
                           device.TimeZoneId);
            }
            else
            {
                int port;
                // Turns a name such as "COM3" into 3 by removing every "COM" and parsing the rest.
                // If the remainder is not an integer, for example "COMx", TryParse leaves port at
                // 0 and that 0 is stored.
                int.TryParse(device.ComPort.Replace("COM", ""), out port);

                // The baud rate goes in as BaudRate.GetHashCode(), and the serial port number uses
                // the same @DevicePort parameter as TCP/IP devices. GetDevice treats a row as
                // serial only when its BaudRate column reads back as a value.
                db.Insert(
                           "PR_AddSerialDevice",
                           "@DeviceID",
                           device.ID,
                           "@Active",
                           device.Active,
                           "@DeviceName",
                           device.Name,
                           "@BaudRate",
                           device.BaudRate.GetHashCode(),
                           "@DevicePort",
                           port,
                           "@DeviceNumber",
                           device.DeviceNumber,
                           "@Timeout",
                           device.Timeout,
                           "@TimeZoneID",
                           device.TimeZoneId);
            }
        }

        /// <summary>
        ///     Update device by ID
        /// </summary>
        /// <param name="device"></param>
        /// <returns>Object Task</returns>
        public Task UpdateDeviceAsync(DeviceModel device)
        {
            // Same task wrapping as AddDeviceAsync; the update itself runs inside the task.
            return Task.Factory.StartNew(
                () =>
                {
                    UpdateDevice(device);
                });
        }

        /// <summary>
        ///     Update device by ID
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private void UpdateDevice(DeviceModel device)
        {
            var db = new Db(_ConnectionString);

            // Sends the same parameters as AddDevice, @DeviceID included, but to the update
            // procedures.
            if (device.IsModeTcpIp)
            {
                // As in AddDevice, Port.Value requires the TCP/IP device to carry a port.
                db.Update(
                           "PR_UpdateTcpIpDevice",
                           "@DeviceID",
                           device.ID,
                           "@Active",
                           device.Active,
                           "@DeviceName",
                           device.Name,
                           "@DeviceHost",
                           device.IpOrHost,
                           "@DevicePort",
                           (int)device.Port.Value,
                           "@DeviceNumber",
                           device.DeviceNumber,
                           "@Timeout",
                           device.Timeout,
                           "@TimeZoneID",
                           device.TimeZoneId);
            }
            else
            {
                int port;
                // Same "COM" stripping as AddDevice: "COM12" becomes 12, and text that does not
                // parse yields 0.
                int.TryParse(device.ComPort.Replace("COM", ""), out port);

                db.Update(
                           "PR_UpdateSerialDevice",
                           "@DeviceID",
                           device.ID,
                           "@Active",
                           device.Active,
                           "@DeviceName",
                           device.Name,
                           "@BaudRate",
                           device.BaudRate.GetHashCode(),
                           "@DevicePort",
                           port,
                           "@DeviceNumber",
                           device.DeviceNumber,
                           "@Timeout",
                           device.Timeout,
                           "@TimeZoneID",
                           device.TimeZoneId);
            }
        }

        /// <summary>
        ///     Delete the device by ID
        /// </summary>
        /// <param name="device"></param>
        /// <returns>Object Task</returns>
        public Task DeleteDeviceAsync(DeviceModel device)
        {
            return Task.Factory.StartNew(
                () =>
                {
                    DeleteDevice(device);
                });
        }

        /// <summary>
        ///     Delete the device by ID
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private void DeleteDevice(DeviceModel device)
        {
            var db = new Db(_ConnectionString);

            // Only device.ID is sent, so the other fields of the model may be empty when deleting.
            db.Delete("PR_DeleteDevice", "@DeviceId", device.ID);
        }

        /// <summary>
        ///     Return the active devices
        /// </summary>
        /// <returns></returns>
        public Task<List<DeviceModel>> GetActiveDevicesAsync()
        {
            // Runs GetActiveDevices as a task and yields its list.
            return Task.Factory.StartNew(
                () =>
                {
                    return GetActiveDevices();
                });
        }

        private List<DeviceModel> GetActiveDevices()
        {
            var db = new Db(_ConnectionString);

            // Each row becomes a DeviceModel with Active set to true instead of read from a
            // column. No BaudRate column is read, so IsModeTcpIp and ComPort are not assigned
            // here, and Port takes the DevicePort value for every row, serial or not.
            return db.ReadList(
                               "PR_GetAllActiveDevices",
                               reader =>
                               {
                                   return new DeviceModel
                                   {
                                       ID = reader["DeviceID"].AsIntNullable(),
                                       Active = true,
                                       Name = reader["DeviceName"].AsString(),
                                       IpOrHost = reader["DeviceHost"].AsString(),
                                       Port = reader["DevicePort"].AsUShort(),
                                       DeviceNumber = reader["DeviceNumber"].AsIntNullable(),
                                       Timeout = reader["Timeout"].AsByte(),
                                       TimeZoneId = reader["TimeZoneID"].AsString()
                                   };
                               });
        }

        /// <summary>
        ///     Return all devices
        /// </summary>
        /// <returns></returns>
        public Task<List<DeviceModel>> GetDevicesAsync()
        {
            return Task.Factory.StartNew(
                () =>
                {
                    return GetDevices();
                });
        }

        private List<DeviceModel> GetDevices()
        {
            var db = new Db(_ConnectionString);

            // Row mapping is handed to GetDevice, the only mapper in this class that decides
            // between TCP/IP and serial.
            return db.ReadList("PR_GetAllDevices", reader => GetDevice(reader));
        }

        /// <summary>
        /// Maps one reader row to a DeviceModel. The port column is read once and placed either in
        /// Port or in ComPort, depending on the baud rate.
        /// </summary>
        private DeviceModel GetDevice(System.Data.IDataReader reader)
        {
            var device = new DeviceModel
            {
                ID = reader["DeviceID"].AsIntNullable(),
                Active = reader["Active"].AsBool(),
                Name = reader["DeviceName"].AsString(),
                IpOrHost = reader["DeviceHost"].AsString(),
                DeviceNumber = reader["DeviceNumber"].AsIntNullable(),
                Timeout = reader["Timeout"].AsByte(),
                BaudRate = reader["BaudRate"].AsBaudRateNullable(),
                TimeZoneId = reader["TimeZoneID"].AsString()
            };

            var devicePort = reader["DevicePort"].AsUShort();

            // A missing baud rate marks a TCP/IP device. Example: BaudRate null and DevicePort
            // 5000 give IsModeTcpIp true and Port 5000; BaudRate set and DevicePort 3 give
            // IsModeTcpIp false and ComPort "COM3".
            if (!device.BaudRate.HasValue)
            {
                device.IsModeTcpIp = true;
                device.Port = devicePort;
            }
            else
            {
                device.IsModeTcpIp = false;
                // Reverses the "COM" stripping in AddDevice and UpdateDevice, so a serial port
                // that parsed as an integer survives a save and a later load.
                device.ComPort = string.Format("COM{0}", devicePort);
            }

            return device;
        }

        #endregion

        #region Attendances

        /// <summary>
        ///     Return the attendancesLog
        /// </summary>
        /// <returns></returns>
        public Task<List<AttendanceLog>> GetAttendancesLogAsync(DateTime from, DateTime to)
        {
            // The range is passed straight through; from and to become @DateFrom and @DateTo
            // without adjustment.
            return Task<List<AttendanceLog>>.Factory.StartNew(
                () =>
                {
                    return GetAttendanceLogs_Inner(from, to);
                });
        }

        private List<AttendanceLog> GetAttendanceLogs_Inner(DateTime from, DateTime to)
        {
            var db = new Db(_ConnectionString);

            // Each attendance row carries its own device columns, so a separate DeviceModel is
            // built for every row; entries from the same device do not share one object. BaudRate
            // and TimeZoneID are not read, so those device fields stay unset.
            return db.ReadList(
                               "PR_GetRangeAttendanceLog",
                               reader =>
                               {
                                   return new AttendanceLog
                                   {
                                       ID = reader["AttendanceLogID"].AsInt(),
                                       AttendanceTime = reader["AttendanceTime"].AsDateTime(),
                                       Device = new DeviceModel
                                       {
                                           ID = reader["DeviceID"].AsIntNullable(),
                                           Active = reader["Active"].AsBool(),
                                           DeviceNumber = reader["DeviceNumber"].AsIntNullable(),
                                           IpOrHost = reader["DeviceHost"].AsString(),
                                           Name = reader["DeviceName"].AsString(),
                                           Port = reader["DevicePort"].AsUShort(),
                                           Timeout = reader["Timeout"].AsByte()
                                       },
                                       DeviceUserId = reader["DeviceUserID"].AsInt(),
                                       TACode = reader["TACode"].AsByte(),
                                       DownloadTime = reader["DownloadTime"].AsDateTime()
                                   };
                               },
                               "@DateFrom",
                               from,
                               "@DateTo",
                               to);
        }

        private List<AttendanceLog> GetAttendanceLogs(DateTime from, DateTime to)
        {
            var db = new Db(_ConnectionString);

            return db.ReadList(
                               "PR_GetRangeAttendanceLog",
                               reader =>
                               {
                                   return new AttendanceLog
                                   {
                                       ID = reader["AttendanceLogID"].AsInt(),
                                       AttendanceTime = reader["AttendanceTime"].AsDateTime(),
                                       Device = new DeviceModel
                                       {
                                           ID = reader["DeviceID"].AsInt()
                                       },
                                       DeviceUserId = reader["DeviceUserID"].AsInt(),
                                       TACode = reader["TACode"].AsByte(),
                                       DownloadTime = reader["DownloadTime"].AsDateTime()
                                   };
                               },
                               "@DateFrom",
                               from.AddDays(-1),
                               "@DateTo",
                               to);
        }

        /// <summary>
        ///     Save the attendance Log
        /// </summary>
        /// <param name="attendanceLog"></param>
        /// <returns>Object Task</returns>
        public Task AddAttendanceLogAsync(AttendanceLog attendanceLog)
        {
            // Runs AddAttendanceLog as a task; a failed insert faults the returned task.
            return Task.Factory.StartNew(
                () =>
                {
                    AddAttendanceLog(attendanceLog);
                });
        }

        /// <summary>
        ///     Save the attendance Log
        /// </summary>
        /// <param name="attendanceLog"></param>
        /// <returns></returns>
        private void AddAttendanceLog(AttendanceLog attendanceLog)
        {
            // attendanceLog.Device must not be null, since its ID fills @DeviceID; the other log
            // fields are sent as they are.
            var db = new Db(_ConnectionString);
            db.Insert(
                        "PR_AddAttLog",
                        "@DeviceUserID",
                        attendanceLog.DeviceUserId,
                        "@DeviceID",
                        attendanceLog.Device.ID,
                        "@AttendanceTime",
                        attendanceLog.AttendanceTime,
                        "@TACode",
                        attendanceLog.TACode,
                        "@DownloadTime",
                        attendanceLog.DownloadTime);
        }

        #endregion

        #region Utilities
        /// <summary>
        ///     Return the next of the Device ID
        /// </summary>
        /// <returns></returns>
        public Task<int> GetNextDeviceIdAsync()
        {
            // Runs GetNextId as a task and yields its integer.
            return Task.Factory.StartNew(
                    () =>
                    {
                        return GetNextId();
                    });
        }

        private int GetNextId()
        {
            var db = new Db(_ConnectionString);

            // Read is given a single-row mapper that takes the ID column as an int.
            return db.Read("PR_GetNextDeviceId", reader => reader["ID"].AsInt());
        }

        /// <summary>
        ///     Return the content of the named error log
        /// </summary>
        /// <returns></returns>

        public string LoadCurrentErrorLog(string fileName)
        {
            // The folder comes from application settings, not from the database, so this method
            // needs no connection string.
            var errorLogPath = Properties.Settings.Default.PathErrorLog;

            // The caller passes a bare name, as returned by GetNamesErrorLog, and ".log" is
            // appended here. File.ReadAllText throws if that file does not exist.
            fileName += ".log";
            return File.ReadAllText(Path.Combine(errorLogPath, fileName));
        }

        /// <summary>
        ///     Return a list of the names of the saved error logs
        /// </summary>
        /// <returns></returns>
        public List<string> GetNamesErrorLog()
        {
            var errorLogPath = Properties.Settings.Default.PathErrorLog;
            // Directory.GetFiles returns full paths of every file directly in the folder, whatever
            // its extension, and none from subfolders.
            var fileLogPaths = Directory.GetFiles(errorLogPath);
            // The prefix to strip is the folder path without trailing separators, plus one
            // character for the separator. Example: "C:\Logs\" trims to "C:\Logs", length 7, so 8
            // characters are removed from "C:\Logs\error.log", leaving "error.log".
            var countCharRemove = errorLogPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1; //All name folder error logs plus next character

            var result = fileLogPaths.Select(n =>
            {
                // Replace removes every ".log" in the name, not only a trailing extension, so
                // "error.log" becomes "error".
                var name = n.Remove(0, countCharRemove)
                                    .Replace(".log", "");

                return name;

            }).ToList();

            // The first name with no numeric character is put first in the list; with names
            // "error", "error1" and "error2", "error" is chosen.
            var currentLogName = result.FirstOrDefault(n => IsNotContainsNumber(n));

            // When every name holds a digit or the folder is empty, the list comes back in the
            // order Directory.GetFiles produced.
            if (string.IsNullOrWhiteSpace(currentLogName)) return result;

            // Remove then Insert moves that name to index 0 while the others keep their order;
            // Remove drops only the first equal entry, which is the one found.
            result.Remove(currentLogName);
            result.Insert(0, currentLogName);

            return result;
        }

        private bool IsNotContainsNumber(string name)
        {
            var letters = name.ToCharArray();
            // char.IsNumber accepts any Unicode numeric character, not only ASCII digits, so such
            // characters also count as numbers in a name.
            return !letters.Any(c => char.IsNumber(c));
        }

        /// <summary>
        ///     Return the download interval setting
        /// </summary>
        /// <returns></returns>
        public Task<TimeSpan> GetSettingsDownloadIntervalAsync()
        {
            // Runs GetSettingsDownloadInterval as a task and yields the TimeSpan.
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        return GetSettingsDownloadInterval();
                                    });
        }

        private List<Variable> GetSettings()
        {
            var db = new Db(_ConnectionString);

            // Reads every settings row at once. Callers search the list by Name with
            // FirstOrDefault, so if a name appeared twice the first row returned wins, and a
            // missing name gives null.
            return db.ReadList(
                               "PR_GetSettings",
                               reader =>
                               {
                                   return new Variable
                                   {
                                       Name = reader["VariableName"].AsString(),
                                       Value = reader["VariableValue"].AsString(),
                                       Description = reader["Description"].AsString()
                                   };
                               });
        }

        private TimeSpan GetSettingsDownloadInterval()
        {
            // Fetches all settings to use a single value, making one full PR_GetSettings call each
            // time.
            var variables = GetSettings();
            Variable value = variables.FirstOrDefault(i => i.Name == "DownloadLogsInterval");
            TimeSpan result = new TimeSpan(0, 0, 0);
            int seconds;

            // If the stored text is not an integer, the method returns a zero TimeSpan.
            if (int.TryParse(value.Value, out seconds))
            {
                int minutes = seconds % 60;
                int hours = seconds - (minutes * 60);

                result = new TimeSpan(minutes, hours, 0);
            }

            return result;
        }

        /// <summary>
        ///     Set the settings download interval
        /// </summary>
        /// <returns></returns>
        public Task UpdateSettingsDownloadIntervalAsync(TimeSpan downloadInterval)
        {
            // Runs UpdateSettingsDownloadInterval as a task.
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        UpdateSettingsDownloadInterval(downloadInterval);

                                    });
        }

        private void UpdateSettingsDownloadInterval(TimeSpan downloadInterval)
        {
            var db = new Db(_ConnectionString);
            // Only the Hours and Minutes parts enter the stored number, as total minutes: 1 h 30
            // min gives 90, and the string "90" is written. The Days and Seconds parts are not
            // included, so 1 day 2 h gives 120.
            var result = (downloadInterval.Hours * 60) + downloadInterval.Minutes;

            // Updates the DownloadLogsInterval row by name, sending @Description as null.
            db.Update(
               "PR_UpdateSettings",
               "@VariableName",
               "DownloadLogsInterval",
               "@VariableValue",
               result.ToString(),
               "@Description", null);
        }

        /// <summary>
        ///     Add the application ID
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public Task AddApplicationIdAsync(ApplicationId applicationId)
        {

            // Runs AddApplicationId as a task.
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        AddApplicationId(applicationId);
                                    });
        }

        private void AddApplicationId(ApplicationId applicationId)
        {
            var db = new Db(_ConnectionString);
            // Serialization comes first and encryption second. GetApplicationId undoes them in
            // reverse order, so both sides must use the same pair of steps.
            var encrypt = new Crypto();
            var serialize = new SerializeData();

            var idConvert = serialize.ConvertToString(applicationId);
            var encryptId = encrypt.EncryptString(idConvert);

            // Inserts a new ApplicationId settings row with an empty description;
            // UpdateApplicationIdAsync writes the same encrypted form over an existing row.
            db.Insert(
               "PR_AddSettings",
               "@VariableName",
               "ApplicationId",
               "@VariableValue",
               encryptId,
               "@Description", "");
        }
        /// <summary>
        ///     Update the application ID
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public Task UpdateApplicationIdAsync(ApplicationId applicationId)
        {
            // Repeats AddApplicationId's serialize-then-encrypt steps inline inside the task, then
            // updates the ApplicationId row instead of inserting one.
            return Task.Factory.StartNew(
                                     () =>
                                     {
                                         var db = new Db(_ConnectionString);
                                         var encrypt = new Crypto();
                                         var serialize = new SerializeData();

                                         var idConvert = serialize.ConvertToString(applicationId);
                                         var encryptId = encrypt.EncryptString(idConvert);

                                         db.Update(
                                            "PR_UpdateSettings",
                                            "@VariableName",
                                            "ApplicationId",
                                            "@VariableValue",
                                            encryptId,
                                            "@Description", null);
                                     });
        }
        /// <summary>
        ///     Return the value of the application ID
        /// </summary>
        /// <returns></returns>
        public Task<ApplicationId> GetApplicationIdAsync()
        {
            // Runs GetApplicationId as a task and yields the decoded value.
            return Task.Factory.StartNew(
                                   () =>
                                   {
                                       return GetApplicationId();
                                   });
        }

        private ApplicationId GetApplicationId()
        {


            // Loads all settings and picks ApplicationId by name; the stored value is text written
            // by AddApplicationId or UpdateApplicationIdAsync.
            var settings = GetSettings();
            var variable = settings.FirstOrDefault(v => v.Name == "ApplicationId");

            var encrypt = new Crypto();

            var serialize = new SerializeData();

            // Decrypting recovers the serialized text, which ConvertFromString then turns back
            // into an ApplicationId.
            var encryptId = encrypt.DecryptString(variable.Value);

            var idConvert = serialize.ConvertFromString<ApplicationId>(encryptId);

            return idConvert;

        }
        /// <summary>
        ///    Return the encoded application ID
        /// </summary>
        /// <returns></returns>
        public Task<string> GetEncodedApplicationIdAsync()
        {
            return Task.Factory.StartNew(
                                   () =>
                                   {
                                       var settings = GetSettings();
                                       var variable = settings.FirstOrDefault(v => v.Name == "ApplicationId");

                                       // Returns the stored encrypted text without decrypting it;
                                       // the null-conditional gives null when no ApplicationId row
                                       // exists.
                                       return variable?.Value;
                                   });
        }

        /// <summary>
        ///     Return the settings for synchronization time with
        /// </summary>
        /// <returns></returns>
        public Task<SynchronizationData> GetSynchronizationDataAsync()
        {
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        var settings = GetSettings();
                                        // All three synchronization values come from one settings
                                        // fetch and are picked out by name.
                                        var dayOfWeek = settings.FirstOrDefault(d => d.Name == "SynchronizationDayOfWeek");
                                        var timeAt = settings.FirstOrDefault(a => a.Name == "SynchronizeTimeAt");
                                        var timeWith = settings.FirstOrDefault(w => w.Name == "SynchronizeTimeWith");
                                        TimeSpan time;
                                        // A missing row or text that does not parse leaves time at
                                        // TimeSpan.Zero, because TryParse sets its out value to
                                        // zero on failure; the method does not report this.
                                        TimeSpan.TryParse(timeAt?.Value, out time);

                                        // The day list is stored joined by semicolons, so
                                        // "Monday;Friday" splits into two entries. A missing row
                                        // gives a null array, and a row written for an empty list
                                        // holds a single space, which splits into one entry " ".
                                        return new SynchronizationData
                                        {
                                            SynchronizationDayOfWeek = dayOfWeek?.Value?.Split(';'),
                                            SynchronizeTimeAt = time,
                                            SynchronizeTimeWith = timeWith.Value
                                        };

                                    });
        }

        /// <summary>
        ///     Update Settings tieme to synchronize
        /// </summary>
        /// <returns></returns>
        public Task UpdateSynchronizationDataAsync(SynchronizationData synchronizationData)
        {

            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        var db = new Db(_ConnectionString);
                                        // An empty day array is written as a single space instead
                                        // of an empty string; otherwise the days are joined with
                                        // ";", so ["Monday","Friday"] becomes "Monday;Friday". The
                                        // array must not be null, since its Length is read.
                                        var syncronizationDayOfWeek = synchronizationData.SynchronizationDayOfWeek.Length == 0 ? " " : string.Join(";", synchronizationData.SynchronizationDayOfWeek);

                                        db.Update(
                                               "PR_UpdateSettings",
                                               "@VariableName",
                                               "SynchronizationDayOfWeek",
                                               "@VariableValue",
                                                syncronizationDayOfWeek,
                                               "@Description", null);

                                        // TimeSpan.ToString gives the constant "hh:mm:ss" form,
                                        // such as "08:30:00", which TimeSpan.TryParse in
                                        // GetSynchronizationDataAsync reads back.
                                        db.Update(
                                               "PR_UpdateSettings",
                                               "@VariableName",
                                               "SynchronizeTimeAt",
                                               "@VariableValue",
                                               synchronizationData.SynchronizeTimeAt.ToString(),
                                               "@Description", null);

                                        // The third value is written as given; the three updates
                                        // are separate calls made in this order.
                                        db.Update(
                                               "PR_UpdateSettings",
                                               "@VariableName",
                                               "SynchronizeTimeWith",
                                               "@VariableValue",
                                               synchronizationData.SynchronizeTimeWith,
                                               "@Description", null);

                                    });
        }

        /// <summary>
        ///     Return the backup data
        /// </summary>
        /// <returns></returns>
        public Task<BackupData> GetBackupDataAsync()
        {

            // Runs GetBackupData as a task and yields the parsed backup settings.
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        return GetBackupData();
                                    });
        }

        /// <summary>
        ///     Update Backup data 
        /// </summary>
        /// <returns></returns>
        public Task UpdateBackupDataAsync(BackupData backupData)
        {

            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        var db = new Db(_ConnectionString);
                                        // Same encoding as the synchronization days: joined with
                                        // semicolons, or a single space for an empty array.
                                        var downloadUsersDayOfWeek = backupData.DownloadUsersDayOfWeek.Length == 0 ? " " : string.Join(";", backupData.DownloadUsersDayOfWeek);

                                        db.Update(
                                               "PR_UpdateSettings",
                                               "@VariableName",
                                               "DownloadUsersDayOfWeek",
                                               "@VariableValue",
                                               downloadUsersDayOfWeek,
                                               "@Description", null);

                                        // Stored in the same "hh:mm:ss" text form that
                                        // GetBackupData parses with TimeSpan.TryParse.
                                        db.Update(
                                               "PR_UpdateSettings",
                                               "@VariableName",
                                               "DownloadUsersTimeAt",
                                               "@VariableValue",
                                               backupData.DownloadUsersTimeAt.ToString(),
                                               "@Description", null);

                                        // TotalBackups is written as a decimal string, which
                                        // GetBackupData parses back with int.TryParse.
                                        db.Update(
                                                "PR_UpdateSettings",
                                                "@VariableName",
                                                "TotalBackups",
                                                "@VariableValue",
                                                 backupData.TotalBackups.ToString(),
                                                "@Description", null);
                                    });
        }

        /// <summary>
        ///     Return all backup dates
        /// </summary>
        /// <returns></returns>
        public Task<List<BackupDate>> GetAllBackupDatesAsync()
        {
            return Task.Factory.StartNew(
                                   () =>
                                   {
                                       var db = new Db(_ConnectionString);
                                       return db.ReadList(
                                                          "PR_GetAllBackupDates",
                                                          reader =>
                                                          {
                                                              // Display uses ToShortDateString, which formats with
                                                              // the current culture, so the same Date can show
                                                              // differently on machines with other regional
                                                              // settings.
                                                              var date = reader["BackupDate"].AsDateTime();

                                                              return new BackupDate
                                                              {
                                                                  Date = date,
                                                                  Display = date.ToShortDateString()
                                                              };
                                                          });
                                   });
        }

        /// <summary>
        ///     return the user`s backup for date
        /// </summary>
        /// <returns></returns>
        public Task<List<UserBackup>> GetUserBackupsAsync(DateTime downloadDate)
        {
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        var db = new Db(_ConnectionString);

                                        // Filters backups by @DownloadDate and maps rows through
                                        // GetUserBackup, the same mapper
                                        // GetLatestBackupsAllUsersAsync uses.
                                        return db.ReadList(
                                            "PR_GetUserBackups",
                                            reader => GetUserBackup(reader),
                                            "@DownloadDate",
                                            downloadDate);
                                    });
        }

        private UserBackup GetUserBackup(System.Data.IDataReader reader)
        {
            // Builds a UserBackup whose DeviceModel holds only ID and name. Password and
            // CardNumber are read as nullable values; Face and Fingerprints are read as strings.
            return new UserBackup
            {
                Device = new DeviceModel
                {
                    ID = reader["DeviceID"].AsIntNullable(),
                    Name = reader["DeviceName"].AsString()
                },
                UserID = reader["UserID"].AsLong(),
                UserName = reader["UserName"].AsString(),
                Privilege = reader["Privilege"].AsByte(),
                Password = reader["Password"].AsIntNullable(),
                CardNumber = reader["CardNumber"].AsLongNullable(),
                Face = reader["Face"].AsString(),
                Fingerprints = reader["Fingerprints"].AsString(),
                BackupOn = reader["BackupOn"].AsDateTime()
            };
        }

        /// <summary>
        ///     Return all users latest backup 
        /// </summary>
        /// <returns></returns>
        public Task<List<UserBackup>> GetLatestBackupsAllUsersAsync()
        {
            return Task.Factory.StartNew(
                                   () =>
                                   {
                                       var db = new Db(_ConnectionString);

                                       // No parameters are sent, and the rows PR_GetLatestBackups
                                       // returns are mapped as they come.
                                       return db.ReadList(
                                           "PR_GetLatestBackups",
                                           reader => GetUserBackup(reader));
                                   });
        }

        /// <summary>
        ///     Executes and saves the request server
        /// </summary>
        /// <returns></returns>
        public Task SetRequest()
        {
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        var db = new Db(_ConnectionString);

                                        // GetProtectionAssistant receives a new Crypto instance,
                                        // and SetRequest is then called on the object it returns;
                                        // the task completes once that call returns.
                                        var result = db.GetProtectionAssistant(new Crypto());

                                        result.SetRequest();
                                    });
        }

        /// <summary>
        ///     returns the current state of the database
        /// </summary>
        /// <returns></returns>
        public Task<DatabaseState> CheckStateDatabaseInstallerAsync()
        {
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        var db = new DatabaseInstaller(_ConnectionString);

                                        // A DatabaseInstaller is built from the current connection
                                        // string, and the result of IsOldVersion is returned as
                                        // the DatabaseState.
                                        return db.IsOldVersion();
                                    });
        }

        /// <summary>
        ///     Obtain connection string for access database
        /// </summary>
        /// <returns>Connection string</returns>
        public string WriteConnectionString()
        {
            // Returns the stored field, not a new read of connection.db. It is null when the file
            // was missing at construction and CreateOrUpdateDatabaseAsync has not run since.
            return _ConnectionString;
        }

        /// <summary>
        ///     Test the connection string 
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>True or false</returns>
        public Task<bool> TestConnectionAsync(string connectionString)
        {
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        // The string under test gets its own DatabaseInstaller, so
                                        // testing it leaves _ConnectionString unchanged.
                                        var db = new DatabaseInstaller(connectionString);

                                        return db.TestConnection();
                                    });
        }

        /// <summary>
        ///     Create or update the database
        /// </summary>
        /// <param name="connectionString"></param>
        public Task CreateOrUpdateDatabaseAsync(string connectionString)
        {
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        var db = new DatabaseInstaller(connectionString);

                                        // The field is set from SaveConnectionString before the
                                        // install runs, so later calls on this instance use the
                                        // new string even if InstallOrUpdate then throws.
                                        _ConnectionString = db.SaveConnectionString();

                                        db.InstallOrUpdate();
                                    });
        }

        /// <summary>
        ///    Delete user backups
        /// </summary>
        /// <param name="userBackups"></param>
        public Task DeleteUserBackupsAsync(IEnumerable<UserBackup> userBackups)
        {
            return Task.Factory.StartNew(
                                    () =>
                                    {
                                        // The sequence is enumerated inside the task and the
                                        // deletions run one at a time; if one throws, the
                                        // remaining ones are skipped and the task faults with that
                                        // exception.
                                        foreach (var userBackup in userBackups)
                                        {
                                            DeleteUserBackup(userBackup);
                                        }
                                    });
        }

        /// <summary>
        ///     Delete a user backup
        /// </summary>
        /// <returns></returns>
        private void DeleteUserBackup(UserBackup userBackup)
        {
            var db = new Db(_ConnectionString);

            // Device.ID is cast to int, so a backup whose device has no ID throws before any call.
            // The values sent are device ID, user ID, and BackupOn as @DownloadDate.
            db.Delete(
                       "PR_DeleteUserBackup",
                       "@DeviceID",
                       (int)userBackup.Device.ID,
                       "@UserID",
                       userBackup.UserID,
                       "@DownloadDate",
                       userBackup.BackupOn);
        }

        #region Aux Methods
        private string GetConnectionString()
        {
            // Looks for connection.db in the application base directory, not the current working
            // directory.
            string basePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connection.db");


            if (File.Exists(basePath))
            {
                // The whole file becomes the connection string, including any trailing newline,
                // because ReadAllText does no trimming.
                return File.ReadAllText(basePath);
            }

            // A missing file yields null, leaving the service without a connection string until
            // CreateOrUpdateDatabaseAsync sets one.
            return null;
        }

        /// <summary>
        ///     Return the settings backup after download
        /// </summary>
        /// <returns></returns>
        private BackupData GetBackupData()
        {
            // As in GetSynchronizationDataAsync, the three backup settings come from one settings
            // fetch and are picked out by name.
            var settings = GetSettings();
            var downloadUsersDayOfWeek = settings.FirstOrDefault(d => d.Name == "DownloadUsersDayOfWeek");
            var downloadUsersTimeAt = settings.FirstOrDefault(a => a.Name == "DownloadUsersTimeAt");
            var totalBackups = settings.FirstOrDefault(w => w.Name == "TotalBackups");
            TimeSpan time;
            // A missing or unparseable time gives TimeSpan.Zero, and a missing or unparseable
            // total gives 0, because both TryParse calls set their out values to zero on failure.
            TimeSpan.TryParse(downloadUsersTimeAt?.Value, out time);
            int totalBackup;
            int.TryParse(totalBackups?.Value, out totalBackup);

            // Day names are split on ";", and the array is null when the DownloadUsersDayOfWeek
            // row is absent.
            return new BackupData
            {
                DownloadUsersDayOfWeek = downloadUsersDayOfWeek?.Value?.Split(';'),
                DownloadUsersTimeAt = time,
                TotalBackups = totalBackup
            };
        }
        #endregion

        #endregion
    }
}
