/*
 * Sets up the SimpleIoc container once, in a static constructor, and exposes each view model as a
 * property that XAML can bind to. The static constructor makes SimpleIoc the ServiceLocator
 * provider, registers the services and view models, and initializes DispatcherHelper. Each
 * property then resolves its view model through ServiceLocator.Current. SimpleIoc returns one
 * cached instance per registered type by default, so repeated bindings share the same view model.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using NLog;
using TimeClockServiceManager.Design;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;
using TimeClockService;
using WinserviceLauncher;

namespace TimeClockServiceManager.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Runs once, before the first use of the class, so all registrations exist before any
        /// property getter resolves a view model.
        /// </summary>
        static ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // In the designer, IDataService resolves to DesignDataService, so views show
            // design-time data. At run time it resolves to DataService.
            if (ViewModelBase.IsInDesignModeStatic)
                SimpleIoc.Default.Register<IDataService, DesignDataService>();
            else
                SimpleIoc.Default.Register<IDataService, DataService>();

            SimpleIoc.Default.Register<IDialogService, DialogService>();
            SimpleIoc.Default.Register<INavigationService, NavigationService>();
            // Factory registrations like this one and the Launcher are invoked when the type is
            // first resolved.
            SimpleIoc.Default.Register<ILogger>(() => LogManager.GetLogger(""));
            SimpleIoc.Default.Register<ILicensingService, LicensingService>();
            // The launcher is created for the service name "TimeClockService".
            SimpleIoc.Default.Register<ILauncher>(() => new Launcher("TimeClockService"));

            // View models are registered by concrete type. Their constructor parameters, such as
            // UserBackupViewModel's services and logger, are filled from the registrations above.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<DevicesViewModel>();
            SimpleIoc.Default.Register<ServiceViewModel>();
            SimpleIoc.Default.Register<ErrorLogViewModel>();
            SimpleIoc.Default.Register<AttendanceLogViewModel>();
            SimpleIoc.Default.Register<RegisterViewModel>();
            SimpleIoc.Default.Register<TabControlViewModel>();
            SimpleIoc.Default.Register<DeviceManagementViewModel>();
            SimpleIoc.Default.Register<DatabaseCreateViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<UserBackupViewModel>();

            // Captures the UI dispatcher so that view models can marshal work back to the UI
            // thread.
            DispatcherHelper.Initialize();
        }

        public MainViewModel Main
        {
            get
            {
                // Every view-model property resolves the same way, through ServiceLocator.Current,
                // which the static constructor points at SimpleIoc.Default.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public TabControlViewModel TabControl
        {
            get
            {
                return ServiceLocator.Current.GetInstance<TabControlViewModel>();
            }
        }

        public DeviceManagementViewModel DeviceManagement
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DeviceManagementViewModel>();
            }
        }

        public DevicesViewModel Devices
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DevicesViewModel>();
            }
        }

        public ServiceViewModel Service
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ServiceViewModel>();
            }
        }

        public ErrorLogViewModel ErrorLog
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ErrorLogViewModel>();
            }
        }

        public AttendanceLogViewModel AttendanceLog
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AttendanceLogViewModel>();
            }
        }

        public RegisterViewModel Register
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RegisterViewModel>();
            }
        }

        public DatabaseCreateViewModel DatabaseCreate
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DatabaseCreateViewModel>();
            }
        }

        public SettingsViewModel Settings
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SettingsViewModel>();
            }
        }

        public UserBackupViewModel UserBackup
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UserBackupViewModel>();
            }
        }

        public static void Cleanup()
        {
        }

    }
}
