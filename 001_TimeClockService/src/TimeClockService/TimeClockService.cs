using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using NLog;
using TimeClockService.Data;

namespace TimeClockService
{
	/// <summary>
	/// The Windows service: every DownloadLogsInterval it downloads the attendance logs of the active
	/// devices, and on the schedule's days runs the daily operations.
	/// </summary>
	public class TimeClockService : ServiceBase
	{
		/// <summary>
		/// How long a licensed service keeps downloading while the licence server cannot be reached.
		/// </summary>
		public static readonly TimeSpan OfflineGracePeriod = TimeSpan.FromDays(7);

		private static readonly ILogger _Logger = LogManager.GetLogger("TimeClockService");
		private static readonly ILogger _CsvLogger = LogManager.GetLogger("AttendanceLogBackup");

		private readonly Dictionary<Schedule.Operation, DateTime> _LastRun = new Dictionary<Schedule.Operation, DateTime>();
		private readonly IDataManager _DataManager;
		private readonly LicensingService _LicensingService;
		private TimeSpan _Interval = TimeSpan.FromMinutes(1);
		private ManualResetEvent _Stop;
		private Thread _Worker;

		public TimeClockService()
			: this(new DataManager(ReadConnectionString()), new LicensingService())
		{
		}

		public TimeClockService(IDataManager dataManager, LicensingService licensingService)
		{
			ServiceName = "TimeClockService";
			_DataManager = dataManager;
			_LicensingService = licensingService;
		}

		protected override void OnStart(string[] args)
		{
			_Stop = new ManualResetEvent(false);
			_Worker = new Thread(Run) { IsBackground = true };
			_Worker.Start();
			_Logger.Info("Service started.");
		}

		protected override void OnStop()
		{
			_Stop.Set();
			_Worker.Join(TimeSpan.FromSeconds(30));
			_Logger.Info("Service stopped.");
		}

		/// <summary>
		/// The connection string that the manager saved in connection.db beside the exe; null when
		/// there is none yet, and every cycle logs that it failed.
		/// </summary>
		private static string ReadConnectionString()
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connection.db");
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		private void Run()
		{
			do
			{
				try
				{
					RunCycle(DateTime.Now);
				}
				catch (Exception ex)
				{
					_Logger.Error(ex, "The cycle failed.");
				}
			}
			while (!_Stop.WaitOne(_Interval));
		}

		/// <summary>
		/// One cycle: the logs of every device when the licence or trial rule allows it, then the
		/// operations due at the given time.
		/// </summary>
		public void RunCycle(DateTime now)
		{
			ISchedule schedule = _DataManager.GetSchedule();
			_Interval = schedule.DownloadLogsInterval;
			bool download = MayDownload(schedule);
			List<Schedule.Operation> operations = DueOperations(schedule, now);

			foreach (IDevice device in _DataManager.GetDeviceList())
			{
				if (download)
				{
					Try(device, "Download logs", () => DownloadLogs(device));
				}
				else
				{
					_Logger.Info("Device {0} ({1}): logs not downloaded, no licence or Download Request.", device.ID, device.Name);
				}

				foreach (Schedule.Operation operation in operations)
				{
					Try(device, operation.ToString(), () => RunOperation(schedule, operation, device));
				}
			}
		}

		/// <summary>
		/// Without a licence (trial), only within one interval after a Download Request. With one, when
		/// the licence server confirms the key, or, when it does not answer, within the grace period.
		/// </summary>
		private bool MayDownload(ISchedule schedule)
		{
			if (schedule.IsDemo)
			{
				return !_DataManager.DownloadDisabled(schedule.DownloadLogsInterval);
			}

			bool isResponseValid = false;
			string responseMessage;
			if (_LicensingService.CheckKey(schedule.ApplicationId, ref isResponseValid, out responseMessage))
			{
				_DataManager.SetLastLoad();
				return true;
			}

			_Logger.Warn("Licence check: {0}", responseMessage);
			if (isResponseValid)
			{
				_DataManager.Disable();
				return false;
			}

			return _DataManager.Offline() < OfflineGracePeriod;
		}

		/// <summary>
		/// The operations scheduled for today whose time of day has come and that have not run today.
		/// </summary>
		private List<Schedule.Operation> DueOperations(ISchedule schedule, DateTime now)
		{
			List<Schedule.Operation> due = new List<Schedule.Operation>();
			foreach (KeyValuePair<Schedule.Operation, TimeSpan> time in schedule.OperationTimes)
			{
				bool today;
				DateTime lastRun;
				if (schedule.OperationDays[time.Key].TryGetValue(now.DayOfWeek, out today) && today
					&& now.TimeOfDay >= time.Value
					&& !(_LastRun.TryGetValue(time.Key, out lastRun) && lastRun == now.Date))
				{
					_LastRun[time.Key] = now.Date;
					due.Add(time.Key);
				}
			}

			return due;
		}

		private void DownloadLogs(IDevice device)
		{
			using (DeviceManager deviceManager = new DeviceManager(device, _CsvLogger))
			{
				List<IAttendanceLog> logs = deviceManager.GetAllAttendanceLogs();
				foreach (IAttendanceLog log in logs)
				{
					_DataManager.AddAttendanceLog(log, device.ID);
				}

				_Logger.Info("Device {0} ({1}): {2} logs downloaded.", device.ID, device.Name, logs.Count);
			}
		}

		private void RunOperation(ISchedule schedule, Schedule.Operation operation, IDevice device)
		{
			using (DeviceManager deviceManager = new DeviceManager(device, _CsvLogger))
			{
				switch (operation)
				{
					case Schedule.Operation.Synchronize:
						TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(device.TimeZoneId);
						deviceManager.SynchronizeTime(TimeZoneInfo.ConvertTimeFromUtc(_DataManager.GetUtcNow(schedule.Server), timeZone));
						break;
					case Schedule.Operation.DownloadUsers:
						foreach (IDeviceUser user in deviceManager.GetAllUsers())
						{
							_DataManager.AddUserBackup(user, device.ID);
						}
						break;
					case Schedule.Operation.DeleteUsers:
						foreach (long userID in _DataManager.GetUsersToDelete(device.ID))
						{
							deviceManager.DeleteUser(userID);
							_DataManager.ConfirmDeleteUser(device.ID, userID);
						}
						break;
				}
			}

			_Logger.Info("Device {0} ({1}): {2} done.", device.ID, device.Name, operation);
		}

		private void Try(IDevice device, string what, Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				_Logger.Error(ex, "Device {0} ({1}): {2} failed.", device.ID, device.Name, what);
			}
		}
	}
}
