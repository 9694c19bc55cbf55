using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;


namespace TimeClockServiceManager.ViewModel
{
    /// <summary>
    /// View model for the attendance list. It keeps DateFrom never later than DateTo by moving the
    /// other bound when one is set past it.
    /// </summary>
    public class AttendanceLogViewModel : ViewModelBase, IDataErrorInfo
    {

        #region Private Attributes

        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        private RelayCommand _ReloadCommand;
        private DateTime? _DateFrom;
        private DateTime? _DateTo;
        private DateTime? _StartTime;
        private DateTime? _EndTime;
        private ObservableCollection<AttendanceLog> _Attendances;
        private String _Error = null;

        #endregion

        #region Comands

        /// <summary>
        /// Command to ReLoad data from database.
        /// </summary>
        public RelayCommand ReloadCommand
        {
            get
            {
                // Created on first access. It can run only when both dates have a value, because
                // LoadData reads their Value.
                return _ReloadCommand
                    ?? (_ReloadCommand = new RelayCommand(
                    () =>
                    {
                        LoadData();
                    }, () => DateFrom.HasValue && DateTo.HasValue));
            }
        }

        #endregion

        #region Public Attributes

        /// <summary>
        /// Initial date of query.
        /// </summary>
        public DateTime? DateFrom
        {
            get
            {
                return _DateFrom;
            }

            set
            {
                if (_DateFrom == value)
                {
                    return;
                }

                // This runs before _DateFrom is stored, so a start later than the end pushes
                // DateTo forward to it. For example, a range of the 4th to the 10th with DateFrom
                // set to the 12th becomes the 12th to the 12th. The nested DateTo setter hands
                // back the still-old _DateFrom, which hits the equality return and ends the
                // recursion.
                DateTo = CheckDateFrom(value, DateTo);

                _DateFrom = value;
                RaisePropertyChanged(() => DateFrom);
                ReloadCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Final date of query.
        /// </summary>
        public DateTime? DateTo
        {
            get
            {
                return _DateTo;
            }

            set
            {
                if (_DateTo == value)
                {
                    return;
                }
                // Mirror of DateFrom: an end earlier than the start pulls DateFrom back to it. For
                // example, the 4th to the 10th with DateTo set to the 2nd becomes the 2nd to the
                // 2nd.
                DateFrom = CheckDateTo(value, DateFrom);
                _DateTo = value;
                RaisePropertyChanged(() => DateTo);
                ReloadCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// verify that the initial date is not greater than the end date. 
        /// </summary>
        /// <param name="dateFrom">The initial date</param>
        /// <param name="dateTo">The final date</param>
        /// <returns>The initial date, if by change the final date is larger.</returns>
        private DateTime? CheckDateFrom(DateTime? dateFrom, DateTime? dateTo)
        {
            // A lifted comparison is false when either side is null, so a null bound leaves the
            // other date unchanged.
            if (dateFrom > dateTo)
                return dateFrom;

            return dateTo;
        }

        /// <summary>
        /// verify that the final date is not less than the initial date. 
        /// </summary>
        /// <param name="dateTo">The final date</param>
        /// <param name="dateFrom">The initial date</param>
        /// <returns>The final date, if by change the initial date is smaller.</returns>
        private DateTime? CheckDateTo(DateTime? dateTo, DateTime? dateFrom)
        {
            // As in CheckDateFrom, a null on either side returns dateFrom unchanged.
            if (dateTo < dateFrom)
                return dateTo;

            return dateFrom;
        }

        /// <summary>
        /// Initial time of query.
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                return _StartTime;
            }

           }

        /// <summary>
        /// Final time of query.
        /// </summary>
        public DateTime? EndTime
        {
            get
            {
                return _EndTime;
            }

          
        }
        /// <summary>
        /// Log list that is returned from the query.
        /// </summary>
        public ObservableCollection<AttendanceLog> Attendances
        {
            get
            {
                return _Attendances;
            }

            set
            {
                if (_Attendances == value)
                {
                    return;
                }

                _Attendances = value;
                RaisePropertyChanged(() => Attendances);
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
        /// Validation of filters entered by the user.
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
                    case "DateFrom":
                        if (!DateFrom.HasValue)
                        {
                            error = "Date From can not be empty";
                        }
                        break;
                    case "DateTo":
                        if (!DateTo.HasValue)
                        {
                            error = "Date To can not be empty";
                        }
                        break;
                }
                // Error holds only the result of the column validated last.
                _Error = error;
                return error;
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataService">Service for database query.</param>
        /// <param name="dialogService">Service for modal dialogs.</param>
        /// <param name="navigationService">Navigation Service Of Windows.</param>
        /// <param name="logger">Logging Service.</param>
        public AttendanceLogViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, ILogger logger)
        {
            // Set on the fields, bypassing the setters' clamping and notifications. The default
            // range is seven days ending today, so if today is the 10th the range is the 4th to
            // the 10th.
            _DateFrom = DateTime.Now.Date.AddDays(-6);
            _DateTo = DateTime.Now.Date;
            // These two properties have no setters, so these bounds stay fixed.
            _StartTime = new DateTime(1900, 01, 01);
            _EndTime = new DateTime(2100, 01, 01);
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            // LoadData is async void, so the constructor returns before the data arrives and
            // Attendances is filled later.
            LoadData();
        }

        /// <summary>
        /// Get logs according to the filter entered
        /// </summary>
        async private void LoadData()
        {
            try
            {
                MessengerBusy.SetBusy(true);
                // Value throws if a date is null. The catch turns that, like any service failure,
                // into a logged message and an error dialog, and Attendances keeps its previous
                // list.
                var attendances = await _DataService.GetAttendancesLogAsync(DateFrom.Value, DateTo.Value);
                Attendances = new ObservableCollection<AttendanceLog>(attendances);
            }
            catch (Exception)
            {
                _Logger.Error(MessegesApp.UnableRetrieveAttendances);
                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableRetrieveAttendances);
            }
            finally
            {
                // Placed in finally so the busy indicator clears on both success and failure.
                MessengerBusy.SetBusy(false);
            }
        }
    }
}
