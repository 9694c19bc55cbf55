/*
 * Shows the service's error log files: it lists the log names the data service reports, shows the
 * text of the selected one, and reloads that text when the file changes on disk. The constructor
 * reads the log folder from settings, runs LoadData to fill the name list and open the first log,
 * and then starts a FileSystemWatcher on that folder. A file is shown through three routes that
 * all end in the same LoadCurrentErrorLog call: the first load, the selection command, and the
 * watcher's OnChanged. Every failure is logged as a fixed message and shown in an error dialog;
 * none is rethrown.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.IO;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;

namespace TimeClockServiceManager.ViewModel
{
    public class ErrorLogViewModel : ViewModelBase
    {
        readonly IDataService _DataService;
        readonly NLog.ILogger _Logger;
        readonly IDialogService _DialogService;
        readonly INavigationService _NavigationService;

        /// <summary>
        /// Held in a field so the watcher and its Changed subscription stay reachable for the life
        /// of this view model.
        /// </summary>
        FileSystemWatcher _Watcher;
        /// <summary>
        /// Read once in the constructor; used both as the watched folder and to build the full path
        /// that OnChanged compares against.
        /// </summary>
        String _DirectoryPath;

        RelayCommand _ChangedSelectedNameFileCommand;
        String _DocumentErrorsLog;
        ObservableCollection<String> _NameFiles;
        String _SelectedNameFile;

        public RelayCommand ChangedSelectedNameFileCommand
        {
            get
            {
                // Built on the first get and cached, so every later get returns the same command
                // instance.
                return _ChangedSelectedNameFileCommand ?? (_ChangedSelectedNameFileCommand = new RelayCommand(
                    () =>
                    {
                        // With nothing selected the command does nothing and leaves the shown text
                        // as it was.
                        if (SelectedNameFile != null)
                        {
                            try
                            {
                                DocumentErrorsLog = _DataService.LoadCurrentErrorLog(SelectedNameFile);
                            }
                            catch (Exception ex)
                            {
                                // Only the fixed message is logged; the caught exception's details
                                // are not written.
                                _Logger.Error(MessegesApp.UnableRetrieveErrorLog);
                                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle,
                                                        MessegesApp.UnableRetrieveErrorLog);
                            }
                        }
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public string DocumentErrorsLog
        {
            get { return _DocumentErrorsLog; }
            set
            {
                // Strings compare by value, so assigning the same text again raises no
                // PropertyChanged.
                if (_DocumentErrorsLog == value)
                {
                    return;
                }

                _DocumentErrorsLog = value;

                RaisePropertyChanged(() => DocumentErrorsLog);
            }
        }

        public ObservableCollection<string> NameFiles
        {
            get { return _NameFiles; }
            set
            {
                // The collection compares by reference; LoadData always builds a new one, so every
                // load raises a change.
                if (_NameFiles == value)
                {
                    return;
                }

                _NameFiles = value;
                RaisePropertyChanged(() => NameFiles);
            }
        }

        public string SelectedNameFile
        {
            get { return _SelectedNameFile; }
            set
            {
                if (_SelectedNameFile == value)
                {
                    return;
                }

                _SelectedNameFile = value;

                RaisePropertyChanged(() => SelectedNameFile);
            }
        }

        public ErrorLogViewModel(IDataService dataService,
                                 IDialogService dialogService,
                                 INavigationService navigationService,
                                 NLog.ILogger logger)
        {
            this._DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;

            _DirectoryPath = Properties.Settings.Default.PathErrorLog;

            // LoadData runs before SetWatcher, so the folder is listed before change events for it
            // can arrive.
            LoadData();
            SetWatcher(_DirectoryPath);

            // The handler reloads only when the message carries false.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<bool>(this, MessegesToken.MissingErrorLog, (isExistsErrorLog) =>
            {
                if (!isExistsErrorLog)
                {
                    LoadData();
                }
            });
        }

        /// <summary>
        /// Turns the busy state on, replaces NameFiles, and when there is at least one name selects
        /// the first and loads its text; with no names it sends the MissingErrorLog message
        /// instead. The finally block turns the busy state off again even after a caught failure.
        /// </summary>
        void LoadData()
        {
            try
            {
                MessengerBusy.SetBusy(true);
                var names = _DataService.GetNamesErrorLog();

                NameFiles = new ObservableCollection<String>(names);

                if (names != null && names.Count > 0)
                {
                    var name = names[0];
                    // Setting SelectedNameFile does not load anything itself, so the text for the
                    // first name is loaded explicitly on the next line.
                    SelectedNameFile = name;
                    DocumentErrorsLog = _DataService.LoadCurrentErrorLog(name);
                }
                else
                {
                    // The message's content and its token are both MissingErrorLog.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(MessegesToken.MissingErrorLog, MessegesToken.MissingErrorLog);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(MessegesApp.UnableRetrieveErrorLog);

                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle,
                                             MessegesApp.UnableRetrieveErrorLog);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        void SetWatcher(string path)
        {
            _Watcher = new FileSystemWatcher();
            // The service makes the folder with its first log; until then it is made here, as a
            // watcher needs a folder that exists.
            Directory.CreateDirectory(path);
            _Watcher.Path = path;
            // Only Changed is subscribed, so edits to existing .log files are picked up, but a
            // newly created, deleted or renamed log does not update NameFiles.
            _Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            _Watcher.Filter = "*.log";
            _Watcher.Changed += new FileSystemEventHandler(OnChanged);
            _Watcher.EnableRaisingEvents = true;
        }

        void OnChanged(object source, FileSystemEventArgs e)
        {
            // The handler runs on a thread-pool thread. The full path is rebuilt from the folder
            // and the selected name and compared as an exact string; for example, with folder Logs
            // and selection service it is Logs\service.log, and a change to any other log is
            // ignored.
            if (Path.Combine(_DirectoryPath, String.Format("{0}.log", SelectedNameFile)) == e.FullPath)
            {
                try
                {
                    DocumentErrorsLog = _DataService.LoadCurrentErrorLog(SelectedNameFile);
                }
                catch (Exception ex)
                {
                    _Logger.Error(MessegesApp.UnableRetrieveErrorLog);
                    _DialogService.ShowError(MessegesApp.TimeClockServiceTitle,
                                                        MessegesApp.UnableRetrieveErrorLog);
                }
            }
        }
    }
}
