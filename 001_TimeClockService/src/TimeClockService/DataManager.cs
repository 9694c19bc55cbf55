/*
 * Reads and writes the service's SQL Server data: schedule settings, active devices, attendance
 * logs, user backups and pending user deletions. Each database method opens its own SqlConnection
 * from the stored connection string, runs its stored procedure or query and closes it again, so
 * the calls share no state and need no particular order. GetSchedule turns a table of name/value
 * settings into a Schedule, and MakeSchedule falls back to defaults for missing or unparsable
 * entries. The licence-related methods hand their work to a ProtectionAssistant that is built on
 * every call with a new Crypto instance and the same connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using TimeClockService.Data;
using TimeClockService.Exceptions;
using System.IO;

namespace TimeClockService
{
	/// <summary>
	/// This class manages all database operations
	/// </summary>
	public class DataManager : IDataManager
	{
		/// <summary>
		/// The only state held; every call builds its own connection from this string.
		/// </summary>
		private readonly string _ConnectionString;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataManager"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		public DataManager(string connectionString)
		{
			_ConnectionString = connectionString;
		}

		/// <summary>
		/// Gets Schedule.
		/// </summary>
		/// <returns></returns>
		public ISchedule GetSchedule()
		{
			// Each row from PR_GetSettings becomes one (VariableName, VariableValue) pair;
			// MakeSchedule looks names up in this list and takes the first match if a name
			// repeats.
			List<Tuple<string, string>> lst = new List<Tuple<string, string>>();
			// Fill the List with values from database
			using (SqlConnection connection = new SqlConnection(_ConnectionString))
			{
				using (SqlCommand command = CreateCommand(connection, "PR_GetSettings", CommandType.StoredProcedure))
				{
					connection.Open();
					SqlDataReader oReader = command.ExecuteReader();

					while (oReader.Read())
					{
						lst.Add(MakeSetting(oReader));
					}

					connection.Close();
				}
			}

			return MakeSchedule(lst);
		}

		/// <summary>
		/// Makes Schedule object from the information present in list of tuples.
		/// </summary>
		/// <param name="lst">List of tuples.</param>
		/// <returns></returns>
		private Schedule MakeSchedule(List<Tuple<string, string>> lst)
		{
			// Get DownloadLogsInterval
			int downloadsInterval;
			// A missing or non-numeric DownloadLogsInterval falls back to 30 minutes; a stored
			// "15" gives an interval of 15 minutes.
			if (!int.TryParse(lst.FirstOrDefault(x => x.Item1 == "DownloadLogsInterval")?.Item2, out downloadsInterval))
			{
				downloadsInterval = 30;
			}

			Tuple<string, string> appIdTuple = lst.FirstOrDefault(x => x.Item1 == "ApplicationId");
			// The presence of an ApplicationId row, not its value, decides demo mode: an empty
			// value still gives IsDemo false, while a missing row gives true and a null
			// ApplicationId.
			bool isDemo = (appIdTuple == null);
			Schedule.SynchronizeServer server = Schedule.SynchronizeServer.Local;
			// A stored value such as "Database Server" loses " Server" so it parses as the member
			// Database; a missing row makes the argument null, and null or unknown text fails the
			// parse.
			if (!Enum.TryParse<Schedule.SynchronizeServer>(lst.FirstOrDefault(x => x.Item1 == "SynchronizeTimeWith")?.Item2?.Replace(" Server", ""), out server))
			{
				// TryParse writes the enum's default on failure, so Local has to be set again
				// here.
				server = Schedule.SynchronizeServer.Local;
			}
			Schedule sch = new Schedule()
			{
				DownloadLogsInterval = TimeSpan.FromMinutes(downloadsInterval),
				ApplicationId = appIdTuple?.Item2,
				IsDemo = isDemo,
				Server = server
			};
			// Get SynchronizationDayOfWeek
			string[] dowS = (lst.FirstOrDefault(x => x.Item1 == "SynchronizationDayOfWeek")?.Item2 ?? string.Empty).Split(';');
			// Day settings are semicolon-separated two-letter codes such as "MO;WE;FR"; a missing
			// setting splits into one empty entry that matches no day, so every day of that
			// operation is set false.
			FillOperationDays(sch, Schedule.Operation.Synchronize, dowS);

			// Get DownloadUsersDayOfWeek
			dowS = (lst.FirstOrDefault(x => x.Item1 == "DownloadUsersDayOfWeek")?.Item2 ?? string.Empty).Split(';');
			FillOperationDays(sch, Schedule.Operation.DownloadUsers, dowS);

			// Get DeleteUsersDayOfWeek
			dowS = (lst.FirstOrDefault(x => x.Item1 == "DeleteUsersDayOfWeek")?.Item2 ?? string.Empty).Split(';');
			FillOperationDays(sch, Schedule.Operation.DeleteUsers, dowS);

			// Get times
			TimeSpan time;
			// Each time replaces its OperationTimes entry only when it parses, e.g. "02:30" gives
			// 2 h 30 min; otherwise the entry is left untouched.
			if (TimeSpan.TryParse(lst.FirstOrDefault(x => x.Item1 == "SynchronizeTimeAt")?.Item2, out time))
			{
				sch.OperationTimes[Schedule.Operation.Synchronize] = time;
			}			
			if (TimeSpan.TryParse(lst.FirstOrDefault(x => x.Item1 == "DownloadUsersTimeAt")?.Item2, out time))
			{
				sch.OperationTimes[Schedule.Operation.DownloadUsers] = time;
			}			
			if (TimeSpan.TryParse(lst.FirstOrDefault(x => x.Item1 == "DeleteUsersTimeAt")?.Item2, out time))
			{
				sch.OperationTimes[Schedule.Operation.DeleteUsers] = time;
			}

			return sch;
		}		

		/// <summary>
		/// Fills the operation days.
		/// </summary>
		/// <param name="schedule">The schedule.</param>
		/// <param name="operation">The operation.</param>
		/// <param name="dow">The dow.</param>
		private void FillOperationDays(Schedule schedule, Schedule.Operation operation, string[] dow)
		{
			// Writes into the schedule's existing per-operation dictionary, so OperationDays must
			// already hold an entry for every operation. All seven days are assigned, each true
			// only if its code appears; matching ignores case but not spaces, so "mo" counts and "
			// MO" does not.
			Dictionary<DayOfWeek, bool> operationDays = schedule.OperationDays[operation];
			operationDays[DayOfWeek.Sunday] = dow.Any(x => x.Equals("SU", StringComparison.InvariantCultureIgnoreCase));
			operationDays[DayOfWeek.Monday] = dow.Any(x => x.Equals("MO", StringComparison.InvariantCultureIgnoreCase));
			operationDays[DayOfWeek.Tuesday] = dow.Any(x => x.Equals("TU", StringComparison.InvariantCultureIgnoreCase));
			operationDays[DayOfWeek.Wednesday] = dow.Any(x => x.Equals("WE", StringComparison.InvariantCultureIgnoreCase));
			operationDays[DayOfWeek.Thursday] = dow.Any(x => x.Equals("TH", StringComparison.InvariantCultureIgnoreCase));
			operationDays[DayOfWeek.Friday] = dow.Any(x => x.Equals("FR", StringComparison.InvariantCultureIgnoreCase));
			operationDays[DayOfWeek.Saturday] = dow.Any(x => x.Equals("SA", StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Gets a setting name and value from SqlDataReader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		private Tuple<string, string> MakeSetting(SqlDataReader reader)
		{
			// Both columns are read with GetString, so a NULL name or value throws instead of
			// producing a null pair.
			return Tuple.Create(reader.GetString(reader.GetOrdinal("VariableName")),
					reader.GetString(reader.GetOrdinal("VariableValue")));
		}

		/// <summary>
		/// Gets IDevice list.
		/// </summary>
		/// <returns></returns>
		public List<IDevice> GetDeviceList()
		{
			// TCP/IP devices come first in the list, then serial ones; both procedures run on the
			// same connection, which is closed after the first reader and reopened for the second.
			List<IDevice> deviceList = new List<IDevice>();

			using (SqlConnection connection = new SqlConnection(_ConnectionString))
			{
				using (SqlCommand command = CreateCommand(connection, "PR_GetActiveTcpIpDevices", CommandType.StoredProcedure))				
				{
					connection.Open();
					SqlDataReader oReader = command.ExecuteReader();

					while (oReader.Read())
					{
						deviceList.Add(MakeTcpIpDevice(oReader));
					}

					connection.Close();
				}

				using (SqlCommand command = CreateCommand(connection, "PR_GetActiveSerialDevices", CommandType.StoredProcedure))
				{
					connection.Open();
					SqlDataReader oReader = command.ExecuteReader();

					while (oReader.Read())
					{
						deviceList.Add(MakeSerialDevice(oReader));
					}

					connection.Close();
				}
			}

			return deviceList;
		}

		/// <summary>
		/// Makes tcp/ip device.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		private Device MakeTcpIpDevice(SqlDataReader reader)
		{
			// Timeout is read as a byte of seconds, so it ranges from 0 to 255 s; DevicePort is
			// read as an int and narrowed to ushort for the Device constructor.
			TcpIpConnection tcpIpConn = new TcpIpConnection()
			{
				IpOrHost = reader.GetString(reader.GetOrdinal("DeviceHost")),
				Timeout = TimeSpan.FromSeconds(reader.GetByte(reader.GetOrdinal("Timeout")))
			};

			Device tcpIpDevice =
				new Device(reader.GetString(reader.GetOrdinal("DeviceName")), tcpIpConn,
					(ushort)reader.GetInt32(reader.GetOrdinal("DevicePort")),
					reader.GetInt32(reader.GetOrdinal("DeviceNumber")))
				{
					ID = reader.GetInt32(reader.GetOrdinal("DeviceID")),
					TimeZoneId = reader.GetString(reader.GetOrdinal("TimeZoneID"))
				};

			return tcpIpDevice;
		}

		/// <summary>
		/// Makes serial device
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		private Device MakeSerialDevice(SqlDataReader reader)
		{
			// Reads the same columns as the TCP/IP path except that the host is replaced by
			// BaudRate, an int cast directly to the BaudRates enum, so the stored number must
			// equal one of its values.
			SerialConnection serialPortConn = new SerialConnection()
			{
				BaudRate = (SerialConnection.BaudRates)reader.GetInt32(reader.GetOrdinal("BaudRate")),
				Timeout = TimeSpan.FromSeconds(reader.GetByte(reader.GetOrdinal("Timeout")))
			};

			Device tcpIpDevice =
				new Device(reader.GetString(reader.GetOrdinal("DeviceName")), serialPortConn,
					(ushort)reader.GetInt32(reader.GetOrdinal("DevicePort")),
					reader.GetInt32(reader.GetOrdinal("DeviceNumber")))
				{
					ID = reader.GetInt32(reader.GetOrdinal("DeviceID")),
					TimeZoneId = reader.GetString(reader.GetOrdinal("TimeZoneID"))
				};

			return tcpIpDevice;
		}

		/// <summary>
		/// Downloads the disabled.
		/// </summary>
		/// <param name="interval">The interval.</param>
		/// <returns></returns>
		public bool DownloadDisabled(TimeSpan interval)
		{
			// Compares the time returned by GetRequest with the local clock; the result is true
			// once more than interval has passed, e.g. a value eight days old against a seven-day
			// interval gives true.
			TimeClockServiceManager.Protector.ProtectionAssistant protector = new TimeClockServiceManager.Protector.ProtectionAssistant(_ConnectionString, new TimeClockServiceManager.Protector.Crypto());
			DateTime val = protector.GetRequest();

			return DateTime.Now.Subtract(val) > interval;
		}

		/// <summary>
		/// Disables service.
		/// </summary>
		public void Disable()
		{
			TimeClockServiceManager.Protector.ProtectionAssistant protector = new TimeClockServiceManager.Protector.ProtectionAssistant(_ConnectionString, new TimeClockServiceManager.Protector.Crypto());
			// Disable and SetLastLoad differ only in the flag they pass: true here, false there.
			protector.SetLastLoad(true);
		}

		/// <summary>
		/// Sets the last load.
		/// </summary>
		public void SetLastLoad()
		{
			TimeClockServiceManager.Protector.ProtectionAssistant protector = new TimeClockServiceManager.Protector.ProtectionAssistant(_ConnectionString, new TimeClockServiceManager.Protector.Crypto());
			protector.SetLastLoad(false);
		}

		/// <summary>
		/// Gets how long the service has been offline.
		/// </summary>
		/// <returns></returns>
		public TimeSpan Offline()
		{
			TimeClockServiceManager.Protector.ProtectionAssistant protector = new TimeClockServiceManager.Protector.ProtectionAssistant(_ConnectionString, new TimeClockServiceManager.Protector.Crypto());

			// An exception from GetLastLoad is reported as ten days offline instead of being
			// thrown; the protector is built outside the try, so failures in its constructor still
			// propagate.
			try
			{
				DateTime dt = protector.GetLastLoad();
				DateTime now = DateTime.Now;

				return now.Subtract(dt);
			}
			catch
			{
				return TimeSpan.FromDays(10);
			}
		}

		/// <summary>
		/// Adds attendance log to the database.
		/// </summary>
		/// <param name="attLog">The att log.</param>
		/// <param name="deviceID">The device ID.</param>
		public void AddAttendanceLog(IAttendanceLog attLog, int deviceID)
		{
			using (SqlConnection connection = new SqlConnection(_ConnectionString))
			{
				using (SqlCommand command = CreateCommand(connection, "PR_AddAttLog", CommandType.StoredProcedure))
				{
					// Parameters are added before the connection opens; the IAttendanceLog
					// overload of SetParameters supplies the names that PR_AddAttLog expects.
					SetParameters(command, attLog, deviceID);
					connection.Open();
					// Execute the command.
					command.ExecuteNonQuery();
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Sets the parameters.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="attLog">The att log.</param>
		/// <param name="deviceID">The device ID.</param>
		private void SetParameters(SqlCommand command, IAttendanceLog attLog, int deviceID)
		{
			// AddWithValue infers each SQL type from the runtime value; @DeviceID comes from the
			// caller, not from the log.
			command.Parameters.AddWithValue("@DeviceUserID", attLog.UserID);
			command.Parameters.AddWithValue("@DeviceID", deviceID);
			command.Parameters.AddWithValue("@AttendanceTime", attLog.AttendanceTime);
			command.Parameters.AddWithValue("@TACode", attLog.TACode);
			command.Parameters.AddWithValue("@DownloadTime", attLog.DownloadTime);
		}

		/// <summary>
		/// Gets attendance log count for today.
		/// </summary>
		/// <returns></returns>
		public int GetAttendanceCountForToday()
		{
			int res;
			// Counts rows by the date part of DownloadTime, which means logs downloaded today by
			// local date, not logs whose attendance time falls today.
			string comText = @"SELECT COUNT(*) FROM AttendanceLogs WHERE CAST(DownloadTime AS date) = @Today";

			using (SqlConnection connection = new SqlConnection(_ConnectionString))
			{
				using (SqlCommand command = CreateCommand(connection, comText, CommandType.Text))
				{
					// DateTime.Today is local midnight, and it is compared with the column after
					// that column is cast to a date.
					command.Parameters.AddWithValue("@Today", DateTime.Today);
					connection.Open();
					// ExecuteScalar returns COUNT(*) as a boxed object, which Convert.ToInt32
					// unboxes.
					res = Convert.ToInt32(command.ExecuteScalar());
					connection.Close();
				}
			}

			return res;
		}

		/// <summary>
		/// Gets the UTC now.
		/// </summary>
		/// <returns></returns>
		public DateTime GetUtcNow(Schedule.SynchronizeServer syncServer)
		{
			// Only the Database option asks the server through PR_GetUtcDateTime; every other
			// value uses this machine's clock.
			if (syncServer == Schedule.SynchronizeServer.Database)
			{
				using (SqlConnection connection = new SqlConnection(_ConnectionString))
				{
					using (SqlCommand command = CreateCommand(connection, "PR_GetUtcDateTime", CommandType.StoredProcedure))
					{
						connection.Open();
						// Returning inside the using blocks still disposes the command and the
						// connection.
						return Convert.ToDateTime(command.ExecuteScalar());
					}
				}
			}
			return DateTime.UtcNow;
		}

		/// <summary>
		/// Adds the user backup.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <param name="deviceID">The device ID.</param>
		public void AddUserBackup(IDeviceUser user, int deviceID)
		{
			using (SqlConnection connection = new SqlConnection(_ConnectionString))
			{
				using (SqlCommand command = CreateCommand(connection, "PR_AddUserBackup", CommandType.StoredProcedure))
				{
					// Picks the IDeviceUser overload, whose parameter names match
					// PR_AddUserBackup.
					SetParameters(command, user, deviceID);
					connection.Open();
					// Execute the command.
					command.ExecuteNonQuery();
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Sets the parameters.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="user">The user.</param>
		/// <param name="deviceID">The device ID.</param>
		private void SetParameters(SqlCommand command, IDeviceUser user, int deviceID)
		{
			// @DownloadDateTime carries the user's DownloadTime; for users read by
			// DeviceManager.GetAllUsers this is a whole-second stamp shared by one download.
			command.Parameters.AddWithValue("@DeviceID", deviceID);
			command.Parameters.AddWithValue("@UserID", user.UserID);
			command.Parameters.AddWithValue("@UserName", user.UserName);
			command.Parameters.AddWithValue("@TimeZone", user.TimeZone);
			command.Parameters.AddWithValue("@Threshold", user.Threshold);
			command.Parameters.AddWithValue("@Privilege", user.Privilege);
			command.Parameters.AddWithValue("@HandTemplate", user.HandTemplate);
			command.Parameters.AddWithValue("@DownloadDateTime", user.DownloadTime);
		}

		/// <summary>
		/// Gets users to be deleted.
		/// </summary>
		/// <param name="deviceID">The device ID.</param>
		/// <returns></returns>
		public List<long> GetUsersToDelete(int deviceID)
		{
			// Collects the UserID values that PR_GetUsersToDelete returns for this device, read as
			// 64-bit integers; an empty list means there is nothing to delete.
			List<long> res = new List<long>();

			using (SqlConnection connection = new SqlConnection(_ConnectionString))
			{
				using (SqlCommand command = CreateCommand(connection, "PR_GetUsersToDelete", CommandType.StoredProcedure))
				{
					command.Parameters.AddWithValue("@DeviceID", deviceID);
					connection.Open();

					SqlDataReader oReader = command.ExecuteReader();

					while (oReader.Read())
					{
						res.Add(oReader.GetInt64(oReader.GetOrdinal("UserID")));
					}

					connection.Close();
				}
			}

			return res;
		}

		/// <summary>
		/// Confirm User's delete.
		/// </summary>
		/// <param name="deviceID">The device ID.</param>
		/// <param name="userID">The user ID.</param>
		public void ConfirmDeleteUser(int deviceID, long userID)
		{
			// Sends the device and user pair to PR_ConfirmDeleteUser; nothing is read back, so the
			// caller cannot tell whether any row changed.
			using (SqlConnection connection = new SqlConnection(_ConnectionString))
			{
				using (SqlCommand command = CreateCommand(connection, "PR_ConfirmDeleteUser", CommandType.StoredProcedure))
				{
					command.Parameters.AddWithValue("@DeviceID", deviceID);
					command.Parameters.AddWithValue("@UserID", userID);

					connection.Open();

					command.ExecuteNonQuery();

					connection.Close();
				}
			}
		}

		/// <summary>
		/// Creates the command.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="procedureName">Name of the procedure.</param>
		/// <param name="commandType">Type of the command.</param>
		/// <returns></returns>
		private SqlCommand CreateCommand(SqlConnection connection, string procedureName,
			CommandType commandType = CommandType.StoredProcedure)
		{
			// The caller still has to open the connection; the type defaults to StoredProcedure,
			// and GetAttendanceCountForToday passes Text for its inline query.
			return new SqlCommand(procedureName, connection) { CommandType = commandType };
		}
	}
}
