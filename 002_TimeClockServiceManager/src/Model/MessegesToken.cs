/*
 * Tokens have no explicit numbers, so each takes its position from zero, 0 through 15.
 */
namespace TimeClockServiceManager.Model
{
    /// <summary>
    /// Inserting a member shifts the value of every later one; the names keep their spelling as
    /// written.
    /// </summary>
    public enum MessegesToken
    {
        UpdateDeviceManager,
        TabDevices,
        AddDevice,
        UpdateDevice,
        TabsEnable,
        NavigationMain,
        FirstWindow,
        IsBusy,
        IsBusySearch,
        ActivationState,
        ClearRegistration,
        CreateDatabaseReview,
        IsCreateDatabase,
        MenuEnable,
        FilteredColumns,
        MissingErrorLog,
    }
}
