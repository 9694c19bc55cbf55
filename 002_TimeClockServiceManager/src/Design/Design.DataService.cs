/*
 * Returns hard-coded sample data from the IDataService members that have bodies. GetDevicesAsync
 * and GetAttendancesLogAsync each build a new list inside Task.Factory.StartNew and hand back the
 * running task. GetNextDeviceIdAsync returns a task that yields 1, and LoadCurrentErrorLog returns
 * a fixed string at once. The class has no fields, so calls share no state and each call builds
 * fresh objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TimeClockServiceManager.Model;
using ApplicationId = TimeClockServiceManager.Model.ApplicationId;

namespace TimeClockServiceManager.Design
{
    /// <summary>
    /// Code that holds only an IDataService can be given this class with no other change, because
    /// it implements every member of the interface.
    /// </summary>
    public class DesignDataService : IDataService
    {
        #region Implementation of IDataService

        public Task AddDeviceAsync(DeviceModel device)
        {
            throw new NotImplementedException();
        }

        public Task DeleteDeviceAsync(DeviceModel device)
        {
            throw new NotImplementedException();
        }

        public Task<List<DeviceModel>> GetActiveDevicesAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns two devices that differ in every property set here, one with Active false and
        /// one with Active true, so screens that split or filter on Active show both cases.
        /// StartNew builds the list on a thread-pool task, so the caller must await the task or
        /// read its Result before using the list.
        /// </summary>
        public Task<List<DeviceModel>> GetDevicesAsync()
        {
            var model = Task.Factory.StartNew(() =>
                new List<DeviceModel>()
                {
                    new DeviceModel(15151515)
                    {
                        // The port values are cast to ushort, so a constant outside 0 to 65535
                        // would fail to compile here.
                        Name = "qweery",
                        Active = false,
                        DeviceNumber = 45,
                        IpOrHost = "192.168.0.100",
                        Port = (ushort) 12345,
                        
                    },
                    new DeviceModel(15151574)
                    {
                        Name = "qweery47",
                        Active = true,
                        DeviceNumber = 59,
                        IpOrHost = "192.168.0.101",
                        Port = (ushort) 12388,
                    }
                }

         );

           return model;
        }

        public Task UpdateDeviceAsync(DeviceModel device)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores from and to, so the same two entries come back for any range, even an empty or
        /// reversed one, and date filtering cannot be checked with this data.
        /// </summary>
        public Task<List<AttendanceLog>> GetAttendancesLogAsync(DateTime from, DateTime to)
        {
            var model = Task.Factory.StartNew(() =>
                new List<AttendanceLog>()
                {
                    new AttendanceLog
                    {
                        // Each entry gets its own DeviceModel with only Name set. These are
                        // separate objects from the devices GetDevicesAsync returns, so matching
                        // logs to devices by object identity finds nothing.
                        ID = 1,
                        AttendanceTime = new DateTime(2016,5,20),
                        Device = new DeviceModel(2) {Name = "Name1234"},
                        DeviceUserId = 45,
                        DownloadTime = new DateTime(2016,4,16),
                        TACode = 100
                    },
                    new AttendanceLog
                    {
                        ID = 2,
                        AttendanceTime = new DateTime(2016,6,22),
                        Device = new DeviceModel(3) {Name = "Name5678"},
                        DeviceUserId = 46,
                        DownloadTime = new DateTime(2016,3,5),
                        TACode = 124
                    }
                }

         );

            return model;
        }

        /// <summary>
        /// The task always yields 1, so adding several devices in a row against this class gives
        /// each of them the same number.
        /// </summary>
        public Task<int> GetNextDeviceIdAsync()
        {
            var idd = Task.Factory.StartNew(() => 1);
            return idd;
        }

        public Task AddAttendanceLogAsync(AttendanceLog attendanceLog)
        {
            throw new NotImplementedException();
        }

        public Task<TimeSpan> GetSettingsDownloadIntervalAsync()
        {
            throw new NotImplementedException();
        }

        public Task UpdateSettingsDownloadIntervalAsync(TimeSpan downloadInterval)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores path and returns the text at once; splitting it on "\r\n" gives three lines:
        /// "aaaa", "bbbb" and "cccccc".
        /// </summary>
        public string LoadCurrentErrorLog(string path)
        {
            return "aaaa\r\nbbbb\r\ncccccc";
        }

        public List<string> GetNamesErrorLog()
        {
            throw new NotImplementedException();
        }

        public Task AddApplicationIdAsync(ApplicationId applicationId)
        {
            throw new NotImplementedException();
        }

        public Task<ApplicationId> GetApplicationIdAsync()
        {
            throw new NotImplementedException();
        }

        public Task<string> GetEncodedApplicationIdAsync()
        {
            throw new NotImplementedException();
        }

        public Task UpdateApplicationIdAsync(ApplicationId applicationId)
        {
            throw new NotImplementedException();
        }

        public Task SetRequest()
        {
            throw new NotImplementedException();
        }

        public Task<DatabaseState> CheckStateDatabaseInstallerAsync()
        {
            throw new NotImplementedException();
        }

        public string WriteConnectionString()
        {
            throw new NotImplementedException();
        }

        public Task<bool> TestConnectionAsync(string connectionString)
        {
            throw new NotImplementedException();
        }

        public Task CreateOrUpdateDatabaseAsync(string connectionString)
        {
            throw new NotImplementedException();
        }

        public Task<SynchronizationData> GetSynchronizationDataAsync()
        {
            throw new NotImplementedException();
        }

        public Task UpdateSynchronizationDataAsync(SynchronizationData synchronizationData)
        {
            throw new NotImplementedException();
        }

        public Task<BackupData> GetBackupDataAsync()
        {
            throw new NotImplementedException();
        }

        public Task UpdateBackupDataAsync(BackupData backupData)
        {
            throw new NotImplementedException();
        }

        public Task<List<BackupDate>> GetAllBackupDatesAsync()
        {
            throw new NotImplementedException();
        }

        public Task<List<UserBackup>> GetUserBackupsAsync(DateTime downloadDate)
        {
            throw new NotImplementedException();
        }

        public Task<List<UserBackup>> GetLatestBackupsAllUsersAsync()
        {
            throw new NotImplementedException();
        }

        public Task DeleteUserBackupsAsync(IEnumerable<UserBackup> userBackups)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
