/*
 * Describes one time clock connection, over TCP/IP or a serial port, and validates it for WPF
 * binding through IDataErrorInfo. Two constructors build a TCP/IP or a serial device from checked
 * arguments, a third builds a TCP/IP device from defaults, and the parameterless one leaves every
 * field at its type default with IsModeTcpIp false. IsModeTcpIp drives the timeout limits, the
 * ConnectionType label and which address Host_ComPort returns. The indexer checks one property at
 * a time for the UI, Validate checks the whole record at once, and Clone copies every property
 * into a new instance.
 */
using System;
using System.ComponentModel;
using System.Windows.Automation;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using TimeClockService.Exceptions;

namespace TimeClockServiceManager.Model
{
    public class DeviceModel : ObservableObject, IDataErrorInfo
    {
        public int MaxPort { get => 65535; }
        public int MaxNumber { get => 999999; }
        /// <summary>
        /// Timeout limits follow the mode: TCP/IP allows 6 to 30 with default 6, serial allows 10
        /// to 120 with default 30. They are computed on each read, so switching IsModeTcpIp changes
        /// the range without touching Timeout itself.
        /// </summary>
        public byte MinTimeout => IsModeTcpIp ? (byte)6 : (byte)10;
        public byte DefaultTimeout => (IsModeTcpIp) ? (byte)6 : (byte)30;
        public byte MaxTimeout => (IsModeTcpIp) ? (byte)30 : (byte)120;
        public int DefaultNumber { get; } = 0;
        public bool DefaultActive { get;  } = true;
        public ushort DefaultPort { get; } = 4370;

        /// <summary>
        /// Connection TCP/IP
        /// </summary>
        /// <exception cref="DeviceConnectionException"></exception>
        public DeviceModel(string name, string ipOrHost, ushort port, int deviceNumber)
        {
            // Arguments are checked in the order name, host, port, device number, and the first
            // bad one throws; Active stays false and ID and Timeout stay null.
            IsModeTcpIp = true;

            if (!string.IsNullOrWhiteSpace(name))
                Name = name;
            else
                throw new DeviceConnectionException(10100, "Invalid Device Name");

            if (!string.IsNullOrWhiteSpace(ipOrHost))
                IpOrHost = ipOrHost;
            else
                throw new DeviceConnectionException(10100, "Invalid IP or Host");

            // Because port is a ushort, only 0 fails here and 65535 is accepted.
            if (port > 0 && port <= MaxPort)
                Port = port;
            else
                throw new DeviceConnectionException(10107, "Invalid Port number");

            if (deviceNumber >= 0)
                DeviceNumber = deviceNumber;
            else
                throw new DeviceConnectionException(10108, "Invalid Device Number");
        }

        /// <summary>
        /// Connection Serial
        /// </summary>
        /// <exception cref="DeviceConnectionException"></exception>
        public DeviceModel(string name, string comPort, BaudRate baudRate, int deviceNumber)
        {
            // Here the COM port is checked before the name, and a bad one throws
            // DeviceDataException rather than DeviceConnectionException; a null comPort throws
            // NullReferenceException from ToUpper.
            IsModeTcpIp = false;

            // The test is a case-insensitive substring match: "com3" becomes "COM3" and passes,
            // while "USB0" throws.
            if (comPort.ToUpper().Contains("COM"))
                ComPort = comPort;
            else
                throw new DeviceDataException(10131, "Invalid ComPort name");

            BaudRate = baudRate;
            if (!string.IsNullOrWhiteSpace(name))
                Name = name;
            else
                throw new DeviceConnectionException(10100, "Invalid Device Name");

            if (deviceNumber >= 0)
                DeviceNumber = deviceNumber;
            else
                throw new DeviceConnectionException(10108, "Invalid Device Number");
        }

        /// <summary>
        /// Default value DeviceConnection setting TCP/IP.
        /// </summary>
        public DeviceModel(int? deviceId)
        {
            // IsModeTcpIp must be set before Timeout, because DefaultTimeout reads the mode and
            // would otherwise return the serial value 30 instead of 6; name and host stay null.
            IsModeTcpIp = true;
            ID = deviceId;
            Active = DefaultActive;
            DeviceNumber = DefaultNumber;
            Port = DefaultPort;
            Timeout = DefaultTimeout;
        }

        /// <summary>
        /// Leaves IsModeTcpIp false, so the serial timeout limits apply until the mode is set;
        /// Clone builds its copy through this constructor.
        /// </summary>
        public DeviceModel() { }

        private int? _ID;
        public int? ID
        {
            get => _ID;
            set
            {
                if (_ID == value)
                    return;

                _ID = value;
                RaisePropertyChanged(() => ID);
            }
        }

