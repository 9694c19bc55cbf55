/*
 * Drives one time clock through the zkemkeeper CZKEMClass COM object: it downloads and clears
 * attendance logs, reads enrolled users with their fingerprint templates, sets the clock time and
 * deletes users. Each of these four operations calls Connect, which creates a fresh CZKEMClass,
 * connects it through the device's connection object and records whether the machine is a TFT
 * model, and each ends with Disconnect in a finally block. The TFT flag then chooses between the
 * SSR_ calls, which use string user IDs, and the older calls, which use integer IDs. The two
 * downloads disable the device while they read and re-enable it afterwards, and every downloaded
 * attendance record is also written to a CSV logger.
 */
using System;
using System.Collections.Generic;
using TimeClockService.Data;
using zkemkeeper;
using System.IO;
using NLog;
using NLog.Targets;
using TimeClockService.Exceptions;

namespace TimeClockService
{
	/// <summary>
	/// The class manages the device.
	/// </summary>
	public class DeviceManager : IDeviceManager, IDisposable
	{
		#region [ **** FIELDS **** ]

		/// <summary>
		/// Recreated by every Connect and cleared by Disconnect, so it can only be used between
		/// those two calls.
		/// </summary>
		private CZKEMClass _ZkDevice;
		/// <summary>
		/// Set by Connect and used to choose between the SSR_ calls with string IDs and the older
		/// calls with integer IDs.
		/// </summary>
		private bool _IsTFTMachine;
		private readonly IDevice _Device;
		/// <summary>
		/// Receives one line per downloaded attendance record, plus a header line when the backup
		/// file does not exist yet.
		/// </summary>
		private readonly ILogger _CsvLogger;
		private bool disposedValue;

		#endregion

		#region [ **** CONSTRUCTORS **** ]

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceManager"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		public DeviceManager(IDevice device, ILogger csvLog)
		{
			_Device = device;
			_CsvLogger = csvLog;
		}

		#endregion

		#region [ **** METHODS **** ]

		/// <summary>
		/// The Connect.
		/// </summary>
		public void Connect()
		{
			_ZkDevice = new CZKEMClass();
			_Device.Connection.Connect(_ZkDevice, _Device.Port, _Device.Number);
			_IsTFTMachine = _ZkDevice.IsTFTMachine(_Device.Number);
		}

		/// <summary>
		/// Disconnect.
		/// </summary>
		private void Disconnect()
		{
			// The COM object is handed to the connection to close before the reference is dropped.
			_Device.Connection.Disconnect(_ZkDevice);
			if (_ZkDevice != null)
			{
				_ZkDevice = null;
			}
		}

