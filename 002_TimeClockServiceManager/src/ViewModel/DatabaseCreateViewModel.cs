/*
 * Builds a SQL Server connection string from a server name and either Windows or SQL Server
 * authentication, tests it, and then creates or updates the database through IDataService. The
 * constructor fills the authentication list and pre-fills the fields from the connection string
 * the data service returns. Testing must come first: TestConnectionCommand stores
 * _ConnectionString and enables create/update only on success, and any edit to server,
 * authentication, user or password clears the result and disables it again. After a create or
 * update succeeds, or a true CreateDatabaseReview message arrives, Close is shown and enabled;
 * closing sends a message asking for the tab control view.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;
using System.ComponentModel;

namespace TimeClockServiceManager.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so bound fields can be flagged while the user types; VerifyFields
    /// runs similar checks again before a test is attempted.
    /// </summary>
    public class DatabaseCreateViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Private Attributes
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        private readonly ILicensingService _LicensingService;

        /// <summary>
        /// These display strings double as the authentication keys. GetAuthentications returns them
        /// in this order, so index 0 is Windows and index 1 is SQL Server, and every comparison in
        /// this class is against these exact strings.
        /// </summary>
        private const string WINDOWS_AUTHENTICATION = "Windows Authentication";
        private const string SQL_SERVER_AUTHENTICATION = "SQL Server Authentication";

        /// <summary>
        /// Assigned before the connection attempt is awaited, so it holds the string built by the
        /// latest test whatever that test's result was. CreateOrUpdateCommand reads it and does not
        /// rebuild it from the fields.
        /// </summary>
        private string _ConnectionString;
        private string _Error;
        /// <summary>
        /// Mirrors whether SQL Server authentication is selected. The indexer checks Password only
        /// while this is true.
        /// </summary>
        private bool _CheckPassword;
        private ActivationState _ActivationState;

        /// <summary>
        /// Visibility of grid view authentication.
        /// </summary>
        private Visibility _VisibilityOfAuthentification = Visibility.Collapsed;

        /// <summary>
        /// Visibility of button close.
        /// </summary>
        private Visibility _VisibilityClose = Visibility.Collapsed;

        #endregion

        #region Commands

        /// <summary>
        /// Command to test connection from database.
        /// </summary>
        private RelayCommand _TestConnectionCommand;
        public RelayCommand TestConnectionCommand
        {
            get
            {
                // Created on first access and then reused. Its canExecute always returns true, so
                // incomplete input still reaches the handler, where VerifyFields turns it away
                // with a warning dialog.
                return _TestConnectionCommand
                    ?? (_TestConnectionCommand = new RelayCommand(
                    async () =>
                    {
                        if (VerifyFields())
                        {
                            try
                            {
                                MessengerBusy.SetBusy(true);


                                // Create a new SqlConnectionStringBuilder and  
                                // initialize it with the input values. 
                                SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();

                                // VerifyFields has already required one of the two known options,
                                // so exactly one branch runs and DataSource is always set. The
                                // Windows branch sends no credentials and uses integrated security
                                // instead.
                                if (SelectedAuthentication == WINDOWS_AUTHENTICATION)
                                {
                                    connectionStringBuilder.DataSource = ServerName;
                                    connectionStringBuilder.IntegratedSecurity = true;
                                }
                                else if (SelectedAuthentication == SQL_SERVER_AUTHENTICATION)
                                {
                                    connectionStringBuilder.DataSource = ServerName;
                                    connectionStringBuilder.UserID = UserName;
                                    connectionStringBuilder.Password = Password;
                                }

                                // Kept in the field so that a later create or update uses exactly
                                // these settings. Editing a field afterwards does not rebuild the
                                // string, but it does disable create/update until the next
                                // successful test.
                                _ConnectionString = connectionStringBuilder.ConnectionString;
                                var isConnection = await _DataService.TestConnectionAsync(_ConnectionString);

                                // The boolean from the data service decides both the result text
                                // and whether create/update becomes enabled.
                                SetContentTestConnection(isConnection);
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from building the string or from the data service end
                                // up here. Both messages are logged, and the dialog adds the
                                // exception text to the generic message so the user sees the
                                // cause.
                                _Logger.Error(MessegesApp.ConnectionError);
                                _Logger.Error(ex.Message);
                                var msg = MessegesApp.ErrorCheckUpdatingDatabase + System.Environment.NewLine + ex.Message;
                                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, msg);
                            }
                            finally
                            {
                                MessengerBusy.SetBusy(false);
                            }

                        }
                        else
                        {
                            _DialogService.ShowWarning(MessegesApp.TimeClockServiceTitle, MessegesApp.FillOutAllFieldsCorrectly);
                        }
                    }
                    , () => true));
            }
        }


        /// <summary>
        /// Command to create or update database.
        /// </summary>
        private RelayCommand _CreateOrUpdateCommand;
        public RelayCommand CreateOrUpdateCommand
        {
            get
            {
                // Runs against _ConnectionString from the last test rather than against the
                // current field values.
                return _CreateOrUpdateCommand
                    ?? (_CreateOrUpdateCommand = new RelayCommand(
                    async () =>
                    {
                        MessengerBusy.SetBusy(true);
                        try
                        {
                            await _DataService.CreateOrUpdateDatabaseAsync(_ConnectionString);
                            ConnectionResult = MessegesApp.CreateOrUpdateDatabaseSuccessful;
                            // Reached only on success. Close is shown and enabled and
                            // create/update is disabled, so another run needs a new successful
                            // test.
                            SetContentCreateOrUpdate();
                            // Broadcasts true on the IsCreateDatabase token so that any registered
                            // listener learns the create or update finished.
                            Messenger.Default.Send(true, MessegesToken.IsCreateDatabase);
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error(MessegesApp.ConnectionError + System.Environment.NewLine + ex.Message);
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.SomeErrorOccurredSeeLog);
                        }
                        // The catch takes every Exception, so this line is reached on both success
                        // and failure and the busy state is always cleared.
                        MessengerBusy.SetBusy(false);

                    }
                    , () => true));
            }
        }

        /// <summary>
        /// Command to close this view.
        /// que comunica al viewModel que esta vista se cierra.
        /// </summary>
        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand
                    ?? (_CloseCommand = new RelayCommand(
                    () =>
                    {
                        // Asks whatever listens on the FirstWindow token to show the tab control
                        // view. It then clears the result text so the message is gone if this view
                        // is shown again.
                        Messenger.Default.Send<ViewModelNames>(ViewModelNames.TabControl, MessegesToken.FirstWindow);
                        ConnectionResult = "";
                    }
                    , () => true));
            }
        }

        #endregion

        #region Public Attributes

        /// <summary>
        /// Server name.
        /// </summary>
        private string _ServerName;
        public string ServerName
        {
            get
            {
                return _ServerName;
            }
            set
            {
                if (_ServerName == value)
                {
                    return;
                }

                _ServerName = value;
                // A new server name makes the last test stale: the result text is cleared and
                // create/update is disabled before the change is raised.
                SetContentChangingConnectionString();
                RaisePropertyChanged(() => ServerName);
            }
        }

        /// <summary>
        /// Authentications list.
        /// </summary>
        private ObservableCollection<string> _Authentications;
        /// <summary>
        /// Filled once by Initialize from GetAuthentications; SelectedAuthentication is expected to
        /// hold one of its entries.
        /// </summary>
        public ObservableCollection<string> Authentications
        {
            get
            {
                return _Authentications;
            }
            set
            {
                if (_Authentications == value)
                {
                    return;
                }

                _Authentications = value;
                RaisePropertyChanged(() => Authentications);
            }
        }

        /// <summary>
        /// Selected authentication.
        /// </summary>
        private string _SelectedAuthentication;
        public string SelectedAuthentication
        {
            get
            {
                return _SelectedAuthentication;
            }
            set
            {
                if (_SelectedAuthentication == value)
                {
                    return;
                }

                // Order matters. Visibility of the credential grid follows the choice, the stale
                // test result is reset, and _CheckPassword is updated before the change is raised,
                // so any validation that runs in response already sees the new mode.
                _SelectedAuthentication = value;
                SetVisibility(_SelectedAuthentication);
                SetContentChangingConnectionString();
                _CheckPassword = (_SelectedAuthentication == SQL_SERVER_AUTHENTICATION) ? true : false;
                RaisePropertyChanged(() => SelectedAuthentication);
            }
        }

        /// <summary>
        /// User name to sql server.
        /// </summary>
        private string _UserName;
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (_UserName == value)
                {
                    return;
                }

                _UserName = value;
                // Like ServerName, a change here resets the test result and disables
                // create/update.
                SetContentChangingConnectionString();
                RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        /// Password to sql server.
        /// </summary>
        private string _Password;
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (_Password == value)
                {
                    return;
                }

                _Password = value;
                // Changing the password also invalidates a previous successful test.
                SetContentChangingConnectionString();
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// Information on the following process.
        /// </summary>
        private string _Information;
        public string Information
        {
            get
            {
                return _Information;
            }
            set
            {
                if (_Information == value)
                {
                    return;
                }

                _Information = value;
                RaisePropertyChanged(() => Information);
            }
        }

        /// <summary>
        /// Result of connection process.
        /// </summary>
        private string _ConnectionResult;
        public string ConnectionResult
        {
            get
            {
                return _ConnectionResult;
            }
            set
            {
                if (_ConnectionResult == value)
                {
                    return;
                }

                _ConnectionResult = value;
                RaisePropertyChanged(() => ConnectionResult);
            }
        }

        /// <summary>
        /// Visibility of grid view authentication.
        /// </summary>
        public Visibility VisibilityOfAuthentification
        {
            get
            {
                return _VisibilityOfAuthentification;
            }
            set
            {
                if (_VisibilityOfAuthentification == value)
                {
                    return;
                }

                _VisibilityOfAuthentification = value;
                RaisePropertyChanged(() => VisibilityOfAuthentification);
            }
        }

        /// <summary>
        /// Is enabled create /update button.
        /// </summary>
        private bool _IsEnabledCreateUpdate;
        /// <summary>
        /// Turned on only by a successful test; turned off by any field edit, a failed test, or a
        /// finished create or update.
        /// </summary>
        public bool IsEnabledCreateUpdate
        {
            get
            {
                return _IsEnabledCreateUpdate;
            }
            set
            {
                if (_IsEnabledCreateUpdate == value)
                {
                    return;
                }

                _IsEnabledCreateUpdate = value;
                RaisePropertyChanged(() => IsEnabledCreateUpdate);
            }
        }

        /// <summary>
        /// Is enabled Close button.
        /// </summary>
        private bool _IsEnableClose;
        public bool IsEnableClose
        {
            get
            {
                return _IsEnableClose;
            }
            set
            {
                if (_IsEnableClose == value)
                {
                    return;
                }
                _IsEnableClose = value;
                RaisePropertyChanged(() => IsEnableClose);
            }
        }

        /// <summary>
        /// Validation of filters entered by the user.
        /// </summary>
        public string Error
        {
            get
            {
                return _Error;
            }
        }

        /// <summary>
        /// Validation of fields entered by the user.
        /// </summary>
        /// <param name="columnName">bind name of the property that is being validated</param>
        /// <returns>error</returns>
        public string this[string columnName]
        {
            get
            {
                string error = null;
                switch (columnName)
                {
                    case "ServerName":
                        // Null or empty text fails. Whitespace-only text passes here, and
                        // VerifyFields also accepts it.
                        if (ServerName == null || ServerName.Length < 1)
                        {
                            error = "Invalid Server Name";
                        }
                        break;

                    case "UserName":
                        // A user name is required only under SQL Server authentication. With
                        // Windows authentication the field still holds "sa" from Initialize but is
                        // neither checked nor used.
                        if (SelectedAuthentication == SQL_SERVER_AUTHENTICATION && (UserName == null || UserName.Length < 1))
                        {
                            error = "Invalid User Name";
                        }
                        break;

                    case "Password":
                        // Uses the cached flag rather than comparing SelectedAuthentication, so
                        // both checks depend on the setter having kept _CheckPassword current.
                        if (_CheckPassword)
                        {
                            if (Password == null || Password.Length < 1)
                            {
                                error = "Invalid Password";
                            }
                        }
                        break;
                }
                // Keeps only the outcome for the most recently checked column. Error therefore
                // reflects the field validated last, not the form as a whole.
                _Error = error;
                return error;
            }
        }

        /// <summary>
        /// Visibility of button Create or Update.
        /// </summary>
        public Visibility VisibilityCreateOrUpdate
        {
            get
            {
                // The backing field has no initializer, so this starts as Visibility.Visible, the
                // enum's zero value, and nothing in this class assigns it afterwards.
                return _VisibilityCreateOrUpdate;
            }
            set
            {
                if (_VisibilityCreateOrUpdate == value)
                {
                    return;
                }

                _VisibilityCreateOrUpdate = value;
                RaisePropertyChanged(() => VisibilityCreateOrUpdate);
            }
        }

        /// <summary>
        /// Visibility of button Close.
        /// </summary>
        public Visibility VisibilityClose
        {
            get
            {
                return _VisibilityClose;
            }
            set
            {
                if (_VisibilityClose == value)
                {
                    return;
                }

                _VisibilityClose = value;
                RaisePropertyChanged(() => VisibilityClose);
            }
        }

        /// <summary>
        /// Visibility of button Create or Update.
        /// </summary>
        private Visibility _VisibilityCreateOrUpdate;


        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataService">Service for database query.</param>
        /// <param name="dialogService">Service for modal dialogs.</param>
        /// <param name="navigationService">Navigation Service Of Windows.</param>
        /// <param name="logger">Logging Service.</param>
        public DatabaseCreateViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, ILogger logger, ILicensingService licensingService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _LicensingService = licensingService;
            // Initialize works through the public setters, so their side effects (result reset,
            // grid visibility, _CheckPassword) already take place during construction.
            Initialize();

            // A true value on CreateDatabaseReview is handled like a finished create or update:
            // Close becomes available and create/update is disabled. A false value is ignored.
            Messenger.Default.Register<bool>(this, MessegesToken.CreateDatabaseReview,
                  act =>
                  {
                      if (act)
                      {
                          SetContentCreateOrUpdate();
                      }
                  });
        }

        /// <summary>
        /// Configure content for test Connection process.
        /// </summary>
        /// <param name="isConnection">Is connection successful.</param>
        private void SetContentTestConnection(bool isConnection)
        {
            if (isConnection)
            {
                ConnectionResult = "Connection sucessful!";
                IsEnabledCreateUpdate = true;
            }
            else
            {
                ConnectionResult = "Connection failed!";
                IsEnabledCreateUpdate = false;
            }
        }

        /// <summary>
        /// Configure content for changing connection string process.
        /// </summary>
        private void SetContentChangingConnectionString()
        {
            // Called from every connection-related setter, including the ones Initialize triggers.
            ConnectionResult = "";
            IsEnabledCreateUpdate = false;
        }

        /// <summary>
        /// Configure content for Create or Update database.
        /// </summary>
        private void SetContentCreateOrUpdate()
        {
            // Only these calls turn Close on; nothing in this class hides or disables it again.
            VisibilityClose = Visibility.Visible;
            IsEnableClose = true;
            IsEnabledCreateUpdate = false;
        }

        /// <summary>
        /// Initialize authentications and SeverName.
        /// </summary>
        private void Initialize()
        {
            // Must be filled first, because the end of this method indexes into the list by
            // position.
            Authentications = new ObservableCollection<string>(GetAuthentications());
            // A null result leaves the default local SQLEXPRESS server and Windows authentication.
            // Otherwise the server name and authentication mode are read from the parts of the
            // string.
            var strConnection = _DataService.WriteConnectionString();
            // Starts as true, so a string with no Integrated Security part selects Windows
            // authentication.
            bool isWindowsAuthentification = true;
            // Set before the server name, so the user field is already filled in even when Windows
            // authentication ends up selected.
            UserName = "sa";
            if (strConnection == null)
            {
                ServerName = "(local)\\SQLEXPRESS";
            }
            else
            {
                // Each part is split on '=', and a part whose value itself contains '=' gives more
                // than two pieces and is skipped. Example: "Data Source=.;Integrated
                // Security=False" gives ServerName "(local)" and SQL Server authentication. Key
                // matching is case-sensitive.
                string[] subStrs = strConnection.Split(';');

                foreach (var subStr in subStrs)
                {
                    var splits = subStr.Split('=');
                    if (subStr.Contains("Data Source") && splits != null && splits.Length == 2)
                    {
                        // A lone "." is shown as "(local)". Any other value, such as
                        // "srv\SQLEXPRESS", is kept as it is.
                        ServerName = splits[1] == "." ? "(local)" : splits[1];
                    }
                    if (subStr.Contains("Integrated Security") && splits.Length == 2)
                    {
                        // bool.TryParse accepts only "true" or "false" (case-insensitive). Any
                        // other value, such as "SSPI", makes it fail, and a failed parse sets the
                        // flag to false, which selects SQL Server authentication.
                        bool.TryParse(splits[1], out isWindowsAuthentification);
                    }
                }
            }
           
            if (isWindowsAuthentification)
            {
                // _SelectedAuthentication starts as null, so this assignment always runs the
                // setter, which sets the grid visibility and _CheckPassword.
                SelectedAuthentication = Authentications[0];
            }
            else
            {
                SelectedAuthentication = Authentications[1];
            }
        }

        /// <summary>
        /// Provide the visibility of the grid of authentication
        /// </summary>
        /// <param name="selectedAuthentication">Selected authentication</param>
        private void SetVisibility(string selectedAuthentication)
        {
            // The user and password grid is collapsed for every value except SQL Server
            // authentication, including null.
            VisibilityOfAuthentification = selectedAuthentication == SQL_SERVER_AUTHENTICATION ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Verify that the fields are fill correctly.
        /// </summary>
        /// <returns>Result of process.</returns>
        private bool VerifyFields()
        {
            // Example: server "db01" with SQL Server authentication, user "sa" and password " "
            // fails because the password is only whitespace. The same server with Windows
            // authentication passes whatever the user and password hold.
            return !String.IsNullOrEmpty(ServerName)
                && ServerName.Length > 0
                && (SelectedAuthentication == WINDOWS_AUTHENTICATION || (SelectedAuthentication == SQL_SERVER_AUTHENTICATION && !String.IsNullOrWhiteSpace(UserName) && !String.IsNullOrWhiteSpace(Password)));
        }

        /// <summary>
        /// Get and configure the authentications list.
        /// </summary>
        /// <returns>Aithentications list.</returns>
        private List<string> GetAuthentications()
        {
            // Initialize relies on this order: index 0 must be Windows and index 1 SQL Server.
            return new List<string> { WINDOWS_AUTHENTICATION, SQL_SERVER_AUTHENTICATION };
        }
    }
}
