/*
 * Hands out the view models that the manager's views navigate to, resolving each through the
 * CommonServiceLocator. Most methods route through Show, which maps a ViewModelNames value to a
 * view model type and throws ArgumentOutOfRangeException for any value it has no case for.
 * ShowService and ShowAttendanceLog resolve their types directly instead. ShowEditDevice adds a
 * Messenger step that passes the device to the form.
 */
using System;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.ViewModel;

namespace TimeClockServiceManager.Services
{
    /// <summary>
    /// Returns the view models that ViewModelLocator registers, one instance each.
    /// </summary>
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Passes the caller's name straight to Show, so any ViewModelNames value handled there can
        /// come back, not only a device tab.
        /// </summary>
        public ViewModelBase ShowFirstTabDevice(ViewModelNames viewName)
        {
            return Show(viewName);
        }

        /// <summary>
        /// The device form, cleared for a new device.
        /// </summary>
        public ViewModelBase ShowAddDevice()
        {
            return ShowEditDevice(null);
        }

        /// <summary>
        /// The device form, filled with the device.
        /// </summary>
        public ViewModelBase ShowEditDevice(DeviceModel device)
        {
            // The view model is resolved before the message is sent. MVVM Light's Messenger
            // delivers only to recipients registered at send time, so the form must already be
            // registered for the device to reach it.
            var viewModel = Show(ViewModelNames.DeviceManagement);
            // The message is sent as a DeviceModel under the UpdateDeviceManager token even when
            // device is null, which is the case when ShowAddDevice calls this method.
            Messenger.Default.Send(device, MessegesToken.UpdateDeviceManager);
            return viewModel;
        }

        public ViewModelBase ShowDevices()
        {
            return Show(ViewModelNames.DevicesControl);
        }

        public ViewModelBase ShowService()
        {
            return ServiceLocator.Current.GetInstance<ServiceViewModel>();
        }

        public ViewModelBase ShowSettings()
        {
            return Show(ViewModelNames.Settings);
        }

        public ViewModelBase ShowErrorLog()
        {
            return Show(ViewModelNames.ErrorLogControl);
        }

        public ViewModelBase ShowAttendanceLog()
        {
            return ServiceLocator.Current.GetInstance<AttendanceLogViewModel>();
        }

        public ViewModelBase ShowUserBackup()
        {
            return Show(ViewModelNames.UserBackup);
        }

        public ViewModelBase ShowFirstWindow_Tabs(ViewModelNames viewName)
        {
            return Show(viewName);
        }

        private ViewModelBase Show(ViewModelNames viewName)
        {
            switch (viewName)
            {
                case ViewModelNames.Main:
                    return ServiceLocator.Current.GetInstance<MainViewModel>();
                case ViewModelNames.DevicesControl:
                    return ServiceLocator.Current.GetInstance<DevicesViewModel>();
                case ViewModelNames.DeviceManagement:
                    return ServiceLocator.Current.GetInstance<DeviceManagementViewModel>();
                case ViewModelNames.ErrorLogControl:
                    return ServiceLocator.Current.GetInstance<ErrorLogViewModel>();
                case ViewModelNames.TabControl:
                    return ServiceLocator.Current.GetInstance<TabControlViewModel>();
                case ViewModelNames.Registration:
                    return ServiceLocator.Current.GetInstance<RegisterViewModel>();
                case ViewModelNames.DatabaseCreate:
                    return ServiceLocator.Current.GetInstance<DatabaseCreateViewModel>();
                case ViewModelNames.Settings:
                    return ServiceLocator.Current.GetInstance<SettingsViewModel>();
                case ViewModelNames.UserBackup:
                    return ServiceLocator.Current.GetInstance<UserBackupViewModel>();
                default:
                    // Reached by ViewModelNames values with no case above, for example a name
                    // passed in through ShowFirstTabDevice or ShowFirstWindow_Tabs.
                    throw new ArgumentOutOfRangeException(nameof(viewName));
            }
        }
    }
}
