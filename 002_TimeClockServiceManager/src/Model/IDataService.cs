/*
 * Declares storage operations for devices, attendance logs, the download interval setting, error
 * logs, the application id, database setup, synchronization data and user backups. Most members
 * return a Task that callers await, while LoadCurrentErrorLog, GetNamesErrorLog and
 * WriteConnectionString run synchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TimeClockServiceManager.Model
{
    public interface IDataService
    {
        Task AddDeviceAsync(DeviceModel device);
        Task UpdateDeviceAsync(DeviceModel device);
        Task DeleteDeviceAsync(DeviceModel device);
        Task<List<DeviceModel>> GetActiveDevicesAsync();
        Task<List<DeviceModel>> GetDevicesAsync();
        Task<int> GetNextDeviceIdAsync();
        Task AddAttendanceLogAsync(AttendanceLog attendanceLog);
        /// <summary>
        /// The from and to bounds are passed through as given; DesignDataService ignores them.
        /// </summary>
        Task<List<AttendanceLog>> GetAttendancesLogAsync(DateTime from, DateTime to);
        Task<TimeSpan> GetSettingsDownloadIntervalAsync();
        Task UpdateSettingsDownloadIntervalAsync(TimeSpan downloadInterval);
        /// <summary>
        /// The parameter is named fileName here but path in DesignDataService, and a named argument
        /// must use the name declared by the type the call goes through.
        /// </summary>
        string LoadCurrentErrorLog(string fileName);
        List<string> GetNamesErrorLog();
        Task AddApplicationIdAsync(ApplicationId applicationId);
        Task UpdateApplicationIdAsync(ApplicationId applicationId);
        Task<ApplicationId> GetApplicationIdAsync();
        Task<string> GetEncodedApplicationIdAsync();
        Task SetRequest();
        Task<DatabaseState> CheckStateDatabaseInstallerAsync();
        string WriteConnectionString();

        Task<bool> TestConnectionAsync(string connectionString);

        Task CreateOrUpdateDatabaseAsync(string connectionString);
        Task<SynchronizationData> GetSynchronizationDataAsync();
        Task UpdateSynchronizationDataAsync(SynchronizationData synchronizationData);
        Task<BackupData> GetBackupDataAsync();
        Task UpdateBackupDataAsync(BackupData backupData);
        Task<List<BackupDate>> GetAllBackupDatesAsync();
        Task<List<UserBackup>> GetUserBackupsAsync(DateTime downloadDate);
        Task<List<UserBackup>> GetLatestBackupsAllUsersAsync();
        Task DeleteUserBackupsAsync(IEnumerable<UserBackup> userBackups);
    }
}
