/*
 * Collects a five-part license key from the registration screen, validates each part's length, and
 * activates the key through the licensing service. Typing or pasting fills the five section
 * properties, which are upper-cased and can split a pasted full key. The registration command
 * checks the fourth section locally, then asks the licensing service for an encoded application
 * id. It saves that id, adding or updating depending on the activation state last received over
 * the messenger. It then broadcasts the new state and navigates back to the tab view. The clear
 * and activation-state messages from other view models reset the fields or update that state.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using TimeClockServiceManager.Model;
using ApplicationId = TimeClockServiceManager.Model.ApplicationId;
using TimeClockServiceManager.Properties;
using TimeClockServiceManager.Services;

namespace TimeClockServiceManager.ViewModel
{
    public class RegisterViewModel : ViewModelBase, IDataErrorInfo
    {

        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        private readonly ILicensingService _LicensingService;

        // Is there an added appId in the database
        private ActivationState _ActivationState;
        /// <summary>
        /// Holds whatever the validation indexer produced on its most recent lookup, so it reflects
        /// only the last column that was asked about.
        /// </summary>
        private string _Error;

        #region Commands

        /// <summary>
        /// Characters per key section. A complete key is five sections joined by four dashes, so 4
        /// * 5 + 4 = 24 characters.
        /// </summary>
        private const int NUMBER_CHAR = 4;
        /// <summary>
        /// Created lazily on first access and then reused, so every binding shares one command
        /// instance and one CanExecute state.
        /// </summary>
        public RelayCommand RegistrationCommand
        {
            get
            {
                return _RegistrationCommand
                    ?? (_RegistrationCommand = new RelayCommand(async () =>
                    {
                        // Null sections interpolate as empty strings, so the dashes are always
                        // present even when fields are blank.
                        string key = $"{KeySection1}-{KeySection2}-{KeySection3}-{KeySection4}-{KeySection5}";

                        try
                        {
                            MessengerBusy.SetBusy(true);

                            // Only the fourth section goes through the local check. The remote
                            // activation is attempted only if that check passes.
                            if(_LicensingService.CheckKeyLocal(KeySection4))
                            {
                                // A null result is treated as a rejected key and leads to the
                                // unsuccessful-registration message, not to an exception.
                                var encodedAppId = await _LicensingService.ActivationKeyAsync(key);
                                if(encodedAppId != null)
                                {
                                    var appId = new ApplicationId
                                    {
                                        Key = key,
                                        ActivationCode = encodedAppId
                                    };
                                    // In Trial state no application id is stored yet, so a new row
                                    // is added. Any other state updates the existing one.
                                    if(_ActivationState == ActivationState.Trial)
                                        await _DataService.AddApplicationIdAsync(appId);
                                    else
                                        await _DataService.UpdateApplicationIdAsync(appId);
                                    _DialogService.ShowInformation(MessegesApp.TimeClockServiceTitle, MessegesApp.RegistrationCompletedSuccessfully);
                                    // The local state is set, and the state is broadcast so
                                    // ServiceViewModel can refresh its messages and link
                                    // visibility. The tab view is then requested through the
                                    // FirstWindow token.
                                    _ActivationState = ActivationState.License;
                                    Messenger.Default.Send(ActivationState.License, MessegesToken.ActivationState);
                                    Messenger.Default.Send(ViewModelNames.TabControl, MessegesToken.FirstWindow);
                                }
                                else
                                {
                                    _Logger.Info(MessegesApp.RegistrationCompletedInsuccessfull);
                                    _DialogService.ShowInformation(MessegesApp.TimeClockServiceTitle, MessegesApp.RegistrationCompletedInsuccessfull);
                                }
                            }
                            else
                            {
                                _Logger.Info(MessegesApp.InvalidLicenseKey);
                                _DialogService.ShowInformation(MessegesApp.TimeClockServiceTitle, MessegesApp.InvalidLicenseKey);
                            }
                        }
                        catch (Exception e)
                        {
                            _Logger.Error(MessegesApp.RegistrationError);
                            // SQL errors with State 1 get the same internet-connection message as
                            // non-SQL exceptions. Other SQL states point the user to the log.
                            if (e is System.Data.SqlClient.SqlException)
                            {
                                if ((e as System.Data.SqlClient.SqlException).State == 1)
                                {
                                    _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.InvalidLicenseKeyMakeConnectedInternet);
                                }
                                else
                                {
                                    _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.SomeErrorOccurredSeeLog);
                                }
                            }
                            else
                            {
                                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.InvalidLicenseKeyMakeConnectedInternet);
                            }
                        }
                        finally
                        {
                            // Runs on success, rejection and exception alike, so the busy
                            // indicator is always switched off.
                            MessengerBusy.SetBusy(false);
                        }
                    },
                    () =>
                    {
                        var key = $"{KeySection1}-{KeySection2}-{KeySection3}-{KeySection4}-{KeySection5}";
                        // Only length is checked here. For example, "ABCD-EFGH-IJKL-MNOP-QRST" is
                        // 24 and enables the command, while all-null sections give "----", length
                        // 4, and disable it.
                        return key.Length == ((NUMBER_CHAR * 5) + 4);
                    }));
            }
        }

        public RelayCommand BuyLicenseCommand
        {
            get
            {
                return _BuyLicenseCommand
                    ?? (_BuyLicenseCommand = new RelayCommand(() =>
                    {
                        // Hands the configured link to the shell, which opens it with the default
                        // handler.
                        Process.Start(Links.BuyLicense);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand
                    ?? (_CloseCommand = new RelayCommand(() =>
                    {
                        // Clears the sections before leaving, so a later visit starts with empty
                        // fields.
                        ClearSections();
                        Messenger.Default.Send(ViewModelNames.TabControl, MessegesToken.FirstWindow);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }
        #endregion

        #region Public members

        /// <summary>
        /// The first section also accepts a whole pasted key. Any value longer than four characters
        /// is routed to ParseKey instead of being stored.
        /// </summary>
        public string KeySection1
        {
            get { return _KeySection1; }
            set
            {
                // The comparison uses the raw incoming value before upper-casing, so typing "abcd"
                // over a stored "ABCD" still runs the setter and raises the change.
                if (_KeySection1 == value)
                    return;

                if (value?.Length > NUMBER_CHAR)
                {
                    // If the text is not five four-character parts, ParseKey assigns nothing and
                    // the field keeps its previous value.
                    ParseKey(value);
                }
                else
                {
                    _KeySection1 = value?.ToUpper();
                }

                // Raised even when a paste was rejected, so bindings re-read the unchanged stored
                // value.
                RaisePropertyChanged(() => KeySection1);
            }
        }

        public string KeySection2
        {
            get { return _KeySection2; }
            set
            {
                if (_KeySection2 == value)
                    return;

                _KeySection2 = value?.ToUpper();
                RaisePropertyChanged(() => KeySection2);
            }
        }

        public string KeySection3
        {
            get { return _KeySection3; }
            set
            {
                if (_KeySection3 == value)
                    return;

                _KeySection3 = value?.ToUpper();
                RaisePropertyChanged(() => KeySection3);
            }
        }

        public string KeySection4
        {
            get { return _KeySection4; }
            set
            {
                if (_KeySection4 == value)
                    return;

                _KeySection4 = value?.ToUpper();
                RaisePropertyChanged(() => KeySection4);
            }
        }

        public string KeySection5
        {
            get { return _KeySection5; }
            set
            {
                if (_KeySection5 == value)
                    return;

                _KeySection5 = value?.ToUpper();
                RaisePropertyChanged(() => KeySection5);

                // Only this section refreshes the registration command's CanExecute. Edits to the
                // other sections are picked up when the fifth one changes or when the command is
                // requeried.
                RegistrationCommand.RaiseCanExecuteChanged();
            }
        }

        public bool FocusablseSection2
        {
            get { return _FocusablseSection2; }
            set
            {
                if (_FocusablseSection2 == value)
                    return;

                _FocusablseSection2 = value;
                RaisePropertyChanged(() => FocusablseSection2);
            }
        }

        #endregion

        #region IDataErrorInfo Members

        public string Error
        {
            get
            {
                return _Error;
            }
        }

        /// <summary>
        /// Used by WPF validation for each bound section. An empty string means valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            { 
                string userTypeError = string.Empty;
                switch(columnName)
                {
                    case "KeySection1":
                        // A null section gives a null length, and a lifted comparison with null is
                        // false, so empty fields show no error. Only one to three characters does.
                        if (KeySection1?.Length < 4)
                            userTypeError = "Number of characters should be 4";
                        break;
                    case "KeySection2":
                        if (KeySection2?.Length < 4)
                            userTypeError = "Number of characters should be 4";
                        break;
                    case "KeySection3":
                        if (KeySection3?.Length < 4)
                            userTypeError = "Number of characters should be 4";
                        break;
                    case "KeySection4":
                        if (KeySection4?.Length < 4)
                            userTypeError = "Number of characters should be 4";
                        break;
                    case "KeySection5":
                        if (KeySection5?.Length < 4)
                            userTypeError = "Number of characters should be 4";
                        break;
                }

                // Stored so Error returns the result of this latest lookup.
                _Error = userTypeError;
                return userTypeError;
               
            }
        }
        #endregion

        private RelayCommand _RegistrationCommand;
        private RelayCommand _BuyLicenseCommand;
        private RelayCommand _CloseCommand;
        private string _KeySection1;
        private string _KeySection2;
        private string _KeySection3;
        private string _KeySection4;
        private string _KeySection5;
        private bool _FocusablseSection2;

        public RegisterViewModel(IDataService dataService,
            ILogger logger,
            IDialogService dialogService, 
            INavigationService navigationService,
            ILicensingService licenseService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _LicensingService = licenseService;

            // Lets other view models clear the entry fields by sending true on the
            // ClearRegistration token. False is ignored.
            Messenger.Default.Register<bool>(this, MessegesToken.ClearRegistration, isClear =>
            {
                if (isClear)
                {
                    ClearSections();
                }
            });

            // ServiceViewModel sends the current state after navigating here. The registration
            // command relies on this value to choose between adding and updating.
            Messenger.Default.Register<ActivationState>(this, MessegesToken.ActivationState, (act) =>
            {
                _ActivationState = act;
            });
        }

        #region Private methodes

        /// <summary>
        /// Splits a pasted full key on dashes and fills all five sections only if there are exactly
        /// five parts of four characters each.
        /// </summary>
        private void ParseKey(string key)
        {
            var sections = key.Split('-');
            // For example, "abcd-efgh-ijkl-mnop-qrst" passes with five parts of length 4, while
            // "abcd-efgh" or a part of length 5 is rejected and nothing is assigned.
            bool isCheck = sections.All(k => k.Length == NUMBER_CHAR);
            if (sections.Length == 5 && isCheck)
            {
                // Each assignment goes through its setter, so parts are upper-cased and raise
                // changes. The fourth-character part sent to KeySection1 is not longer than four,
                // so it is stored directly rather than parsed again. Setting KeySection5 last also
                // refreshes the registration command.
                KeySection1 = sections[0];
                KeySection2 = sections[1];
                KeySection3 = sections[2];
                KeySection4 = sections[3];
                KeySection5 = sections[4];
            }
        }

        private void ClearSections()
        {
            // Going through the setters raises change notifications, and clearing the fifth
            // section re-disables the registration command.
            KeySection1 = null;
            KeySection2 = null;
            KeySection3 = null;
            KeySection4 = null;
            KeySection5 = null;
        }

        /// <summary>
        /// Returns the five sections in key order, including any null entries.
        /// </summary>
        private System.Collections.Generic.List<string> GetSections()
        {
            var sections = new System.Collections.Generic.List<string>
            {
                KeySection1,
                KeySection2,
                KeySection3,
                KeySection4,
                KeySection5
            };

            return sections;
        }
        #endregion
    }
}
