/*
 * Shell view model for the main window: it holds the page shown in the content area, the busy
 * state, the registration and trial indicators, and the menu commands. Other view models drive it
 * through Messenger messages registered in the constructor, keyed by MessegesToken values, for
 * navigation, busy counts, activation state, register enabling and menu enabling. At construction
 * it also starts SetCurrentViewModel, which asks the data service for the database state and shows
 * either the database-creation page or the tab page. Most menu commands either pass a Links value
 * to Process.Start or ask the navigation service for a page and then send a message to prepare it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;

namespace TimeClockServiceManager.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        readonly IDataService _DataService;
        readonly NLog.ILogger _Logger;
        readonly IDialogService _DialogService;
        readonly INavigationService _NavigationService;
        readonly ILicensingService _LicensingService;

        /// <summary>
        /// Last activation state received by message or set by SetCurrentViewModel; RegisterCommand
        /// sends it on to the registration page.
        /// </summary>
        ActivationState _ActivationState;

        public RelayCommand ExitCommand
        {
            get
            {
                // Each command is created on its first get and cached in its field, so bindings
                // always see one instance.
                return _ExitCommand ?? (_ExitCommand = new RelayCommand(
                    () =>
                    {
                        _DialogService.CloseApplication();
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand DBSettingsCommand
        {
            get
            {
                return _DBSettingsCommand ?? (_DBSettingsCommand = new RelayCommand(
                    () =>
                    {
                        // Shows the database page first and then sends the review message with
                        // true, so the page is already current when the message arrives.
                        CurrentViewModel = _NavigationService.ShowFirstWindow_Tabs(ViewModelNames.DatabaseCreate);

                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, MessegesToken.CreateDatabaseReview);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand ConnectionStringCommand
        {
            get
            {
                return _ConnectionStringCommand ?? (_ConnectionStringCommand = new RelayCommand(
                    () =>
                    {
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand ViewHelpCommand
        {
            get
            {
                return _ViewHelpCommand ?? (_ViewHelpCommand = new RelayCommand(
                    () =>
                    {
                        // Links.Help is passed straight to Process.Start; any exception from the
                        // start call is not caught here.
                        Process.Start(Links.Help);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand ContactSupportCommand
        {
            get
            {
                return _ContactSupportCommand ?? (_ContactSupportCommand = new RelayCommand(
                    () =>
                    {
                        Process.Start(Links.Support);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand ReportBugCommand
        {
            get
            {
                return _ReportBugCommand ?? (_ReportBugCommand = new RelayCommand(
                    () =>
                    {
                        Process.Start(Links.ReportBug);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand RequestFeatureCommand
        {
            get
            {
                return _RequestFeatureCommand ?? (_RequestFeatureCommand = new RelayCommand(
                    () =>
                    {
                        Process.Start(Links.RequestFeature);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand BuyLicenseCommand
        {
            get
            {
                return _BuyLicenseCommand ?? (_BuyLicenseCommand = new RelayCommand(
                    () =>
                    {
                        Process.Start(Links.BuyLicense);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand RegisterCommand
        {
            get
            {
                return _RegisterCommand ?? (_RegisterCommand = new RelayCommand(
                    () =>
                    {
                        CurrentViewModel = _NavigationService.ShowFirstWindow_Tabs(ViewModelNames.Registration);

                        // Order matters here: the page is shown, the clear message is sent, and
                        // then the stored activation state is sent. MVVM Light delivers that last
                        // message to every recipient registered for the ActivationState token,
                        // including this view model, which reruns SetVisibility and SetMessage
                        // with the same state.
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, MessegesToken.ClearRegistration);
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<ActivationState>(_ActivationState, MessegesToken.ActivationState);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand AboutCommand
        {
            get
            {
                return _AbouCommand ?? (_AbouCommand = new RelayCommand(
                    () =>
                    {
                        Process.Start(Links.About);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public String Version
        {
            get
            {
                return String.Format("Version: {0}", this.GetVersion());
            }
        }

        public Boolean IsBusy
        {
            // Busy is a count, not a flag: each true adds one and each false subtracts one. Two
            // true calls followed by one false leave the count at 1, so IsBusy stays true. A
            // notification is raised on every call, even when the result is unchanged.
            get { return _IsBusyCounter != 0; }
            set
            {
                if (value)
                {
                    _IsBusyCounter++;
                }
                else
                {
                    _IsBusyCounter--;
                }

                RaisePropertyChanged(() => IsBusy);
            }
        }

        public Boolean IsBusySearch
        {
            // Same counting rule as IsBusy, kept separately for search work so the two indicators
            // don't clear each other.
            get { return _IsBusyCounterSearch != 0; }
            set
            {
                if (value)
                {
                    _IsBusyCounterSearch++;
                }
                else
                {
                    _IsBusyCounterSearch--;
                }

                RaisePropertyChanged(() => IsBusySearch);
            }
        }

        public String BusyText
        {
            get { return _BusyText; }
            set
            {
                if (_BusyText == value)
                {
                    return;
                }

                _BusyText = value;

                RaisePropertyChanged(() => BusyText);
            }
        }

        public ViewModelBase CurrentViewModel
        {
            get
            {
                return this._CurrentViewModel;
            }
            set
            {
                // Set compares with the current value and raises PropertyChanged for
                // CurrentViewModel only when a different instance is assigned.
                base.Set<ViewModelBase>("CurrentViewModel", ref _CurrentViewModel, value);
            }
        }

        public Visibility VisibleRegister
        {
            get { return _VisibleRegister; }
            set
            {
                if (_VisibleRegister == value)
                {
                    return;
                }

                _VisibleRegister = value;

                RaisePropertyChanged(() => VisibleRegister);
            }
        }

        public Boolean IsEnabledRegister
        {
            get { return _IsEnabledRegister; }
            set
            {
                if (_IsEnabledRegister == value)
                {
                    return;
                }

                _IsEnabledRegister = value;

                RaisePropertyChanged(() => IsEnabledRegister);
            }
        }

        public Visibility VisibleTrial
        {
            get { return _VisibleTrial; }
            set
            {
                if (_VisibleTrial == value)
                {
                    return;
                }

                _VisibleTrial = value;

                RaisePropertyChanged(() => VisibleTrial);
            }
        }

        public String Trial
        {
            get { return _Trial; }
            set
            {
                if (_Trial == value)
                {
                    return;
                }

                _Trial = value;
                RaisePropertyChanged(() => Trial);
            }
        }

        public Boolean IsEnabledMenu
        {
            get { return _IsEnabledMenu; }
            set
            {
                if (_IsEnabledMenu == value)
                {
                    return;
                }

                _IsEnabledMenu = value;

                RaisePropertyChanged(() => IsEnabledMenu);
            }
        }

        #region Set
        /// <summary>
        /// Defaults before any message arrives: the register and trial indicators are collapsed,
        /// and both the register entry and the menu are enabled.
        /// </summary>
        String _BusyText = "Loading ...";

        Visibility _VisibleRegister = Visibility.Collapsed;
        Boolean _IsEnabledRegister = true;

        Visibility _VisibleTrial = Visibility.Collapsed;
        Boolean _IsEnabledMenu = true;

        String _Trial;
        ViewModelBase _CurrentViewModel;

        /// <summary>
        /// Both counters start at zero, so neither busy indicator shows until some caller sends
        /// true.
        /// </summary>
        int _IsBusyCounter = 0;
        int _IsBusyCounterSearch = 0;

        RelayCommand _ExitCommand;
        RelayCommand _DBSettingsCommand;
        RelayCommand _ConnectionStringCommand;
        RelayCommand _ViewHelpCommand;
        RelayCommand _ContactSupportCommand;
        RelayCommand _ReportBugCommand;
        RelayCommand _RequestFeatureCommand;
        RelayCommand _BuyLicenseCommand;
        RelayCommand _RegisterCommand;
        RelayCommand _AbouCommand;

        #endregion

        public MainViewModel(IDataService dataService,
                             IDialogService dialogService,
                             INavigationService navigationService,
                             NLog.ILogger logger,
                             ILicensingService licensingService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _LicensingService = licensingService;

            // Any view model can switch the content page by sending a ViewModelNames value with
            // the FirstWindow token.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ViewModelNames>(this, MessegesToken.FirstWindow, (vm) =>
                {
                    CurrentViewModel = _NavigationService.ShowFirstWindow_Tabs(vm);
                });

            // Each IsBusy message adds to or subtracts from the counter, so senders must pair
            // every true with a false.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<Boolean>(this, MessegesToken.IsBusy, (b) =>
            {
                IsBusy = b;
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<Boolean>(this, MessegesToken.IsBusySearch, (b) =>
            {
                IsBusySearch = b;
            });

            // Stores the new state first, because SetVisibility and SetMessage both read it, and
            // RegisterCommand sends it on later.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ActivationState>(this, MessegesToken.ActivationState, (act) =>
                {
                    _ActivationState = act;
                    SetVisibility(_ActivationState);
                    SetMessage(_ActivationState);
                });

            // Whether the database can be created decides whether the register entry is enabled.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<Boolean>(this, MessegesToken.IsCreateDatabase, (isCreate) =>
            {
                SetEnabledRegister(isCreate);
            });

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<Boolean>(this, MessegesToken.MenuEnable, (m) =>
            {
                IsEnabledMenu = m;
            });

            // SetCurrentViewModel is async void, so the constructor continues before the database
            // check finishes, and the SetVisibility call below sees _ActivationState as it is at
            // that moment. The Trial value set after the await is only stored; it does not rerun
            // SetVisibility.
            SetCurrentViewModel();
            SetVisibility(_ActivationState);
        }

        String GetVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        void SetVisibility(ActivationState activationState)
        {
            // Register is visible for every state except License.
            if (activationState != ActivationState.License)
            {
                VisibleRegister = Visibility.Visible;
            }
            else
            {
                VisibleRegister = Visibility.Collapsed;
            }
        }

        void SetEnabledRegister(Boolean isEnabled)
        {
            IsEnabledRegister = isEnabled;
        }

        void SetMessage(ActivationState activationState)
        {
            // Only Trial puts text in the Trial label; every other state clears it to null.
            switch (activationState)
            {
                case ActivationState.Trial:
                    {
                        Trial = "Trial";

                        break;
                    }
                default:
                    {
                        Trial = null;

                        break;
                    }
            }
        }

        async void SetCurrentViewModel()
        {
            // Turned on before the await so the busy indicator covers the whole database check; it
            // is turned off again after the try/catch.
            MessengerBusy.SetBusy(true);

            try
            {
                // The page choice depends on the result: OldVersion and DatabaseError both lead to
                // the creation page, with DatabaseError also disabling register, and every other
                // state leads to the tab page.
                DatabaseState dbState = await _DataService.CheckStateDatabaseInstallerAsync();
                switch (dbState)
                {
                    case DatabaseState.OldVersion:
                        {
                            // Pages come from the service locator, so which instance is shown
                            // (shared or new) depends on how each type is registered there.
                            CurrentViewModel = ServiceLocator.Current.GetInstance<DatabaseCreateViewModel>();
                            break;
                        }
                    case DatabaseState.DatabaseError:
                        {
                            SetEnabledRegister(false);

                            CurrentViewModel = ServiceLocator.Current.GetInstance<DatabaseCreateViewModel>();
                            break;
                        }
                    default:
                        {
                            CurrentViewModel = ServiceLocator.Current.GetInstance<TabControlViewModel>();

                            break;
                        }
                }

                // A database error also marks the stored activation state as Trial, which
                // RegisterCommand later sends.
                if (dbState == DatabaseState.DatabaseError)
                {
                    _ActivationState = ActivationState.Trial;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(Model.MessegesApp.ErrorCheckUpdatingDatabase);
                _Logger.Error(ex.Message);

                // The dialog shows the fixed message and the exception text on separate lines;
                // both are also logged separately above.
                String messeage = Model.MessegesApp.ErrorCheckUpdatingDatabase + Environment.NewLine + ex.Message;

                _DialogService.ShowError(Model.MessegesApp.TimeClockServiceTitle, messeage);
            }

            // Placed after the try/catch so it runs whether the check succeeded or a caught error
            // occurred, balancing the earlier SetBusy(true).
            MessengerBusy.SetBusy(false);
        }
    }
}