        private bool _Active;
        public bool Active
        {
            get => _Active;
            set
            {
                if (_Active == value)
                    return;

                _Active = value;
                RaisePropertyChanged(() => Active);
            }
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                if (_Name == value)
                    return;

                _Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// IpOrHost and ComPort are plain auto properties and, unlike the others, raise no change
        /// notification.
        /// </summary>
        public string IpOrHost { get; set; }
        public string ComPort { get; set; }

        private ushort? _Port;
        public ushort? Port
        {
            get => _Port;
            set
            {
                if (_Port == value)
                    return;

                _Port = value;
                RaisePropertyChanged(() => Port);
            }
        }
        private BaudRate? _BaudRate;
        public BaudRate? BaudRate
        {
            get => _BaudRate;
            set
            {
                if (_BaudRate == value)
                    return;

                _BaudRate = value;
                RaisePropertyChanged(() => BaudRate);
            }
        }
        private int? _DeviceNumber;
        public int? DeviceNumber
        {
            get => _DeviceNumber;
            set
            {
                if (_DeviceNumber == value)
                    return;

                _DeviceNumber = value;
                RaisePropertyChanged(() => DeviceNumber);
            }
        }

        private byte? _Timeout;
        public byte? Timeout
        {
            get => _Timeout;
            set
            {
                if (_Timeout == value)
                    return;

                _Timeout = value;
                RaisePropertyChanged(() => Timeout);
            }
        }


        private string _TimeZoneId;
        public string TimeZoneId
        {
            get { return _TimeZoneId; }
            set
            {
                if (_TimeZoneId == value)
                    return;

                _TimeZoneId = value;
                RaisePropertyChanged(() => TimeZoneId);
            }
        }

        /// <summary>
        /// ConnectionType and Host_ComPort are computed from IsModeTcpIp, and its setter raises a
        /// notification only for IsModeTcpIp itself.
        /// </summary>
        public string ConnectionType { get => (IsModeTcpIp) ? "TCP/IP" : "Serial"; }
        public string Host_ComPort { get => (IsModeTcpIp) ? IpOrHost : ComPort; }

        private bool _IsModeTcpIp;

        public bool IsModeTcpIp
        {
            get => _IsModeTcpIp;
            set
            {
                if (_IsModeTcpIp == value)
                    return;

                _IsModeTcpIp = value;
                RaisePropertyChanged(() => IsModeTcpIp);
            }
        }

        private string _Error;
        /// <summary>
        /// Error returns whatever the last indexer call stored, so it reflects only the most
        /// recently checked property.
        /// </summary>
        public string Error => _Error;

        public string this[string columnName]
        {
            get
            {
                // An empty result means valid; a column name not listed in the switch always
                // yields empty.
                string result = string.Empty;

                switch (columnName)
                {
                    case "ID":
                        // Only null or values below 1 are flagged, since no int exceeds
                        // int.MaxValue.
                        if (ID == null || (ID < 1 || ID > int.MaxValue))
                            result = "Invalid Device ID";
                        break;
                    case "Name":
                        if (Name?.Length < 1 || Name?.Length > 100)
                            result = "Invalid Device Name";
                        break;
                    case "IpOrHost":
                        // A null host is not flagged because lifted comparisons with null are
                        // false; only empty text or text over 250 characters fails.
                        if (IpOrHost?.Length < 1 || IpOrHost?.Length > 250)
                            result = "Invalid Device Ip or Host";
                        break;
                    case "Port":
                        if (Port == null || (Port <= 0 || Port > MaxPort))
                            result = "Invalid Port number";
                        break;
                    case "BaudRate":
                        if (BaudRate == null)
                            result = "Invald Baud Rate";
                        break;
                    case "ComPort":
                        if (ComPort == null)
                            result = "COM Port invalid";
                        break;
                    case "DeviceNumber":
                        if (DeviceNumber == null || (DeviceNumber < 0 || DeviceNumber > MaxNumber))
                            result = "Invalid Device Number";
                        break;
                    case "Timeout":
                        // The range follows the current mode: a Timeout of 8 passes for TCP/IP (6
                        // to 30) but fails for serial (10 to 120).
                        if (Timeout == null || (Timeout < MinTimeout || Timeout > MaxTimeout))
                            result = "Invalid Timeout";
                        break;
                }
                _Error = result;
                return result;
            }
        }

        /// <summary>
        /// Returns true only when every nested check passes; a null ID, Port, DeviceNumber or
        /// Timeout makes its comparison false. Example: ID 3, a name, a host, no baud rate, Port
        /// 4370, DeviceNumber 1, Timeout 6 in TCP/IP mode and a TimeZoneId give true, while Timeout
        /// 5 gives false.
        /// </summary>
        public bool Validate()
        {
            if (ID > 0 && !string.IsNullOrWhiteSpace(Name))
            {
                // The transport is judged by BaudRate, not IsModeTcpIp: a baud rate without a host
                // counts as serial and then needs ComPort, and a host without a baud rate needs
                // Port 1 to 65535; having both or neither fails.
                if (BaudRate.HasValue && string.IsNullOrWhiteSpace(IpOrHost) ||
                    !BaudRate.HasValue && !string.IsNullOrWhiteSpace(IpOrHost))
                    if (BaudRate.HasValue && ComPort != null || !BaudRate.HasValue && Port > 0 && Port <= MaxPort)
                        if (DeviceNumber >= 0 && DeviceNumber <= MaxNumber)
                            if (Timeout >= MinTimeout && Timeout <= MaxTimeout)
                                return !string.IsNullOrWhiteSpace(TimeZoneId);
            }
            return false;
        }

        public DeviceModel Clone()
        {
            // Every property is copied but the stored Error text is not; setting IsModeTcpIp after
            // Timeout is harmless because no setter checks ranges.
            return new DeviceModel()
            {
                ID = this.ID,
                Active = this.Active,
                Name = this.Name,
                IpOrHost = this.IpOrHost,
                Port = this.Port,
                ComPort = this.ComPort,
                BaudRate = this.BaudRate,
                DeviceNumber = this.DeviceNumber,
                Timeout = this.Timeout,
                IsModeTcpIp = this.IsModeTcpIp,
                TimeZoneId = this.TimeZoneId
            };
        }
    }
}
