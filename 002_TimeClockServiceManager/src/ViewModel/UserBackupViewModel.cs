/*
 * Backs a screen that lists stored user backups. The user picks a backup date, loads the backups
 * for it, ticks rows, and exports or deletes the ticked ones. The constructor runs LoadData, which
 * fills BackupDates with an "All Latest" entry first and picks a selection. LoadCommand then uses
 * SelectedBackupDate to fetch either each user's latest backup or that date's backups.
 * FilteredColumnsCommand records the rows the grid currently shows, and GetSelectedBackups narrows
 * ticked rows to those for both export and delete. Each long operation brackets its work with
 * MessengerBusy.SetBusy(true) and a SetBusy(false) in finally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using TimeClockServiceManager.Model;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using TimeClockServiceManager.CSV;
using TimeClockServiceManager.Services;
using WinserviceLauncher;

namespace TimeClockServiceManager.ViewModel
{
    public class UserBackupViewModel : ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        /// <summary>
        /// Overwritten whenever an ActivationState message arrives on the ActivationState token
        /// registered in the constructor.
        /// </summary>
        private ActivationState _ActivationState;
        private readonly ILauncher _Launcher;
        private CsvWorker _CsvWorker;
        /// <summary>
        /// Stays null until the grid first reports its filtered rows. After that,
        /// GetSelectedBackups keeps only selected rows that are also in it.
        /// </summary>
        private IEnumerable<UserBackup> _FilteredColumns;
        /// <summary>
        /// Display text of the entry with a null Date that LoadData places first. LoadCommand
        /// recognizes that entry by both the null Date and this text.
        /// </summary>
        private const string _AllLatest = "All Latest";

        private RelayCommand _RefreshDatesCommand;
        public RelayCommand RefreshDatesCommand
        {
            get
            {
                // Reloads only the date list, keeping the current date selected when it still
                // exists. It does not reload the backups themselves.
                return _RefreshDatesCommand
                  ?? (_RefreshDatesCommand = new RelayCommand(() => LoadData(), () => true));
            }
        }

        private RelayCommand _LoadCommand;
        public RelayCommand LoadCommand
        {
            get
            {
                // Each command is built on first access and cached in its backing field, so every
                // binding gets the same instance.
                return _LoadCommand
                  ?? (_LoadCommand = new RelayCommand(async () =>
                  {
                      MessengerBusy.SetBusy(true);
                      try
                      {
                          // The "All Latest" entry goes to the all-users query. Any other entry is
                          // fetched by its Date value.
                          if (SelectedBackupDate.Date == null && SelectedBackupDate.Display == _AllLatest)
                              UserBackups = new ObservableCollection<UserBackup>(await _DataService.GetLatestBackupsAllUsersAsync());
                          else
                              UserBackups = new ObservableCollection<UserBackup>(await _DataService.GetUserBackupsAsync(SelectedBackupDate.Date.Value));

                          // Export and Delete can execute only when UserBackups has rows, so they
                          // must be re-evaluated after the collection is replaced.
                          RaiseCommandCanExecute();
                          // IsEnabledMenuItem is computed, so its change must be raised by hand
                          // whenever UserBackups changes.
                          RaisePropertyChanged(() => IsEnabledMenuItem);
                      }
                      catch (Exception)
                      {
                          _Logger.Error(MessegesApp.UnableRetrieveUserBackups);
                          _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableRetrieveUserBackups);
                      }
                      finally
                      {
                          MessengerBusy.SetBusy(false);
                      }

                  },
                  () => true));
            }
        }

        private RelayCommand _SelectAllBackupsCommand;
        public RelayCommand SelectAllBackupsCommand
        {
            get
            {
                return _SelectAllBackupsCommand
                  ?? (_SelectAllBackupsCommand = new RelayCommand(() =>
                  {
                      // Ticks every loaded row, including rows hidden by the grid filter.
                      // GetSelectedBackups later drops the hidden ones.
                      foreach (var ub in UserBackups)
                          ub.Select = true;
                  },
                  () => true));
            }
        }

        private RelayCommand _UnselectAllBackupsCommand;
        public RelayCommand UnselectAllBackupsCommand
        {
            get
            {
                return _UnselectAllBackupsCommand
                  ?? (_UnselectAllBackupsCommand = new RelayCommand(() =>
                  {
                      foreach (var ub in UserBackups)
                          ub.Select = false;
                  },
                  () => true));
            }
        }

        private RelayCommand _ExportCommand;
        public RelayCommand ExportCommand
        {
            get
            {
                return _ExportCommand
                  ?? (_ExportCommand = new RelayCommand(
                   () =>
                    {
                        MessengerBusy.SetBusy(true);
                        try
                        {
                            // A fresh CsvWorker is created for each export.
                            _CsvWorker = new CsvWorker();
                            var list = GetSelectedBackups();

                            // GetSelectedBackups has already shown the warning when nothing
                            // qualifies, so an empty list is silently skipped here.
                            if (list != null && list.Count() > 0)
                                _CsvWorker.Export(list);
                        }
                        catch (Exception)
                        {
                            _Logger.Error(MessegesApp.ErrorOccurredExportingUserBackups);
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.ErrorOccurredExportingUserBackups);
                        }
                        finally
                        {
                            MessengerBusy.SetBusy(false);
                        }
                    },
                    () => UserBackups != null && UserBackups.Count > 0));
            }
        }

        private IEnumerable<UserBackup> GetSelectedBackups()
        {
            // The query is deferred, so each Count() or enumeration re-reads UserBackups and the
            // current Select flags. Callers that enumerate it later see the state at that moment.
            var list = from ub in UserBackups
                       where ub.Select == true
                       select ub;

            if (list == null || list.Count() == 0)
            {
                _DialogService.ShowWarning(MessegesApp.TimeClockServiceTitle, MessegesApp.SelectBackupsFromList);
                return list;
            }

            // Once the grid has been filtered, only backups that are both selected and visible are
            // used; selected rows hidden by the filter are dropped, even when it hides them all.
            if (_FilteredColumns != null)
                list = list.Intersect(_FilteredColumns);

            // Example: rows A and B are ticked and the grid shows B and C, so only B is returned.
            // If the grid shows only C, the result is empty and the warning appears.
            if (list == null || list.Count() == 0)
                _DialogService.ShowWarning(MessegesApp.TimeClockServiceTitle, MessegesApp.SelectBackupsFromList);

            return list;
        }

        private RelayCommand _DeleteCommand;
        public RelayCommand DeleteCommand
        {
            get
            {
                return _DeleteCommand
                  ?? (_DeleteCommand = new RelayCommand(async () =>
                  {
                      MessengerBusy.SetBusy(true);
                      try
                      {
                          var willRemovedBackups = GetSelectedBackups();

                          // Confirmation is asked only when at least one row qualifies. Declining
                          // leaves both the database and the list untouched.
                          if (willRemovedBackups != null && willRemovedBackups.Count() > 0)
                              if (_DialogService.ShowConfirmation(MessegesApp.TimeClockServiceTitle, MessegesApp.YouSureWantDeleteSelectedBackupsFromDatabase))
                              {
                                  await _DataService.DeleteUserBackupsAsync(willRemovedBackups);
                                  // The remaining rows are the loaded list minus the deleted ones,
                                  // compared with UserBackup's equality. willRemovedBackups is
                                  // deferred, so it is evaluated again here against the unchanged
                                  // list and flags.
                                  var newList = UserBackups.Except(willRemovedBackups);
                                  // A new collection replaces the old one, so the grid rebinds
                                  // through the UserBackups change notification.
                                  UserBackups = new ObservableCollection<UserBackup>(newList);
                                  RaisePropertyChanged(() => IsEnabledMenuItem);
                              }
                      }
                      catch (Exception)
                      {
                          _Logger.Error(MessegesApp.ErrorOccurredDeletedUserBackups);
                          _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.ErrorOccurredDeletedUserBackups);
                      }
                      finally
                      {
                          MessengerBusy.SetBusy(false);
                      }

                  },
                  () => UserBackups != null && UserBackups.Count > 0));
            }
        }

        private RelayCommand<DataItemCollection> _FilteredColumnsCommand;
        public RelayCommand<DataItemCollection> FilteredColumnsCommand
        {
            get
            {
                return _FilteredColumnsCommand
                  ?? (_FilteredColumnsCommand = new RelayCommand<DataItemCollection>(it =>
                  {
                      // OfType is deferred, so _FilteredColumns reflects the grid's item
                      // collection as it is whenever GetSelectedBackups enumerates it.
                      _FilteredColumns = it.OfType<UserBackup>();
                  }));
            }
        }

        private ObservableCollection<BackupDate> _BackupDates;
        public ObservableCollection<BackupDate> BackupDates
        {
            get { return _BackupDates; }
            set
            {
                // Assigning the same reference raises no notification.
                if (_BackupDates == value)
                    return;
                _BackupDates = value;
                RaisePropertyChanged(() => BackupDates);
            }
        }

        private ObservableCollection<UserBackup> _UserBackups;
        public ObservableCollection<UserBackup> UserBackups
        {
            get { return _UserBackups; }
            set
            {
                if (_UserBackups == value)
                    return;
                _UserBackups = value;
                RaisePropertyChanged(() => UserBackups);
            }
        }

        private ObservableCollection<UserBackup> _UserBackupsInitialize;


        private BackupDate _SelectedBackupDate;
        public BackupDate SelectedBackupDate
        {
            get { return _SelectedBackupDate; }
            set
            {
                // Selection is compared by reference, so a new BackupDate object with equal values
                // still counts as a change.
                if (_SelectedBackupDate == value)
                    return;
                _SelectedBackupDate = value;
                RaisePropertyChanged(() => SelectedBackupDate);
            }
        }

        /// <summary>
        /// True only when backups are loaded. Callers raise its change after loading or deleting.
        /// </summary>
        public bool IsEnabledMenuItem =>
            UserBackups != null && UserBackups.Count > 0 ? true : false;

        public UserBackupViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, ILogger logger, ILauncher launcher)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;
            _Launcher = launcher;
            // LoadData is async void, so the constructor returns before the dates arrive. Its own
            // catch reports any failure.
            LoadData();

            Messenger.Default.Register<ActivationState>(this,
              MessegesToken.ActivationState, act =>
                _ActivationState = act);
        }

        private async void LoadData()
        {
            MessengerBusy.SetBusy(true);
            try
            {
                // The previous selection is kept because the reloaded dates are new objects, so it
                // can only be found again by value.
                var tmpBackupDate = SelectedBackupDate;
                var list = await _DataService.GetAllBackupDatesAsync();

                // The synthetic "All Latest" entry always sits at index 0, so FirstOrDefault
                // selects it by default.
                list.Insert(0, new BackupDate { Date = null, Display = _AllLatest });

                BackupDates = new ObservableCollection<BackupDate>(list);

                if (tmpBackupDate == null)
                    SelectedBackupDate = BackupDates.FirstOrDefault();
                else
                    SelectedBackupDate = BackupDates.FirstOrDefault(d => d.Date == tmpBackupDate.Date && d.Display == tmpBackupDate.Display) ?? BackupDates.FirstOrDefault();
            }
            catch (Exception)
            {
                _Logger.Error(MessegesApp.UnableRetrieveBackupDates);
                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableRetrieveBackupDates);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        private void RaiseCommandCanExecute()
        {
            // Makes bound controls re-query the CanExecute predicates, which depend on the
            // UserBackups count.
            ExportCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
        }

    }
}
