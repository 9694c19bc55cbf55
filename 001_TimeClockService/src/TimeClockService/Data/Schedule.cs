/*
 * Carries the service's settings: the log download interval, the licensing values, which clock
 * time is synchronized from, and for each operation the weekdays and the time of day it runs.
 */
using System;
using System.Collections.Generic;

namespace TimeClockService.Data
{
	public interface ISchedule
	{
		TimeSpan DownloadLogsInterval { get; }
		string ApplicationId { get; }
		bool IsDemo { get; }
		Schedule.SynchronizeServer Server { get; }
		Dictionary<Schedule.Operation, Dictionary<DayOfWeek, bool>> OperationDays { get; }
		Dictionary<Schedule.Operation, TimeSpan> OperationTimes { get; }
	}

	/// <summary>
	/// The service's settings: how often logs are downloaded, and on which days and at what time
	/// each operation runs.
	/// </summary>
	public class Schedule : ISchedule
	{
		public enum Operation
		{
			Synchronize,
			DownloadUsers,
			DeleteUsers
		}

		public enum SynchronizeServer
		{
			Local,
			Database
		}

		public TimeSpan DownloadLogsInterval { get; set; }
		public string ApplicationId { get; set; }
		public bool IsDemo { get; set; }
		public SynchronizeServer Server { get; set; }
		public Dictionary<Operation, Dictionary<DayOfWeek, bool>> OperationDays { get; } = new Dictionary<Operation, Dictionary<DayOfWeek, bool>>();
		public Dictionary<Operation, TimeSpan> OperationTimes { get; } = new Dictionary<Operation, TimeSpan>();

		public Schedule()
		{
			// Gives every Operation an empty day map, so OperationDays[operation] finds an entry
			// for each of them. TimeClockService.DueOperations reads the days with TryGetValue, so
			// a day missing from the map means the operation does not run that day.
			foreach (Operation operation in Enum.GetValues(typeof(Operation)))
			{
				OperationDays[operation] = new Dictionary<DayOfWeek, bool>();
			}
		}
	}
}
