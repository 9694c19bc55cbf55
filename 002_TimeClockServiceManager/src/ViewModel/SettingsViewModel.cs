using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System.ComponentModel;
using System.ServiceProcess;
using WinserviceLauncher;

using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;

namespace TimeClockServiceManager.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so the view can flag an empty SynchronizeTime or DownloadInterval;
    /// every other column is reported as valid.
    /// </summary>
    public class SettingsViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Fild

        private readonly IDataService _DataService;

        private readonly ILogger _Logger;

        private readonly IDialogService _DialogService;

        private readonly INavigationService _NavigationService;

        /// <summary>
        /// Holds the latest ActivationState sent on the ActivationState token; it is written only
        /// by the messenger handler registered in the constructor.
        /// </summary>
        private ActivationState _ActivationState;
        /// <summary>
        /// Controls the Windows service: its status decides whether a restart is offered after a
        /// save, and RestartAsync performs the restart.
        /// </summary>
        private readonly ILauncher _Launcher;

        #endregion

        #region Properties

        #region Public

        #region Command

        private RelayCommand _CancelCommand;
        /// <summary>
        /// Discards edits by writing the snapshot back through the public setters, so each restored
        /// property notifies the view; the command is enabled only while some value differs from
        /// the snapshot.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand
                 ?? (_CancelCommand = new RelayCommand(
                       () =>
                       {
                           ResetInitializeValues();
                           RaiseCoomandCanExecute();
                       },
                       () => IsEnabledButton()
                       ));
            }
        }

        private RelayCommand _SaveCommand;
        /// <summary>
        /// Created lazily on first read; its CanExecute also requires a synchronization time,
        /// because SaveSynchronizationTime reads SynchronizeTime.Value.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return _SaveCommand
                    ?? (_SaveCommand = new RelayCommand(
                                          async () =>
                                          {
                                              try
                                              {
                                                  MessengerBusy.SetBusy(true);

                                                  // The two saves run one after the other, and both
                                                  // are attempted even when the first fails, because
                                                  // each catches its own exceptions and returns false
                                                  // instead of throwing.
                                                  var isSavedSynchronizationTime = await SaveSynchronizationTime();
                                                  var isSavedDownloadInterval = await SaveDownloadInterval();

                                                  // The snapshot is taken only when both saves
                                                  // succeeded; after a failure Save and Cancel stay
                                                  // enabled and the tabs stay locked.
                                                  if (isSavedSynchronizationTime && isSavedDownloadInterval)
                                                      CopyInitializeValues();
                                              }
                                              finally
                                              {
                                                  // Whatever happened in the saves, the busy indicator
                                                  // is cleared here. Re-querying CanExecute against a
                                                  // fresh snapshot then disables Save and Cancel and
                                                  // unlocks the tabs and menu after a successful save.
                                                  MessengerBusy.SetBusy(false);
                                                  RaiseCoomandCanExecute();
                                              }

                                              try
                                              {
                                                  // The restart is offered only when the service
                                                  // reports Running, and it is asked even after a
                                                  // failed save, because this block does not look at
                                                  // the save results.
                                                  if (IsCanReStartService())
                                                  {
                                                      var result = _DialogService.ShowConfirmation(MessegesApp.TimeClockServiceTitle,
                                                                                              MessegesApp.ServiceMustBeRestarted);
                                                      if (result)
                                                      {
                                                          // Awaited so that a launcher failure ends in the
                                                          // catch below, where it is logged and shown to the
                                                          // user.
                                                          await _Launcher.RestartAsync(5);
                                                      }
                                                  }
                                              }
                                              catch (Exception ex)
                                              {
                                                  _Logger.Error($"{ex.Message}; Source: {ex.Source}");
                                                  _DialogService
                                                      .ShowError(MessegesApp.TimeClockServiceTitle,
                                                      ex.Message);
                                              }


                                          },
                                          () => (IsEnabledButton() && SynchronizeTime.HasValue)
                                          ));
            }
        }

        /// <summary>
        /// True only for ServiceControllerStatus.Running; stopped, paused and pending states all
        /// return false.
        /// </summary>
        private bool IsCanReStartService()
        {
            return _Launcher.GetStatus() == ServiceControllerStatus.Running ? true : false;
        }

        /// <summary>
        /// Turns the seven day flags into their code constants in Monday-to-Sunday order and sends
        /// them, with the time and source, in one SynchronizationData. For example, Monday and
        /// Friday checked gives {MO, FR}. Any exception, including one from a null SynchronizeTime,
        /// is logged, shown and returned as false.
        /// </summary>
        private async Task<bool> SaveSynchronizationTime()
        {
            try
            {
                List<string> listDayOfWeek = new List<string>();
                if (IsMonday)
                { listDayOfWeek.Add(VariablesConst.MO); }

                if (IsTuesday)
                { listDayOfWeek.Add(VariablesConst.TU); }

                if (IsWednsday)
                { listDayOfWeek.Add(VariablesConst.WE); }

                if (IsThersday)
                { listDayOfWeek.Add(VariablesConst.TH); }

                if (IsFriday)
                { listDayOfWeek.Add(VariablesConst.FR); }

                if (IsSaturday)
                { listDayOfWeek.Add(VariablesConst.SA); }

                if (IsSunday)
                { listDayOfWeek.Add(VariablesConst.SU); }

                var item = new SynchronizationData();
                item.SynchronizeTimeAt = SynchronizeTime.Value;
                // Only IsCheckedDbServer decides the source: when it is false the local server is
                // written, whatever IsCheckedLocalServer holds, so both flags false still saves
                // LocalServer.
                item.SynchronizeTimeWith = IsCheckedDbServer ? VariablesConst.DatabaseServer : VariablesConst.LocalServer;
                item.SynchronizationDayOfWeek = listDayOfWeek.ToArray();

                await _DataService.UpdateSynchronizationDataAsync(item);
                return true;
            }
            catch (Exception)
            {
                _Logger.Error(MessegesApp.ErrorOccuredSaveSynchronizationTime);
                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.ErrorOccuredSaveSynchronizationTime);
                return false;
            }
        }

        /// <summary>
        /// A null DownloadInterval makes Value throw, which ends in the catch and returns false
        /// just like a failed database write.
        /// </summary>
        private async Task<bool> SaveDownloadInterval()
        {
            try
            {
                await _DataService.UpdateSettingsDownloadIntervalAsync(DownloadInterval.Value);
                return true;
            }
            catch (Exception)
            {
                _Logger.Error(MessegesApp.UnableSaveDownloadIntervalDatabase);
                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableSaveDownloadIntervalDatabase);
                return false;
            }
        }
        #endregion Command

        #region Synchronize time

        private bool _IsCheckedLocalServerInitialize;
        private bool _IsCheckedLocalServer;
        public bool IsCheckedLocalServer
        {
            get { return _IsCheckedLocalServer; }
            // Setters ignore an assignment of the current value, so writing the same value raises
            // neither a notification nor a CanExecute re-query.
            set
            {
                if (_IsCheckedLocalServer == value)
                { return; }
                _IsCheckedLocalServer = value;
                RaisePropertyChanged(() => IsCheckedLocalServer);
                RaiseCoomandCanExecute();
            }
        }
        private bool _IsCheckedDbServerInitialize;
        private bool _IsCheckedDbServer;
        public bool IsCheckedDbServer
        {
            get { return _IsCheckedDbServer; }
            set
            {
                if (_IsCheckedDbServer == value)
                { return; }
                _IsCheckedDbServer = value;
                RaisePropertyChanged(() => IsCheckedDbServer);
                RaiseCoomandCanExecute();
            }
        }


        private TimeSpan? _SynchronizeTimeInitial;
        private TimeSpan? _SynchronizeTime;
        /// <summary>
        /// Null is a valid state here: the indexer reports it as "Invalid time", and SaveCommand
        /// stays disabled while it is null.
        /// </summary>
        public TimeSpan? SynchronizeTime
        {
            get { return _SynchronizeTime; }
            set
            {
                if (_SynchronizeTime == value)
                { return; }
                _SynchronizeTime = value;
                RaisePropertyChanged(() => SynchronizeTime);
                RaiseCoomandCanExecute();
            }
        }

        private bool _IsMondayInitialize;
        private bool _IsMonday;
        public bool IsMonday
        {
            get { return _IsMonday; }
            set
            {
                if (_IsMonday == value)
                { return; }
                _IsMonday = value;
                RaisePropertyChanged(() => IsMonday);
                RaiseCoomandCanExecute();
            }
        }

        private bool _IsTuesdayInitialize;
        private bool _IsTuesday;
        public bool IsTuesday
        {
            get { return _IsTuesday; }
            set
            {
                if (_IsTuesday == value)
                { return; }
                _IsTuesday = value;
                RaisePropertyChanged(() => IsTuesday);
                RaiseCoomandCanExecute();
            }
        }

        private bool _IsWednsdayInitialize;
        private bool _IsWednsday;
        public bool IsWednsday
        {
            get { return _IsWednsday; }
            set
            {
                if (_IsWednsday == value)
                { return; }
                _IsWednsday = value;
                RaisePropertyChanged(() => IsWednsday);
                RaiseCoomandCanExecute();
            }
        }

        private bool _IsThersdayInitialize;
        private bool _IsThersday;
        public bool IsThersday
        {
            get { return _IsThersday; }
            set
            {
                if (_IsThersday == value)
                { return; }
                _IsThersday = value;
                RaisePropertyChanged(() => IsThersday);
                RaiseCoomandCanExecute();
            }
        }

        private bool _IsFridayInitialize;
        private bool _IsFriday;
        public bool IsFriday
        {
            get { return _IsFriday; }
            set
            {
                if (_IsFriday == value)
                { return; }
                _IsFriday = value;
                RaisePropertyChanged(() => IsFriday);
                RaiseCoomandCanExecute();
            }
        }

        private bool _IsSaturdayInitialize;
        private bool _IsSaturday;
        public bool IsSaturday
        {
            get { return _IsSaturday; }
            set
            {
                if (_IsSaturday == value)
                { return; }
                _IsSaturday = value;
                RaisePropertyChanged(() => IsSaturday);
                RaiseCoomandCanExecute();
            }
        }

        private bool _IsSundayInitialize;
        private bool _IsSunday;
        public bool IsSunday
        {
            get { return _IsSunday; }
            set
            {
                if (_IsSunday == value)
                { return; }
                _IsSunday = value;
                RaisePropertyChanged(() => IsSunday);
                RaiseCoomandCanExecute();
            }
        }

        private TimeSpan? _DownloadIntervalInitial;
        private TimeSpan? _DownloadInterval;
        /// <summary>
        /// Persisted by SaveDownloadInterval; it may be null, which the indexer reports as an
        /// invalid interval.
        /// </summary>
        public TimeSpan? DownloadInterval
        {
            get { return _DownloadInterval; }
            set
            {
                if (_DownloadInterval == value)
                { return; }
                _DownloadInterval = value;
                RaisePropertyChanged(() => DownloadInterval);
                RaiseCoomandCanExecute();
            }
        }
        #endregion

        /// <summary>
        /// Set as a side effect of the indexer, so it holds the result for the column checked most
        /// recently, not for the whole object; it is null when that column was valid or was neither
        /// of the two checked names.
        /// </summary>
        private string _Error;
        public string Error
        {
            get { return _Error; }
        }
        public string this[string columnName]
        {
            get
            {
                // The local hides the property name. For example, asking for "SynchronizeTime"
                // while it is null returns "Invalid time", and asking next for any other column
                // resets _Error to null.
                string Error = null;
                switch (columnName)
                {
                    case ("SynchronizeTime"):
                        if (SynchronizeTime == null)
                            Error = "Invalid time";
                        break;
                    case ("DownloadInterval"):
                        if (DownloadInterval == null)
                            Error = "Invalid interval";
                        break;
                }
                _Error = Error;
                return Error;
            }
        }

        #endregion

        #endregion Properties

        #region Methods

        /// <summary>
        /// LoadData is async void, so the constructor goes on after LoadData's first await while
        /// loading continues; the ActivationState subscription may therefore be registered before
        /// the data has arrived.
        /// </summary>
        public SettingsViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, ILogger logger, ILauncher launcher)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;
            _Launcher = launcher;

            LoadData();

            Messenger.Default.Register<ActivationState>(this, MessegesToken.ActivationState, act =>
            {
                _ActivationState = act;
            });

        }
        #region Private

        /// <summary>
        /// Called after a load and after a fully successful save; from then on IsEnabledButton sees
        /// no difference until the user edits again.
        /// </summary>
        private void CopyInitializeValues()
        {
            _IsCheckedDbServerInitialize = IsCheckedDbServer;
            _IsCheckedLocalServerInitialize = IsCheckedLocalServer;

            _SynchronizeTimeInitial = SynchronizeTime;

            _IsMondayInitialize = IsMonday;
            _IsTuesdayInitialize = IsTuesday;
            _IsWednsdayInitialize = IsWednsday;
            _IsThersdayInitialize = IsThersday;
            _IsFridayInitialize = IsFriday;
            _IsSaturdayInitialize = IsSaturday;
            _IsSundayInitialize = IsSunday;
            _DownloadIntervalInitial = DownloadInterval;
        }
        /// <summary>
        /// Goes through the setters, so only properties that differ from the snapshot notify the
        /// view and re-query both commands; equal values are skipped by the setters.
        /// </summary>
        private void ResetInitializeValues()
        {
            IsCheckedDbServer = _IsCheckedDbServerInitialize;
            IsCheckedLocalServer = _IsCheckedLocalServerInitialize;

            SynchronizeTime = _SynchronizeTimeInitial;

            IsMonday = _IsMondayInitialize;
            IsTuesday = _IsTuesdayInitialize;
            IsWednsday = _IsWednsdayInitialize;
            IsThersday = _IsThersdayInitialize;
            IsFriday = _IsFridayInitialize;
            IsSaturday = _IsSaturdayInitialize;
            IsSunday = _IsSundayInitialize;

            DownloadInterval = _DownloadIntervalInitial;
        }

        /// <summary>
        /// Returns true when at least one of the eleven values differs from its snapshot; nullable
        /// TimeSpans compare by value, and null equals null. It also broadcasts the inverse on the
        /// TabsEnable and MenuEnable tokens, so each CanExecute query locks or unlocks the tabs and
        /// menu. For example, checking Monday when the snapshot has it false gives res true, sends
        /// false and enables Save and Cancel.
        /// </summary>
        private bool IsEnabledButton()
        {
            var res = !(
            IsCheckedDbServer == _IsCheckedDbServerInitialize
            && IsCheckedLocalServer == _IsCheckedLocalServerInitialize
            && SynchronizeTime == _SynchronizeTimeInitial
            && IsMonday == _IsMondayInitialize
            && IsTuesday == _IsTuesdayInitialize
            && IsWednsday == _IsWednsdayInitialize
            && IsThersday == _IsThersdayInitialize
            && IsFriday == _IsFridayInitialize
            && IsSaturday == _IsSaturdayInitialize
            && IsSunday == _IsSundayInitialize
            && DownloadInterval == _DownloadIntervalInitial
            );

            Messenger.Default.Send(!res, MessegesToken.TabsEnable);
            Messenger.Default.Send(!res, MessegesToken.MenuEnable);

            return res;
        }

        /// <summary>
        /// Prompts bound controls to call CanExecute again; that runs IsEnabledButton, which
        /// re-sends the tab and menu messages.
        /// </summary>
        private void RaiseCoomandCanExecute()
        {
            SaveCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// As an async void method, it has no task for the caller to observe. Each of the two loads
        /// has its own catch, so a failed interval read still lets the synchronization data load,
        /// and the reverse. The snapshot is taken even after a failure, so whatever values were set
        /// become the baseline.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                MessengerBusy.SetBusy(true);

                try
                {
                    var res = await _DataService.GetSettingsDownloadIntervalAsync();
                    DownloadInterval = res;
                }
                catch (Exception)
                {
                    _Logger.Error(MessegesApp.UnableRetrieveInterval);
                    _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableRetrieveInterval);
                }

                try
                {
                    var res = await _DataService.GetSynchronizationDataAsync();
                    SynchronizeTime = res.SynchronizeTimeAt;

                    // The two source flags use a case-sensitive comparison, so at most one becomes
                    // true, and a stored value matching neither constant leaves both false.
                    IsCheckedDbServer = (res.SynchronizeTimeWith == VariablesConst.DatabaseServer);
                    IsCheckedLocalServer = (res.SynchronizeTimeWith == VariablesConst.LocalServer);
                    // Day codes are matched ignoring letter case. A null day array throws into the
                    // catch and leaves the assignments made before it in place.
                    IsMonday = (res.SynchronizationDayOfWeek
                                .Any(x => x.Equals(VariablesConst.MO, StringComparison.InvariantCultureIgnoreCase)));
                    IsTuesday = (res.SynchronizationDayOfWeek
                                .Any(x => x.Equals(VariablesConst.TU, StringComparison.InvariantCultureIgnoreCase)));
                    IsWednsday = (res.SynchronizationDayOfWeek
                                    .Any(x => x.Equals(VariablesConst.WE, StringComparison.InvariantCultureIgnoreCase)));
                    IsThersday = (res.SynchronizationDayOfWeek
                                    .Any(x => x.Equals(VariablesConst.TH, StringComparison.InvariantCultureIgnoreCase)));
                    IsFriday = (res.SynchronizationDayOfWeek
                                    .Any(x => x.Equals(VariablesConst.FR, StringComparison.InvariantCultureIgnoreCase)));
                    IsSaturday = (res.SynchronizationDayOfWeek
                                    .Any(x => x.Equals(VariablesConst.SA, StringComparison.InvariantCultureIgnoreCase)));
                    IsSunday = (res.SynchronizationDayOfWeek
                                    .Any(x => x.Equals(VariablesConst.SU, StringComparison.InvariantCultureIgnoreCase)));
                }
                catch (Exception)
                {
                    _Logger.Error(MessegesApp.UnableRetrieveSynchronizationTime);
                    _DialogService
                        .ShowError(MessegesApp.TimeClockServiceTitle,
                                    MessegesApp.UnableRetrieveSynchronizationTime);
                }

                // Taken after loading so the loaded values count as unchanged and Save and Cancel
                // start disabled; CanExecute is asked again against the new snapshot, which also
                // unlocks the tabs and menu.
                CopyInitializeValues();
                RaiseCoomandCanExecute();
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }
        #endregion

        #endregion Methods
    }
}
