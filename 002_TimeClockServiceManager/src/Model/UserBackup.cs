/*
 * Holds one saved copy of a device user's record: name, privilege, optional password and card
 * number, face and fingerprint data as text, and the backup time.
 */
using System;
using System.Windows.Automation;
using GalaSoft.MvvmLight;

namespace TimeClockServiceManager.Model
{
    public class UserBackup : ObservableObject
    {
        /// <summary>
        /// Only Select raises change notifications, so a bound selection box updates live, while
        /// views bound to the other plain properties do not see later changes.
        /// </summary>
        private bool _Select;
        public bool Select
        {
            get => _Select;
            set
            {
                if (_Select == value)
                    return;
                _Select = value;
                RaisePropertyChanged(() => Select);
            }
        }

        public DeviceModel Device { get; set; }
        public long UserID { get; set; }
        public string UserName { get; set; }
        public byte Privilege { get; set; }
        public int? Password { get; set; }
        public long? CardNumber { get; set; }
        public string Face { get; set; }
        public string Fingerprints { get; set; }
        public DateTime BackupOn { get; set; }
    }
}
