/*
 * Each method returns an MVVM Light ViewModelBase for the view it names. ShowFirstTabDevice and
 * ShowFirstWindow_Tabs choose the view by a ViewModelNames value.
 */
using GalaSoft.MvvmLight;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.ViewModel;

// Services
namespace TimeClockServiceManager.Services
{
    public interface INavigationService
    {
        ViewModelBase ShowFirstTabDevice(ViewModelNames viewName);
        ViewModelBase ShowAddDevice();
        /// <summary>
        /// Takes the device to edit, whereas ShowAddDevice takes no device.
        /// </summary>
        ViewModelBase ShowEditDevice(DeviceModel device);
        ViewModelBase ShowDevices();
        ViewModelBase ShowService();
        ViewModelBase ShowSettings();
        ViewModelBase ShowErrorLog();
        ViewModelBase ShowAttendanceLog();
        ViewModelBase ShowUserBackup();
        ViewModelBase ShowFirstWindow_Tabs(ViewModelNames viewName);
    }
}
