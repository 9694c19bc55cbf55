/*
 * Collects the manager application's user-facing message texts as static get-only properties, each
 * set once and not reassignable. They cover database checks, device handling, registration and
 * licensing, service control, scheduling and user backups.
 */
using System.Linq;

namespace TimeClockServiceManager.Model
{
    public class MessegesApp
    {
        /// <summary>
        /// The public constructor adds nothing, since every member is static and read through the
        /// class name.
        /// </summary>
        public MessegesApp(){}
        public static string TimeClockServiceTitle { get; } = "TimeClock Service";
        public static string ErrorCheckUpdatingDatabase { get; } = "Error Checking is updating the Database.";
        public static string UnableRetrieveNextDeviceId { get; } = "Unable to retrieve next Device Id";
        public static string UnableRetrieveAttendances { get; } = "Unable to retrieve attendances.";
        /// <summary>
        /// Same meaning as MessagesService.SeeLog but a separate string, so editing one does not
        /// change the other.
        /// </summary>
        public static string SomeErrorOccurredSeeLog { get; } = "Some error occurred. See log.";
        public static string FillOutAllFieldsCorrectly { get; } = "Fill out all the fields correctly.";
        public static string CreateOrUpdateDatabaseSuccessful { get; } = "Create or Update Database successful!";
        /// <summary>
        /// Device list texts; UnableDeleteDevice gives the reason a device cannot be removed,
        /// namely that attendance logs were already downloaded from it.
        /// </summary>
        public static string UnableRetrieveDevices { get; } = "Unable to retrieve devices.";
        public static string SelectDeviceFromList { get; } = "Select device from list.";
        /// <summary>
        /// Worded as a question, like ServiceMustBeRestarted and
        /// YouSureWantDeleteSelectedBackupsFromDatabase, so these suit yes/no prompts rather than
        /// plain notices.
        /// </summary>
        public static string YouWillWantRemoveSelectedDevice { get; } = "You will want remove selected device?";
        public static string UnableDeleteDevice { get; } = "Unable to delete this device. This device has been used to download some Attendance Logs in the past.";
        public static string UnableRetrieveErrorLog { get; } = "Unable to retrieve Error Log.";
        /// <summary>
        /// Registration outcome and license texts; this license text also asks the user to check
        /// the internet connection, while InvalidLicenseKey at the end omits that.
        /// </summary>
        public static string RegistrationCompletedSuccessfully { get; } = "Registration completed successfully.";
        public static string RegistrationCompletedInsuccessfull { get; } = "Registration completed insuccessfull.";
        public static string InvalidLicenseKeyMakeConnectedInternet { get; } = "Invalid license key. Please make sure you are connected to the internet, check your key and try again.";
        /// <summary>
        /// Retrieval failures for service settings, followed by errors for starting, stopping and
        /// restarting the service.
        /// </summary>
        public static string UnableRetrieveRequestTimeClockService { get; } = "Unable to retrieve Request TimeClockService.";
        public static string UnableRetrieveInterval { get; } = "Unable to retrieve interval.";
        public static string UnableRetrieveSynchronizationTime { get; } = "Unable to retrieve synchronization time.";
        public static string UnableRetrieveBackupData { get; } = "Unable to retrieve backup data.";
        public static string UnableRetrieveUserBackups { get; } = "Unable to retrieve user backups.";
        public static string UnableRetrieveBackupDates { get; } = "Unable to retrieve backup dates.";
        public static string ErrorOccurredStartingTimeClockService { get; } = "Error occurred while starting TimeClock Service.";
        public static string ErrorOccurredStoppingTimeClockService { get; } = "Error occurred while stopping TimeClock Service.";
        public static string ErrorOccurredRestartingTimeClockService { get; } = "Error occurred while restarting TimeClock Service.";
        /// <summary>
        /// Save failures for the download interval, a device and the synchronization time.
        /// </summary>
        public static string UnableSaveDownloadIntervalDatabase { get; } = "Unable to save Download Interval to Database.";
        public static string UnableSaveDevice { get; } = "Unable to save Device.";
        public static string ErrorOccuredSaveSynchronizationTime { get; } = "Error occured while saved Synchronize time.";
        public static string ServiceMustBeRestarted { get; } = "Service must be restarted in order for changes to be applied.  Would you like to restart the service now?";
        public static string RegistrationError { get; } = "Registration error.";
        public static string ErrorCheckKey { get; } = "Error check key.";
        public static string ConnectionError { get; } = "Connection error";
        /// <summary>
        /// Backup list texts: a selection hint, delete and export errors, and a confirmation
        /// warning that deletion cannot be undone.
        /// </summary>
        public static string SelectBackupsFromList { get; } = "Select backups from list.";
        public static string ErrorOccurredDeletedUserBackups { get; } = "Error occurred on deleted user backups.";
        public static string ErrorOccurredExportingUserBackups { get; } = "Error occurred while exporting user backups.";
        public static string YouSureWantDeleteSelectedBackupsFromDatabase { get; } = "Are you sure you want to delete selected backups from the database. This operation cannot be undone.";
        public static string InvalidLicenseKey { get; } = "Invalid license key. Please, check your key and try again.";

    }
}
