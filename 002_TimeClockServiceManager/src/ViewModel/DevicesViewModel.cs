/*
 * Backs the device list tab: it loads all devices from IDataService and sends messages that open
 * the management form for adding or editing a device. The list is kept in step with that form
 * through the AddDevice and UpdateDevice messages rather than by reloading it. Deletion asks for
 * confirmation, deletes through the data service, and then removes the item from the list. Edit
 * and Delete are enabled only while a device is selected, and RaiseCommandCanExecute makes them
 * re-check that state.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;

namespace TimeClockServiceManager.ViewModel
{
    public class DevicesViewModel : ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;

        #region Commands

        private RelayCommand _AddDeviceCommand;
        private RelayCommand _EditDeviceCommand;
        private RelayCommand _DeleteDeviceCommand;
        private RelayCommand _RefreshCommand;

        public RelayCommand AddDeviceCommand
        {
            get { return _AddDeviceCommand ?? (_AddDeviceCommand = new RelayCommand(() => 
            {
                // Switches the tab to the form, sends null so the form opens in add mode, and then
                // disables the other tabs until Save or Cancel enables them again.
                Messenger.Default.Send(ViewModelNames.DeviceManagement, MessegesToken.TabDevices);
                Messenger.Default.Send<DeviceModel>(null, MessegesToken.UpdateDeviceManager);
                Messenger.Default.Send<bool>(false, MessegesToken.TabsEnable);

                RaiseCommandCanExecute();
            }, () => true)); }
        }

        public RelayCommand EditDeviceCommand
        {
            get { return _EditDeviceCommand ?? (_EditDeviceCommand = new RelayCommand(() => 
            {
                Messenger.Default.Send(ViewModelNames.DeviceManagement, MessegesToken.TabDevices);
                // The form gets the object returned by Clone, and when it is saved the
                // UpdateDevice handler swaps that object into the list.
                Messenger.Default.Send<DeviceModel>(SelectedDevice.Clone(), MessegesToken.UpdateDeviceManager);
            }, () => Devices != null && Devices.Count > 0 && SelectedDevice != null)); }
        }

        public RelayCommand DeleteDeviceCommand
        {
            get
            {
                return _DeleteDeviceCommand ?? (_DeleteDeviceCommand = new RelayCommand(async () => 
                {
                    try
                    {
                        // The busy indicator is set before the confirmation dialog, and it is
                        // cleared in finally whatever the user chooses.
                        MessengerBusy.SetBusy(true);

                        if (_DialogService.ShowConfirmation(MessegesApp.TimeClockServiceTitle, 
                            MessegesApp.YouWillWantRemoveSelectedDevice))
                        {
                            // The list item is removed only after DeleteDeviceAsync returns, so a
                            // failed delete leaves the list unchanged.
                            await _DataService.DeleteDeviceAsync(SelectedDevice);
                            Devices.Remove(SelectedDevice);

                            RaiseCommandCanExecute();
                        }
                    }
                    catch(Exception e)
                    {
                        _Logger.Error(e, MessegesApp.UnableDeleteDevice);

                        // A SqlException of state 31 gets the specific "unable to delete" text, and
                        // every other error gets the generic "see log" text.
                        if ((e as SqlException)?.State == 31)
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableDeleteDevice);
                        else
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.SomeErrorOccurredSeeLog);
                    }
                    finally
                    {
                        MessengerBusy.SetBusy(false);
                    }

                }, () => Devices != null && Devices.Count > 0 && SelectedDevice != null)); 
            }
        }

        public RelayCommand RefreshCommand
        {
            get { return _RefreshCommand ?? (_RefreshCommand = new RelayCommand(() => 
            {
                // LoadData returns at its first await, so the re-check below runs before the new
                // list has arrived.
                LoadData();
                RaiseCommandCanExecute();

            }, () => true)); }
        }

        #endregion

        #region Properties

        private ObservableCollection<DeviceModel> _Devices;
        private DeviceModel _SelectedDevice;

        public ObservableCollection<DeviceModel> Devices
        {
            get { return _Devices; }
            set
            {
                if (_Devices == value)
                    return;

                var old = _Devices;
                _Devices = value; 
                // The last argument makes MVVM Light also broadcast a PropertyChangedMessage
                // carrying the old and new collections.
                RaisePropertyChanged(() => Devices, old, value, true);
            }
        }

        public DeviceModel SelectedDevice
        {
            get { return _SelectedDevice; }
            set
            {
                if (_SelectedDevice == value)
                    return;

                _SelectedDevice = value;
                RaisePropertyChanged(() => SelectedDevice);
                // Makes the Edit and Delete buttons re-check their conditions each time the
                // selection changes.
                RaiseCommandCanExecute();
            }
        }


        #endregion

        public DevicesViewModel(IDataService dataService,
            IDialogService dialogService, INavigationService navigationService, ILogger logger)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;

            // LoadData is async void and starts before the message handlers below are registered.
            // Devices stays null until it completes, so an AddDevice message that comes while the
            // list is still loading, or after it failed to load, loads the list again.
            LoadData();

            Messenger.Default.Register<DeviceModel>(this, MessegesToken.AddDevice, (dm) =>
            {
                if (Devices == null)
                    LoadData();
                else
                    Devices.Add(dm);
            });

            Messenger.Default.Register<DeviceModel>(this, MessegesToken.UpdateDevice, (dm) =>
            {
                // Finds the entry by ID; it is removed and the saved object is inserted at the
                // same index, so a device at index 2 stays at index 2. When no ID matches, the
                // message is ignored.
                var device = Devices.FirstOrDefault(d => d.ID == dm.ID);

                if (device != null)
                {
                    var index = Devices.IndexOf(device);

                    Devices.Remove(device);
                    Devices.Insert(index, dm);
                }
            });
        }

        /// <summary>
        /// Each successful call replaces the whole collection, and on failure Devices keeps its
        /// previous value.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                MessengerBusy.SetBusy(true);

                var list = await _DataService.GetDevicesAsync();

                // Assigns the result through the dispatcher so the bound collection is always set
                // on the UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() => 
                {
                    Devices = new ObservableCollection<DeviceModel>(list);
                });
            }
            catch (Exception)
            {
                _Logger.Error(MessegesApp.UnableRetrieveDevices);
                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableRetrieveDevices);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        private void RaiseCommandCanExecute()
        {
            EditDeviceCommand.RaiseCanExecuteChanged();
            DeleteDeviceCommand.RaiseCanExecuteChanged();
        }
    }
}
