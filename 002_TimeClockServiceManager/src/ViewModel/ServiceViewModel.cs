/*
 * Drives the service-control tab: it starts, stops and restarts a Windows service through an
 * ILauncher and reflects the license state in its messages and link visibility. On construction it
 * reads the stored encoded application id, checks it, and broadcasts Trial, License or
 * LicenseIsCorrupted on the ActivationState token. It also listens on that token, so later changes
 * such as a successful registration update the text and visibility. A shared busy flag and the
 * launcher's reported service status decide which service commands are enabled. Each command
 * resets that flag in a finally block and refreshes the start, stop and restart commands.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Properties;
using TimeClockServiceManager.Services;
using WinserviceLauncher;

namespace TimeClockServiceManager.ViewModel
{
    public class ServiceViewModel : ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        private readonly ILicensingService _LicensingService;
        /// <summary>
        /// Performs the actual service operations and reports the current ServiceControllerStatus
        /// used by the CanExecute checks.
        /// </summary>
        private readonly ILauncher _Launcher;

        /// <summary>
        /// Set while a service or download operation is awaiting, and makes every service
        /// CanExecute check return false.
        /// </summary>
        private bool _IsBusy;
        /// <summary>
        /// Last known license state, set by SetApplicationState and by incoming ActivationState
        /// messages. The register link forwards it.
        /// </summary>
        private ActivationState _ActivationState;

        #region Commands

        public RelayCommand StartCommand
        {
            get
            {
                return _StartCommand
                    ?? (_StartCommand = new RelayCommand(async () =>
                    {
                        try
                        {
                            _IsBusy = true;
                            // Checked before the start, so the missing-log notice reflects the
                            // state that existed before this start attempt.
                            bool isExistsErrorLog = IsExistsErrorLog();

                            // The start timeout comes from application settings, while stop and
                            // restart pass a fixed 5.
                            await _Launcher.StartAsync(Settings.Default.StartStopTimeout);
                            if (!isExistsErrorLog)
                            {
                                // Sent only when the pre-start check found no error-log names, or
                                // when reading them failed, since IsExistsErrorLog returns false
                                // in both cases.
                                Messenger.Default.Send<bool>(false, MessegesToken.MissingErrorLog);
                            }
                        }
                        catch (Exception)
                        {
                            _Logger.Error(MessegesApp.ErrorOccurredStartingTimeClockService);
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.ErrorOccurredStartingTimeClockService);
                        }

                        finally
                        {
                            // Clearing the flag and refreshing CanExecute afterwards lets buttons
                            // re-query the service status, which has likely changed.
                            _IsBusy = false;
                            RaiseCommandCanExecute();
                        }
                    },
                    () =>
                    {
                        // Enabled only when not busy and the service reports Stopped. Stopping and
                        // other intermediate states disable it.
                        return IsCanStartService();
                    }));
            }
        }

        public RelayCommand StopCommand
        {
            get
            {
                return _StopCommand
                    ?? (_StopCommand = new RelayCommand(async () =>
                    {
                        try
                        {
                            _IsBusy = true;
                            await _Launcher.StopAsync(5);
                        }
                        catch (Exception)
                        {
                            _Logger.Error(MessegesApp.ErrorOccurredStoppingTimeClockService);
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.ErrorOccurredStoppingTimeClockService);
                        }

                        finally
                        {
                            _IsBusy = false;
                            RaiseCommandCanExecute();
                        }
                    },
                    () =>
                    {
                        return IsCanStopService();
                    }));
            }
        }

        public RelayCommand RestartCommand
        {
            get
            {
                return _RestartCommand
                    ?? (_RestartCommand = new RelayCommand(async () =>
                    {
                        try
                        {
                            _IsBusy = true;
                            await _Launcher.RestartAsync(5);
                        }
                        catch (Exception)
                        {
                            _Logger.Error(MessegesApp.ErrorOccurredRestartingTimeClockService);
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.ErrorOccurredRestartingTimeClockService);
                        }

                        finally
                        {
                            _IsBusy = false;
                            RaiseCommandCanExecute();
                        }
                    },
                    () =>
                    {
                        return IsCanReStartService();
                    }));
            }
        }

        public RelayCommand RegisterLinkCommand
        {
            get
            {
                return _RegisterLinkCommand
                    ?? (_RegisterLinkCommand = new RelayCommand(() =>
                    {
                        // Navigates to the registration screen and then sends the current state,
                        // so RegisterViewModel knows whether to add a new application id or update
                        // the stored one.
                        Messenger.Default.Send(ViewModelNames.Registration, MessegesToken.FirstWindow);
                        Messenger.Default.Send<ActivationState>(_ActivationState, MessegesToken.ActivationState);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand LicenseBayLinkCommand
        {
            get
            {
                return _LicenseBayLinkCommand 
                    ?? (_LicenseBayLinkCommand = new RelayCommand(() =>
                    {
                        // Opens the purchase link with the shell's default handler.
                        Process.Start(Links.BuyLicense);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand DownloadRequestCommand
        {
            get
            {
                return _DownloadRequestCommand
                    ?? (_DownloadRequestCommand = new RelayCommand(async () =>
                    {
                        try
                        {
                            _IsBusy = true;
                            // Errors from the request are logged and shown, and the flag is still
                            // reset in finally.
                            await _DataService.SetRequest();
                        }
                        catch (Exception)
                        {
                            _Logger.Error(MessegesApp.UnableRetrieveRequestTimeClockService);
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableRetrieveRequestTimeClockService);
                        }
                        finally
                        {
                            _IsBusy = false;
                            RaiseCommandCanExecute();
                        }
                    },
                    () =>
                    {
                        // Uses the same rule as Stop: enabled only while not busy and the service
                        // is Running.
                        return IsCanStopService();
                    }));
            }
        }
        #endregion

        #region Public members

        public string LicenseMessage_1
        {
            get { return _LicenseMessage_1; }
            set
            {
                if (_LicenseMessage_1 == value)
                    return;

                _LicenseMessage_1 = value;
                RaisePropertyChanged(() => LicenseMessage_1);
            }
        }

        public string LicenseMessage_2
        {
            get { return _LicenseMessage_2; }
            set
            {
                if (_LicenseMessage_2 == value)
                    return;

                _LicenseMessage_2 = value;
                RaisePropertyChanged(() => LicenseMessage_2);
            }
        }

        public string LicenseMessage_3
        {
            get { return _LicenseMessage_3; }
            set
            {
                if (_LicenseMessage_3 == value)
                    return;

                _LicenseMessage_3 = value;
                RaisePropertyChanged(() => LicenseMessage_3);
            }
        }

        public string LicenseMessage_4
        {
            get { return _LicenseMessage_4; }
            set
            {
                if (_LicenseMessage_4 == value)
                    return;

                _LicenseMessage_4 = value;
                RaisePropertyChanged(() => LicenseMessage_4);
            }
        }

        /// <summary>
        /// Set only through SetVisibility, which maps each activation state to a fixed combination
        /// of visible links.
        /// </summary>
        public Visibility VisibleRegisterLink
        {
            get { return _VisibleRegisterLink; }
            set
            {
                if (_VisibleRegisterLink == value)
                    return;

                _VisibleRegisterLink = value;
                RaisePropertyChanged(() => VisibleRegisterLink);
            }
        }

        public Visibility VisibleReRegisterLink
        {
            get { return _VisibleReRegisterLink; }
            set
            {
                if (_VisibleReRegisterLink == value)
                    return;

                _VisibleReRegisterLink = value;
                RaisePropertyChanged(() => VisibleReRegisterLink);
            }
        }

        public Visibility VisibleLicenseBayLink
        {
            get { return _VisibleLicenseBayLink; }
            set
            {
                if (_VisibleLicenseBayLink == value)
                    return;

                _VisibleLicenseBayLink = value;
                RaisePropertyChanged(() => VisibleLicenseBayLink);
            }
        }

        public Visibility VisibleDownloadRequest
        {
            get { return _VisibleDownloadRequest; }
            set
            {
                if (_VisibleDownloadRequest == value)
                    return;

                _VisibleDownloadRequest = value;
                RaisePropertyChanged(() => VisibleDownloadRequest);
            }
        }

        public Visibility VisibleImageDownload
        {
            get { return _VisibleImageDownload; }
            set
            {
                if (_VisibleImageDownload == value)
                    return;

                _VisibleImageDownload = value;
                RaisePropertyChanged(() => VisibleImageDownload);
            }
        }

        /// <summary>
        /// False only for LicenseIsCorrupted. Trial and License both enable the tab.
        /// </summary>
        public bool IsEnabledTab
        {
            get
            {
                return _ActivationState == ActivationState.LicenseIsCorrupted ? false : true;
            }
        }
        #endregion

        private RelayCommand _StartCommand;
        private RelayCommand _StopCommand;
        private RelayCommand _RestartCommand;
        private RelayCommand _RegisterLinkCommand;
        private RelayCommand _LicenseBayLinkCommand;
        private RelayCommand _DownloadRequestCommand;
        private string _LicenseMessage_1;
        private string _LicenseMessage_2;
        private string _LicenseMessage_3;
        private string _LicenseMessage_4;
        /// <summary>
        /// All links start collapsed, so nothing shows until SetVisibility runs after the state is
        /// known.
        /// </summary>
        private Visibility _VisibleRegisterLink = Visibility.Collapsed;
        private Visibility _VisibleReRegisterLink = Visibility.Collapsed;
        private Visibility _VisibleLicenseBayLink = Visibility.Collapsed;
        private Visibility _VisibleDownloadRequest = Visibility.Collapsed;
        private Visibility _VisibleImageDownload = Visibility.Collapsed;

        public ServiceViewModel(IDataService dataService,
            IDialogService dialogService, 
            INavigationService navigationService,
            ILogger logger,
            ILicensingService licensingService,
            ILauncher launcher)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _LicensingService = licensingService;
            _Logger = logger;
            _Launcher = launcher;

            // Incoming state messages replace the local state and recompute the messages and
            // visibility. This instance registers before SetApplicationState sends, so its own
            // broadcasts also arrive here.
            Messenger.Default.Register<ActivationState>(this, MessegesToken.ActivationState, (act) =>
            {
                _ActivationState = act;
                SetMessages(_ActivationState);
                SetVisibility(_ActivationState);
            });

            // Started without being awaited because constructors cannot await. The view model is
            // usable before the license check finishes, and the busy indicator covers the wait.
            SetApplicationState();
        }

        #region Private methodes
        /// <summary>
        /// Queries the launcher's status on every evaluation rather than caching it, so the result
        /// is only as fresh as the last CanExecute requery.
        /// </summary>
        private bool IsCanStartService()
        {
            if(_IsBusy)
            {
                return false;
            }
            var status = _Launcher.GetStatus();
            return status == ServiceControllerStatus.Stopped;
        }

        private bool IsCanReStartService()
        {
            if (_IsBusy)
            {
                return false;
            }
            var status = _Launcher.GetStatus();
            // Restart and stop share the same rule: the service must be Running and no operation
            // may be in progress.
            return status == ServiceControllerStatus.Running;
        }

        private bool IsCanStopService()
        {
            if (_IsBusy)
            {
                return false;
            }
            var status = _Launcher.GetStatus();
            return status == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Refreshes the three service-control commands after an operation finishes.
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            StartCommand.RaiseCanExecuteChanged();
            StopCommand.RaiseCanExecuteChanged();
            RestartCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Decides the activation state from the stored id. No id means Trial. An id that passes
        /// CheckKeyAsync means License, and one that fails means LicenseIsCorrupted. The state is
        /// broadcast first and then applied locally.
        /// </summary>
        private async void SetApplicationState()
        {
            string encodedAppId = null;
            try
            {
                MessengerBusy.SetBusy(true);

                encodedAppId = await _DataService.GetEncodedApplicationIdAsync();

                // There is no key. The first launch of the program. Demo mode.
                if (encodedAppId == null)
                {
                    Messenger.Default.Send(ActivationState.Trial, MessegesToken.ActivationState);
                    _ActivationState = ActivationState.Trial;
                }
                else
                {
                    // The stored encoded id is passed to the licensing service, and a false result
                    // is what marks the license as corrupted.
                    bool check = await _LicensingService.CheckKeyAsync(encodedAppId);
                    if (check)
                    {
                        Messenger.Default.Send(ActivationState.License, MessegesToken.ActivationState);
                        _ActivationState = ActivationState.License;
                    }
                    else
                    {
                        Messenger.Default.Send(ActivationState.LicenseIsCorrupted, MessegesToken.ActivationState);
                        _ActivationState = ActivationState.LicenseIsCorrupted;
                    }
                }

                SetMessages(_ActivationState);
                SetVisibility(_ActivationState);
            }
            catch (System.Exception)
            {
                // If the id was already read when the exception occurred, the state is set to
                // License without an error dialog. If reading the id itself failed, an error
                // dialog is shown and the state is not changed.
                if(encodedAppId != null)
                {
                    Messenger.Default.Send(ActivationState.License, MessegesToken.ActivationState); 
                    _ActivationState = ActivationState.License;
                }
                else
                {
                    _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.SomeErrorOccurredSeeLog);
                }
                _Logger.Error(MessegesApp.ErrorCheckKey);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Fills the four text fragments for the current state. In Trial, the first two fragments
        /// surround an inline element in the view. LicenseIsCorrupted shows only the third
        /// fragment. License clears all four.
        /// </summary>
        private void SetMessages(ActivationState activationState)
        {
            if(activationState == ActivationState.Trial)
            {
                LicenseMessage_1 = "During trial mode, you have to press " + "\"Download Request\"" + " button (";
                LicenseMessage_2 = ")";
                LicenseMessage_3 = "and registartions will be downloaded during next cycle.";
                LicenseMessage_4 = $"Once program is registered, all logs will be automatically downloaded {Environment.NewLine}each cycle.";
            }
            else if(activationState == ActivationState.LicenseIsCorrupted)
            {
                LicenseMessage_1 = null;
                LicenseMessage_2 = null;
                LicenseMessage_3 = $"If you have registered and you continue seeing this message,{Environment.NewLine}please contact us at support@vendor.example or 1-800-555-0100.";
                LicenseMessage_4 = null;
            }
            else
            {
                LicenseMessage_1 = null;
                LicenseMessage_2 = null;
                LicenseMessage_3 = null;
                LicenseMessage_4 = null;
            }
        }

        /// <summary>
        /// Trial shows the buy, register and download links and the download image.
        /// LicenseIsCorrupted shows the register and re-register links. License collapses
        /// everything.
        /// </summary>
        private void SetVisibility(ActivationState activationState)
        {
            if (activationState == ActivationState.Trial)
            {
                VisibleLicenseBayLink = Visibility.Visible;
                VisibleRegisterLink = Visibility.Visible;
                VisibleReRegisterLink = Visibility.Collapsed;
                VisibleDownloadRequest = Visibility.Visible;
                VisibleImageDownload = Visibility.Visible;
            }
            else if (activationState == ActivationState.LicenseIsCorrupted)
            {
                VisibleLicenseBayLink = Visibility.Collapsed;
                VisibleRegisterLink = Visibility.Visible;
                VisibleReRegisterLink = Visibility.Visible;
                VisibleDownloadRequest = Visibility.Collapsed;
                VisibleImageDownload = Visibility.Collapsed;
            }
            else
            {
                VisibleLicenseBayLink = Visibility.Collapsed;
                VisibleRegisterLink = Visibility.Collapsed;
                VisibleReRegisterLink = Visibility.Collapsed;
                VisibleDownloadRequest = Visibility.Collapsed;
                VisibleImageDownload = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only when the data service returns a non-null, non-empty list of error-log
        /// names. A null or empty list and a thrown exception all give false, and the exception
        /// case also shows an error dialog.
        /// </summary>
        private bool IsExistsErrorLog()
        {
            try
            {
                var namesErrorLog = _DataService.GetNamesErrorLog();
                if(namesErrorLog != null && namesErrorLog.Count != 0)
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
                _Logger.Error(MessegesApp.UnableRetrieveErrorLog);
                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableRetrieveErrorLog);
            }
            return false;
        }
        #endregion
    }
}
