/*
 * Names views for INavigationService; by declaration order they run from Main as 0 to UserBackup
 * as 8.
 */
using System.Net.NetworkInformation;

// View model
namespace TimeClockServiceManager.ViewModel
{
    public enum ViewModelNames
    {
        Main,
        DevicesControl,
        DeviceManagement,
        ErrorLogControl,
        TabControl,
        Registration,
        DatabaseCreate,
        Settings,
        UserBackup
    }
}
