/*
 * Schedule settings: day-of-week strings, a time of day and a total backup count.
 */
using System;
using System.Windows.Automation;

namespace TimeClockServiceManager.Model
{
    public class BackupData
    {
        public string[] DownloadUsersDayOfWeek { get; set;}
        public TimeSpan DownloadUsersTimeAt { get; set; }
        public int TotalBackups { get; set; }
    }
}