		/// <summary>
		/// Gets the attendance logs.
		/// </summary>
		/// <returns></returns>
		public List<IAttendanceLog> GetAllAttendanceLogs()
		{
			Connect();
			// Captured once, so every record in this download shares the same DownloadTime.
			DateTime downloadTime = DateTime.Now;
			List<IAttendanceLog> attLogs = new List<IAttendanceLog>();

			try
			{
				// The device is disabled while its log is read and cleared; the finally block
				// re-enables it whether the download succeeds or throws.
				if (!_ZkDevice.EnableDevice(_Device.Number, false))
				{
					throw new DeviceConnectionException(10005, "Unable to disable the device");
				}

				int count = GetAttLogCount();

				// An empty log returns early without reading or clearing anything; the finally
				// block still re-enables the device and disconnects.
				if (count == 0)
				{
					return attLogs;
				}

				if (!_ZkDevice.ReadAllGLogData(_Device.Number))
				{
					throw new DeviceDataException(10076, "Unable to retrieve attendance logs.");
				}

				WriteCsvHeaderToBackup();

				int enrollNumber = -1;
				string enrollNumStr = "";
				int verifyMode = -1;
				int inOutMode = -1;
				int year = -1;
				int month = -1;
				int day = -1;
				int hour = -1;
				int minute = -1;
				int second = -1;
				int workCode = -1;
				int reserved = -1;

				if (_IsTFTMachine)
				{
					// The SSR call yields the user ID as a string that must parse as an int; a
					// non-numeric ID stops the whole download with an exception before the log is
					// cleared.
					while (_ZkDevice.SSR_GetGeneralLogData(_Device.Number, out enrollNumStr,
						out verifyMode, out inOutMode, out year, out month, out day, out hour, out minute,
						out second, ref workCode))
					{
						if(!int.TryParse(enrollNumStr, out enrollNumber))
						{
							throw new Exception("Unable to parse user ID");
						}
						
						AttendanceLog attLog = new AttendanceLog(enrollNumber, (byte)inOutMode,
							year, month, day, hour, minute, second, downloadTime);
						attLogs.Add(attLog);
						// Each CSV line is the device ID followed by the record's own CSV text,
						// matching the DeviceID-first header.
						_CsvLogger.Info("{0},{1}",_Device.ID, attLog.ToCsvString());
					}
				}				
				else
				{
					// The older call returns the user ID as an int through ref parameters, so no
					// parsing is needed.
					while (_ZkDevice.GetGeneralExtLogData(_Device.Number, ref enrollNumber,
						ref verifyMode, ref inOutMode, ref year, ref month, ref day, ref hour, ref minute,
						ref second, ref workCode, ref reserved))
					{
						AttendanceLog attLog = new AttendanceLog(enrollNumber, (byte)inOutMode,
							year, month, day, hour, minute, second, downloadTime);
						attLogs.Add(attLog);
						_CsvLogger.Info("{0},{1}", _Device.ID, attLog.ToCsvString());
					}
				}

				// The log is cleared only after every record has been read; if clearing fails, the
				// caller gets no list, but the records remain both on the device and in the CSV
				// backup.
				if (!_ZkDevice.ClearGLog(_Device.Number))
				{
					throw new DeviceDataException(10077, "Unable delete attendance logs");
				}
			}
			finally
			{
				// Errors from re-enabling are swallowed so they cannot hide the original
				// exception, and Disconnect still runs.
				try
				{
					_ZkDevice.EnableDevice(_Device.Number, true);
				}
				catch { }

				Disconnect();
			}

			return attLogs;
		}

		/// <summary>
		/// Gets the att log count.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="Exceptions.DeviceConnectionException"></exception>
		private int GetAttLogCount()
		{
			int count = -1;
			// The count is left at -1 only when the call fails, and a failed call throws, so
			// callers always see a real count.
			if (!_ZkDevice.GetDeviceStatus(_Device.Number, 6, ref count))
			{
				throw new DeviceConnectionException(10074, "Unable to retrieve attendance log count.");
			}

			return count;
		}

		/// <summary>
		/// Synchronizes the time.
		/// </summary>
		/// <param name="newDateTime">The new date time.</param>
		/// <exception cref="Exceptions.DeviceConnectionException">
		/// </exception>
		public void SynchronizeTime(DateTime newDateTime)
		{
			// Checked before connecting, so a date before 2000, e.g. default(DateTime) with year
			// 1, never reaches the device.
			if (newDateTime.Year < 2000)
			{
				throw new DeviceDataException(10122, "Incorrect date. Date must be after year 2000");
			}

			Connect();

			try
			{
				// Date fields are sent exactly as given; no time-zone conversion happens here.
				if (!_ZkDevice.SetDeviceTime2(_Device.Number, newDateTime.Year,
					newDateTime.Month, newDateTime.Day, newDateTime.Hour, newDateTime.Minute, newDateTime.Second))
				{
					throw new DeviceConnectionException(10010, "Unable update date format.");
				}

				// RefreshData runs after a successful write, and its result is not checked.
				_ZkDevice.RefreshData(_Device.Number);
			}
			finally
			{
				Disconnect();
			}
		}

