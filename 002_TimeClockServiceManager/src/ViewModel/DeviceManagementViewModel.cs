/*
 * Drives the form that creates or edits one time-clock device, which is reached either over TCP/IP
 * or through a serial port. The form is filled when a DeviceModel message arrives on the
 * UpdateDeviceManager token: null starts add mode with a new ID from the data service, and a
 * device starts edit mode. The TCP/IP and serial commands switch the device's mode through
 * SetContentUi, which resets mode-specific fields and swaps the labels and visible inputs. The COM
 * port and baud rate change commands copy the current selections into the device. SaveCommand
 * validates the device, then adds or updates it through IDataService according to the mode that
 * SetDevice recorded, and messages the devices list and the tab host.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TimeClockServiceManager.Model;
using TimeClockServiceManager.Services;

namespace TimeClockServiceManager.ViewModel
{
    public class DeviceManagementViewModel : ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;

        /// <summary>
        /// Set only by SetDevice, and read by SaveCommand to choose between AddDeviceAsync and
        /// UpdateDeviceAsync.
        /// </summary>
        private ModeView _ModeView;

        /// <summary>
        /// Fallback time zone, used as a Windows time zone ID to pick from TimeZones when adding,
        /// and to fill an edited device that has no TimeZoneId.
        /// </summary>
        private string _TimeZoneIdDefault = "Eastern Standard Time";

        #region Commands

        private RelayCommand _CancelCommand;
        private RelayCommand _SaveCommand;
        private RelayCommand _TcpIpCheckedCommand;
        private RelayCommand _SerialCheckedCommand;
        private RelayCommand _ChangedComPortCommand;
        private RelayCommand _ChangedBaudRateCommand;

        public RelayCommand CancelCommand
        {
            // Leaves the form without saving: it re-enables the tabs and switches the devices tab
            // back to the list view, and Device is left as it is.
            get { return _CancelCommand ?? (_CancelCommand = new RelayCommand(() => 
            {
                Messenger.Default.Send<bool>(true, MessegesToken.TabsEnable);
                Messenger.Default.Send(ViewModelNames.DevicesControl, MessegesToken.TabDevices);
            }, () => true)); }
        }
        public RelayCommand SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new RelayCommand(async () => 
                {
                    // Copies the time zone choice into the device before validation; when nothing
                    // is selected, TimeZoneId becomes null.
                    Device.TimeZoneId = SelectedTimeZoneInfo?.Id;
                    // When validation fails, only a warning is shown and the form stays open with
                    // its current values.
                    if (Device.Validate())
                    {
                        try
                        {
                            MessengerBusy.SetBusy(true);

                            // In add mode the AddDevice message makes DevicesViewModel append the
                            // device, and in edit mode the UpdateDevice message makes it replace
                            // the entry with the same ID.
                            if(_ModeView == ModeView.AddDevice)
                            {
                                await _DataService.AddDeviceAsync(Device);

                                Messenger.Default.Send<bool>(true, MessegesToken.TabsEnable);
                                Messenger.Default.Send(ViewModelNames.DevicesControl, MessegesToken.TabDevices);
                                Messenger.Default.Send(Device, MessegesToken.AddDevice);
                            }
                            else
                            {
                                await _DataService.UpdateDeviceAsync(Device);

                                Messenger.Default.Send<bool>(true, MessegesToken.TabsEnable);
                                Messenger.Default.Send(ViewModelNames.DevicesControl, MessegesToken.TabDevices);
                                Messenger.Default.Send(Device, MessegesToken.UpdateDevice);
                            }
                        }
                        catch(Exception)
                        {
                            // The error is logged without the exception object, and the form stays
                            // open so the user can try again.
                            _Logger.Error(MessegesApp.UnableSaveDevice);
                            _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableSaveDevice);
                        }
                        finally
                        {
                            // Runs after both success and failure, so the busy indicator is always
                            // cleared once the save attempt ends.
                            MessengerBusy.SetBusy(false);
                        }
                    }
                    else
                        _DialogService.ShowWarning(MessegesApp.TimeClockServiceTitle, MessegesApp.FillOutAllFieldsCorrectly);

                }, () => true));
            }
        }

        public RelayCommand TcpIpCheckedCommand
        {
            get { return _TcpIpCheckedCommand ?? (_TcpIpCheckedCommand = new RelayCommand(() => 
            {
                SetContentUi(true);

            }, () => true)); }
        }

        public RelayCommand SerialCheckedCommand
        {
            get { return _SerialCheckedCommand ?? (_SerialCheckedCommand = new RelayCommand(() => 
            {
                SetContentUi(false);

            }, () => true)); }
        }

        public RelayCommand ChangedComPortCommand
        {
            get { return _ChangedComPortCommand ?? (_ChangedComPortCommand = new RelayCommand(() =>
            {
                // The selection is copied into the model only when this command runs, so a serial
                // device keeps the port that was chosen last.
                Device.ComPort = SelectedComPort;

            }, () => true)); }
        }

        public RelayCommand ChangedBaudRateCommand
        {
            get { return _ChangedBaudRateCommand ?? (_ChangedBaudRateCommand = new RelayCommand(() =>
            {
                Device.BaudRate = SelectedBaudRate;

            }, () => true)); }
        }

        #endregion

        #region Propeties

        private DeviceModel _Device;
        /// <summary>
        /// Read once when the view model is built, so ports that appear later are not listed until
        /// a new instance is created.
        /// </summary>
        private string[] _ComPortes = SerialPort.GetPortNames();
        private string _SelectedComPort;
        private BaudRate? _SelectedBaudRate;
        private BaudRate[] _BaudRates = new BaudRate[] 
        {
            BaudRate.BR300,
            BaudRate.BR600,
            BaudRate.BR1200,
            BaudRate.BR2400,
            BaudRate.BR4800,
            BaudRate.BR9600,
            BaudRate.BR19200,
            BaudRate.BR28800,
            BaudRate.BR38400,
            BaudRate.BR56000,
            BaudRate.BR57600,
            BaudRate.BR115200
        };
        private string _Host_ComPortLabel;
        private string _Port_BaudRateLabel;
        private string _DeviceNumber_Password_Label;
        /// <summary>
        /// Both inputs start collapsed, and SetContentUi or SetOldDeviceUI makes one of them
        /// visible.
        /// </summary>
        private Visibility _VisibleNumericUpDown = Visibility.Collapsed;
        private Visibility _VisibleComboBox = Visibility.Collapsed;

        public DeviceModel Device
        {
            get { return _Device; }
            set
            {
                if (_Device == value)
                    return;

                _Device = value;
                RaisePropertyChanged(() => Device);
            }
        }
        public string[] ComPortes
        {
            get { return _ComPortes; }
        }
        public string SelectedComPort
        {
            get { return _SelectedComPort; }
            set
            {
                if (_SelectedComPort == value)
                    return;

                _SelectedComPort = value;
                RaisePropertyChanged(() => SelectedComPort);
            }
        }
        public BaudRate[] BaudRates
        {
            get { return _BaudRates; }
        }
        public BaudRate? SelectedBaudRate
        {
            get { return _SelectedBaudRate; }
            set
            {
                if (_SelectedBaudRate == value)
                    return;

                _SelectedBaudRate = value;
                RaisePropertyChanged(() => SelectedBaudRate);
            }
        }
        public Visibility VisibleNumericUpDown
        {
            get { return _VisibleNumericUpDown; }
            set
            {
                if (_VisibleNumericUpDown == value)
                    return;

                _VisibleNumericUpDown = value;
                RaisePropertyChanged(() => VisibleNumericUpDown);
            }
        }
        public Visibility VisibleComboBox
        {
            get { return _VisibleComboBox; }
            set
            {
                if (_VisibleComboBox == value)
                    return;

                _VisibleComboBox = value;
                RaisePropertyChanged(() => VisibleComboBox);
            }
        }
        public string Host_ComPortLabel
        {
            get { return _Host_ComPortLabel; }
            set
            {
                if (_Host_ComPortLabel == value)
                    return;

                _Host_ComPortLabel = value;
                RaisePropertyChanged(() => Host_ComPortLabel);
            }
        }
        public string Port_BaudRateLabel
        {
            get { return _Port_BaudRateLabel; }
            set
            {
                if (_Port_BaudRateLabel == value)
                    return;

                _Port_BaudRateLabel = value;
                RaisePropertyChanged(() => Port_BaudRateLabel);
            }
        }
        public string DeviceNumber_Password_Label
        {
            get { return _DeviceNumber_Password_Label; }
            set
            {
                if (_DeviceNumber_Password_Label == value)
                    return;

                _DeviceNumber_Password_Label = value;
                RaisePropertyChanged(() => DeviceNumber_Password_Label);
            }
        }

        private string _Header;
        public string Header
        {
            get { return _Header; }
            set
            {
                if (_Header == value)
                    return;

                _Header = value;
                RaisePropertyChanged(() => Header);
            }
        }

        private bool _IsEnabledId;
        public bool IsEnabledId
        {
            get { return _IsEnabledId; }
            set
            {
                if (_IsEnabledId == value)
                    return;

                _IsEnabledId = value;
                RaisePropertyChanged(() => IsEnabledId);
            }
        }

        private bool _IsCheckedTcpIP;
        public bool IsCheckedTcpIP
        {
            get { return _IsCheckedTcpIP; }
            set
            {
                if (_IsCheckedTcpIP == value)
                    return;

                _IsCheckedTcpIP = value;
                RaisePropertyChanged(() => IsCheckedTcpIP);
            }
        }

        private bool _IsCheckedSerial;
        public bool IsCheckedSerial
        {
            get { return _IsCheckedSerial; }
            set
            {
                if (_IsCheckedSerial == value)
                    return;

                _IsCheckedSerial = value;
                RaisePropertyChanged(() => IsCheckedSerial);
            }
        }

        /// <summary>
        /// The list of system time zones is taken once at construction and bound as the time zone
        /// choices.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> _TimeZones = TimeZoneInfo.GetSystemTimeZones();
        public System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> TimeZones
        {
            get { return _TimeZones; }
        }

        private TimeZoneInfo _SelectedTimeZoneInfo;
        public TimeZoneInfo SelectedTimeZoneInfo
        {
            get { return _SelectedTimeZoneInfo; }
            set
            {
                if (_SelectedTimeZoneInfo == value)
                    return;

                _SelectedTimeZoneInfo = value;
                RaisePropertyChanged(() => SelectedTimeZoneInfo);
            }
        }

        #endregion

        public DeviceManagementViewModel(IDataService dataService,
            IDialogService dialogService, INavigationService navigationService, ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;

            // DevicesViewModel sends null here for Add, and the object returned by
            // SelectedDevice.Clone() for Edit.
            Messenger.Default.Register<DeviceModel>(this, MessegesToken.UpdateDeviceManager, (dm) =>
            {
                SetDevice(dm);
            });
        }

        /// <summary>
        /// This method is async void, so the message handler returns at the first await; in add
        /// mode Device is assigned only after the next ID has arrived.
        /// </summary>
        private async void SetDevice(DeviceModel deviceOut)
        {
            // Resets the serial selections before either branch runs; BR9600 is in BaudRates, so
            // this yields BR9600.
            SelectedBaudRate = BaudRates.FirstOrDefault((b) => b == BaudRate.BR9600);
            // GetPortNames gives an empty array when there are no ports, and FirstOrDefault then
            // leaves the selection null.
            SelectedComPort = ComPortes?.FirstOrDefault();

            if(deviceOut == null)
            {
                // GetDeviceId returns null after showing an error, so the new model can start with
                // a null ID.
                Device = new DeviceModel(await GetDeviceId());
                _ModeView = ModeView.AddDevice;
                Header = "Add new Device";
                IsEnabledId = true;
                // When the system has no zone with the default ID, the selection stays null and so
                // does the device's TimeZoneId.
                SelectedTimeZoneInfo = TimeZones.FirstOrDefault(tz => tz.Id == _TimeZoneIdDefault);
                Device.TimeZoneId = SelectedTimeZoneInfo?.Id;

                // A new device always starts in TCP/IP mode, and the serial fields that were just
                // selected are cleared again.
                SetContentUi(true);

                // Requests an ID a second time when the first request failed; a second failure
                // shows another error dialog.
                if (Device.ID == null)
                    Device.ID = await GetDeviceId();
            }
            else
            {
                Device = deviceOut;
                _ModeView = ModeView.EditDevice;
                Header = "Edit Device";
                IsEnabledId = false;
                // A missing time zone is filled with the default before the lookup, so an old
                // record without one opens with the default zone selected.
                Device.TimeZoneId = Device.TimeZoneId ?? _TimeZoneIdDefault;
                SelectedTimeZoneInfo = TimeZones.FirstOrDefault(tz => tz.Id == Device.TimeZoneId);

                // Unlike SetContentUi, this only adjusts the UI, so the stored timeout, device
                // number and port of an edited device are kept.
                SetOldDeviceUI(deviceOut.IsModeTcpIp);
            }

            // Sets the radio buttons from the model after the mode is settled; in add mode
            // SetContentUi(true) has already made the device TCP/IP.
            IsCheckedTcpIP = Device.IsModeTcpIp;
            IsCheckedSerial = !Device.IsModeTcpIp;
        }

        /// <summary>
        /// Sets up the labels and inputs for an existing device without touching its saved
        /// connection values.
        /// </summary>
        private void SetOldDeviceUI(bool isTcpIp)
        {
            if (isTcpIp)
            {
                Host_ComPortLabel = "IP or Host:";
                Port_BaudRateLabel = "Port:";
                DeviceNumber_Password_Label = "Password:";

                VisibleComboBox = Visibility.Collapsed;
                VisibleNumericUpDown = Visibility.Visible;
            }
            else
            {
                // Shows the device's own port and baud rate in the combo boxes rather than the
                // defaults set at the start of SetDevice.
                SelectedBaudRate = Device.BaudRate;
                SelectedComPort = Device.ComPort;
                Host_ComPortLabel = "COM Port:";
                Port_BaudRateLabel = "Baud Rate:";
                DeviceNumber_Password_Label = "Device Number:";

                VisibleComboBox = Visibility.Visible;
                VisibleNumericUpDown = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Called when a new device is opened and when the user toggles the mode; each call
        /// overwrites the timeout and device number with their defaults, even on an edited device.
        /// </summary>
        private void SetContentUi(bool isTcpIp)
        {
            Device.IsModeTcpIp = isTcpIp;
            Device.Timeout = Device.DefaultTimeout;
            Device.DeviceNumber = Device.DefaultNumber;

            // Tells bindings to read the timeout bounds again after the mode has changed.
            Device.RaisePropertyChanged(() => Device.MinTimeout);
            Device.RaisePropertyChanged(() => Device.MaxTimeout);

            if (isTcpIp)
            {
                // TCP/IP mode clears the serial fields and sets Port to DefaultPort, while
                // IpOrHost is left as it is.
                Device.ComPort = null;
                Device.BaudRate = null;

                Device.Port = Device.DefaultPort;

                Host_ComPortLabel = "IP or Host:";
                Port_BaudRateLabel = "Port:";
                DeviceNumber_Password_Label = "Password:";

                VisibleComboBox = Visibility.Collapsed;
                VisibleNumericUpDown = Visibility.Visible;
            }
            else
            {
                // Serial mode takes the current combo selections and clears the network fields.
                Device.ComPort = SelectedComPort;
                Device.BaudRate = SelectedBaudRate;
                Device.IpOrHost = null;
                Device.Port = null;

                Host_ComPortLabel = "COM Port:";
                Port_BaudRateLabel = "Baud Rate:";
                DeviceNumber_Password_Label = "Device Number:";

                VisibleComboBox = Visibility.Visible;
                VisibleNumericUpDown = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the next device ID from the data service, or null after logging and showing an
        /// error when the call throws.
        /// </summary>
        private async Task<int?> GetDeviceId()
        {
            try
            {
                MessengerBusy.SetBusy(true);
                return await _DataService.GetNextDeviceIdAsync();
            }
            catch(Exception)
            {
                _Logger.Error(MessegesApp.UnableRetrieveNextDeviceId);
                _DialogService.ShowError(MessegesApp.TimeClockServiceTitle, MessegesApp.UnableRetrieveNextDeviceId);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }

            // Reached only when the call threw; the finally block has already cleared the busy
            // indicator by then.
            return null;
        }
    }
}
