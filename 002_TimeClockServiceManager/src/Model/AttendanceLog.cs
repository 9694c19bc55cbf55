/*
 * Represents one attendance record from a device: which user punched, on which device, when, with
 * which code, and when the record was downloaded. Each property stores into a private field and
 * raises a change notification through the MvvmLight base class, so bound views refresh when a
 * value changes.
 */
using System;
using System.Windows.Automation;
using GalaSoft.MvvmLight;

namespace TimeClockServiceManager.Model
{
    public class AttendanceLog : ObservableObject
    {
        private long _ID;
        private long _DeviceUseIdr;
        private DeviceModel _Device;
        private DateTime _AttendanceTime;
        private byte _TACode;
        private DateTime _DownloadTime;

        public long ID
        {
            get => _ID;
            set
            {
                // Equal values return early, so assigning the same value raises no PropertyChanged
                // event; every setter below follows the same rule.
                if (_ID == value)
                    return;
                _ID = value;
                RaisePropertyChanged(() => ID);
            }
        }

        public long DeviceUserId
        {
            // DeviceUserId is stored in the _DeviceUseIdr field.
            get => _DeviceUseIdr;
            set
            {
                if (_DeviceUseIdr == value)
                    return;

                _DeviceUseIdr = value;
                RaisePropertyChanged(() => DeviceUserId);
            }
        }

        public DeviceModel Device
        {
            get => _Device;
            set
            {
                // DeviceModel does not overload ==, so this is a reference check: a different
                // instance with identical contents still raises the event.
                if (_Device == value)
                    return;

                _Device = value;
                RaisePropertyChanged(() => Device);
            }
        }

        public DateTime AttendanceTime
        {
            get => _AttendanceTime;
            set
            {
                if (_AttendanceTime == value)
                    return;

                _AttendanceTime = value;
                RaisePropertyChanged(() => AttendanceTime);
            }
        }

        public byte TACode
        {
            get => _TACode;
            set
            {
                if (_TACode == value)
                    return;

                _TACode = value;
                RaisePropertyChanged(() => TACode);
            }

        }

        public DateTime DownloadTime
        {
            get => _DownloadTime;
            set
            {
                if (_DownloadTime == value)
                    return;

                _DownloadTime = value;
                RaisePropertyChanged(() => DownloadTime);
            }
        }
    }
}
