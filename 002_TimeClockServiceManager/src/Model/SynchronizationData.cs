/*
 * Time synchronization schedule: day-of-week strings, a time of day and a text naming what to
 * synchronize with.
 */
using System;
using System.Windows.Automation;

namespace TimeClockServiceManager.Model
{
    public class SynchronizationData
    {
        public string[] SynchronizationDayOfWeek { get; set; }
        public TimeSpan SynchronizeTimeAt { get; set; }
        public string SynchronizeTimeWith { get; set; }
    }
}