		/// <summary>
		/// Reads the users enrolled on the device, with their fingerprint templates.
		/// </summary>
		/// <returns></returns>
		public List<IDeviceUser> GetAllUsers()
		{
			Connect();
			// Whole seconds: the manager reads a backup's time to the second and deletes it by that time.
			DateTime now = DateTime.Now;
			DateTime downloadTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
			List<IDeviceUser> users = new List<IDeviceUser>();

			try
			{
				if (!_ZkDevice.EnableDevice(_Device.Number, false))
				{
					throw new DeviceConnectionException(10005, "Unable to disable the device");
				}

				if (!_ZkDevice.ReadAllUserID(_Device.Number))
				{
					throw new DeviceDataException(10078, "Unable to retrieve users.");
				}

				int enrollNumber = -1;
				string enrollNumStr = "";
				string name = "";
				string password = "";
				int privilege = -1;
				bool enabled = false;

				if (_IsTFTMachine)
				{
					// MakeUser reads each user's templates while the device is still disabled and
					// the connection is open.
					while (_ZkDevice.SSR_GetAllUserInfo(_Device.Number, out enrollNumStr, out name, out password, out privilege, out enabled))
					{
						users.Add(MakeUser(enrollNumStr, name, privilege, downloadTime));
					}
				}
				else
				{
					while (_ZkDevice.GetAllUserInfo(_Device.Number, ref enrollNumber, ref name, ref password, ref privilege, ref enabled))
					{
						users.Add(MakeUser(enrollNumber.ToString(), name, privilege, downloadTime));
					}
				}
			}
			finally
			{
				try
				{
					_ZkDevice.EnableDevice(_Device.Number, true);
				}
				catch { }

				Disconnect();
			}

			return users;
		}

		/// <summary>
		/// Makes a user, reading the templates of its ten fingers.
		/// </summary>
		private DeviceUser MakeUser(string enrollNumber, string name, int privilege, DateTime downloadTime)
		{
			List<string> templates = new List<string>();
			// Finger indexes run from 0 to 9 and fingers with no template are skipped, so a user
			// with three enrolled fingers gets three templates joined by semicolons, and a user
			// with none gets a null HandTemplate.
			for (int finger = 0; finger < 10; finger++)
			{
				int flag, length;
				string template;
				if (_ZkDevice.GetUserTmpExStr(_Device.Number, enrollNumber, finger, out flag, out template, out length))
				{
					templates.Add(template);
				}
			}

			// long.Parse throws on a non-numeric ID, which aborts GetAllUsers; the integer-ID path
			// always passes a string of digits.
			return new DeviceUser()
			{
				UserID = long.Parse(enrollNumber),
				UserName = name,
				Privilege = privilege,
				HandTemplate = templates.Count == 0 ? null : string.Join(";", templates),
				DownloadTime = downloadTime
			};
		}

		/// <summary>
		/// Deletes a user and all its enrolled data from the device.
		/// </summary>
		/// <param name="userID">The user ID.</param>
		public void DeleteUser(long userID)
		{
			Connect();

			try
			{
				// The older call repeats the device number as its third argument; the last
				// argument is the same in both calls.
				bool deleted = _IsTFTMachine
					? _ZkDevice.SSR_DeleteEnrollData(_Device.Number, userID.ToString(), 12)
					: _ZkDevice.DeleteEnrollData(_Device.Number, (int)userID, _Device.Number, 12);

				if (!deleted)
				{
					throw new DeviceDataException(10079, "Unable to delete user.");
				}

				_ZkDevice.RefreshData(_Device.Number);
			}
			finally
			{
				Disconnect();
			}
		}

		/// <summary>
		/// Writes the CSV header to attendance log backup csv.
		/// </summary>
		private void WriteCsvHeaderToBackup()
		{
			// The header is written only when the NLog target named AttendaceLogBackup is a
			// FileTarget whose file, rendered for the current time, does not exist yet; any
			// failure in the lookup just skips the header.
			FileTarget tg = null;

			try
			{
				tg = LogManager.Configuration.FindTargetByName("AttendaceLogBackup") as FileTarget;
			}
			catch
			{
				return;
			}
			
			if (tg == null)
			{
				return;
			}

			// A timestamped event lets date-based layouts in the file name render to the current
			// file.
			LogEventInfo le = new LogEventInfo() { TimeStamp = DateTime.Now };

			if (!File.Exists(tg.FileName.Render(le)))
			{
				_CsvLogger.Info("DeviceID,UserID,AttendanceTime,TACode,DownloadTime");
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Disconnect runs only on the first call that has disposing set to true; any later
			// call does nothing.
			if (!disposedValue)
			{
				if (disposing)
				{
					Disconnect();
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion
	}
}
