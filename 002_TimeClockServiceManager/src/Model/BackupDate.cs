/*
 * Pairs an optional date, which may be null, with its display text.
 */
using System;
using System.Windows.Automation;

namespace TimeClockServiceManager.Model
{
    public class BackupDate
    {
        public DateTime? Date { get; set; }
        public string Display { get; set; }
    }
}
