/*
 * Hosts the tab strip. FirstTabViewModel is a replaceable first tab: it starts as the devices view
 * and is swapped whenever a ViewModelNames message arrives on the TabDevices token. The other tab
 * properties ask the navigation service on each read. TabsEnable follows boolean messages on the
 * TabsEnable token, which SettingsViewModel sends to lock the tabs while it holds unsaved edits.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NLog;

using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;

namespace TimeClockServiceManager.ViewModel
{
    public class TabControlViewModel : ViewModelBase
    {
        #region Fild
        private readonly IDataService _DataService;

        private readonly ILogger _Logger;

        private readonly IDialogService _DialogService;

        private readonly INavigationService _NavigationService;

        private ActivationState _ActivationState;

        #endregion

        #region Properties

        #region Public

        #region Tabs

        private ViewModelBase _FirstTabViewModel;
        /// <summary>
        /// Only this tab raises PropertyChanged, so replacing it updates the view; the other tab
        /// properties have no setter and notify nothing.
        /// </summary>
        public ViewModelBase FirstTabViewModel
        {
            get
            {
                return _FirstTabViewModel;
            }
            set
            {
                if (_FirstTabViewModel == value)
                { return; }

                _FirstTabViewModel = value;
                RaisePropertyChanged(() => FirstTabViewModel);
            }
        }

        /// <summary>
        /// Returns whatever ShowService gives on every read; nothing is cached in this class.
        /// </summary>
        public ViewModelBase ServiceViewModel
        {
            get
            {
                return _NavigationService.ShowService();
            }
        }
        public ViewModelBase SettingsViewModel
        {
            get
            {
                return _NavigationService.ShowSettings();
            }
        }
        public ViewModelBase ErrorLogViewModel
        {
            get
            {
                return _NavigationService.ShowErrorLog();
            }
        }
        public ViewModelBase AttendanceLogViewModel
        {
            get
            {
                return _NavigationService.ShowAttendanceLog();
            }
        }
       
        public ViewModelBase UserBackupViewModel
        {
            get
            {
                return _NavigationService.ShowUserBackup();
            }
        }

        /// <summary>
        /// Starts true, so the tabs are usable before any message arrives.
        /// </summary>
        private bool _TabsEnable = true;
        public bool TabsEnable
        {
            get { return _TabsEnable; }
            set
            {
                if (_TabsEnable == value)
                { return; }
                _TabsEnable = value;
                RaisePropertyChanged(() => TabsEnable);
            }
        }
        #endregion

        #endregion Public

        #endregion Properties

        #region Methods

        public TabControlViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, ILogger logger)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;

            FirstTabViewModel = _NavigationService.ShowDevices();

            // Both registrations use this instance as recipient. This handler maps the received
            // name to a view model through ShowFirstTabDevice and puts it in the first tab.
            Messenger.Default.Register<ViewModelNames>(this, MessegesToken.TabDevices, vm =>
            {
                FirstTabViewModel = _NavigationService.ShowFirstTabDevice(vm);
            });

            // SettingsViewModel sends false here while its values differ from its snapshot, and
            // true once they match again.
            Messenger.Default.Register<bool>(this, MessegesToken.TabsEnable, b =>
            {
                TabsEnable = b;
            });
        }


        #endregion Methods

    }
}
