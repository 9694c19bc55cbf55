/*
 * Result type of CheckStateDatabaseInstallerAsync; default value is CurrentVersion.
 */
namespace TimeClockServiceManager.Model
{
    public enum DatabaseState
    {
        CurrentVersion, OldVersion, DatabaseError
    }
}
