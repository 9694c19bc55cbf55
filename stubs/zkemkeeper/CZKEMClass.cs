// Stand-in for the ZK time clock SDK (COM class CZKEMClass of zkemkeeper). It is not the SDK: it
// simulates devices with plain files, and holds only the members the project calls.
//
// The folder named by the environment variable ZKEM_DEVICES holds one sub-folder per device:
// "<host>_<port>" for a TCP/IP device, "COM<n>" for a serial one. A device whose folder is
// missing does not connect. In a device folder:
//   tft            an empty file marking a TFT device (SSR_ calls, string user IDs)
//   attlog.txt     attendance log, a line each: UserID,VerifyMode,InOutMode,yyyy-MM-dd HH:mm:ss,WorkCode
//   users.txt      users, a line each: UserID,Name,Password,Privilege,Enabled
//   templates.txt  fingerprint templates, a line each: UserID,FingerIndex,Template
//   clock.txt      the device's clock as last set: yyyy-MM-dd HH:mm:ss
//   connected      present while a connection to the device is open
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace zkemkeeper
{
	public class CZKEMClass
	{
		private const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

		private string _Folder;
		private readonly Queue<string[]> _Logs = new Queue<string[]>();
		private readonly Queue<string[]> _Users = new Queue<string[]>();

		public bool Connect_Net(string IPAdd, int Portl)
		{
			return Open(IPAdd + "_" + Portl);
		}

		public bool Connect_Com(int ComPort, int MachineNumber, int BaudRate)
		{
			// The machine number and baud rate are ignored. The port number alone picks the device
			// folder.
			return Open("COM" + ComPort);
		}

		public void Disconnect()
		{
			if (_Folder != null)
			{
				File.Delete(Path.Combine(_Folder, "connected"));
			}

			_Folder = null;
		}

		public bool IsTFTMachine(int dwMachineNumber)
		{
			return _Folder != null && File.Exists(Path.Combine(_Folder, "tft"));
		}

		public bool EnableDevice(int dwMachineNumber, bool bFlag)
		{
			// Nothing is enabled or disabled. The call only reports whether a device is connected.
			return _Folder != null;
		}

		public bool RefreshData(int dwMachineNumber)
		{
			return _Folder != null;
		}

		/// <summary>
		/// Only status 6, the number of attendance records, is known.
		/// </summary>
		public bool GetDeviceStatus(int dwMachineNumber, int dwStatus, ref int dwValue)
		{
			// Only status 6 is answered. The SDK knows other status numbers, and those fail here.
			if (_Folder == null || dwStatus != 6)
			{
				return false;
			}

			dwValue = Lines("attlog.txt").Count;
			return true;
		}

		public bool ReadAllGLogData(int dwMachineNumber)
		{
			return Load("attlog.txt", _Logs);
		}

		public bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode,
			out int dwInOutMode, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute,
			out int dwSecond, ref int dwWorkCode)
		{
			dwEnrollNumber = null;
			dwVerifyMode = dwInOutMode = dwYear = dwMonth = dwDay = dwHour = dwMinute = dwSecond = 0;
			if (!IsTFTMachine(dwMachineNumber) || _Logs.Count == 0)
			{
				return false;
			}

			string[] log = _Logs.Dequeue();
			dwEnrollNumber = log[0];
			ReadLog(log, out dwVerifyMode, out dwInOutMode, out dwYear, out dwMonth, out dwDay, out dwHour, out dwMinute, out dwSecond, out dwWorkCode);
			return true;
		}

		public bool GetGeneralExtLogData(int dwMachineNumber, ref int dwEnrollNumber, ref int dwVerifyMode,
			ref int dwInOutMode, ref int dwYear, ref int dwMonth, ref int dwDay, ref int dwHour, ref int dwMinute,
			ref int dwSecond, ref int dwWorkCode, ref int dwReserved)
		{
			if (_Folder == null || IsTFTMachine(dwMachineNumber) || _Logs.Count == 0)
			{
				return false;
			}

			string[] log = _Logs.Dequeue();
			dwEnrollNumber = int.Parse(log[0], CultureInfo.InvariantCulture);
			ReadLog(log, out dwVerifyMode, out dwInOutMode, out dwYear, out dwMonth, out dwDay, out dwHour, out dwMinute, out dwSecond, out dwWorkCode);
			dwReserved = 0;
			return true;
		}

		public bool ClearGLog(int dwMachineNumber)
		{
			return Save("attlog.txt", new List<string>());
		}

		public bool SetDeviceTime2(int dwMachineNumber, int dwYear, int dwMonth, int dwDay, int dwHour, int dwMinute, int dwSecond)
		{
			// The time is only written to clock.txt. Nothing reads it back or lets it run.
			DateTime time = new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond);
			return Save("clock.txt", new List<string> { time.ToString(TIME_FORMAT, CultureInfo.InvariantCulture) });
		}

		public bool ReadAllUserID(int dwMachineNumber)
		{
			return Load("users.txt", _Users);
		}

		public bool SSR_GetAllUserInfo(int dwMachineNumber, out string dwEnrollNumber, out string Name, out string Password,
			out int Privilege, out bool Enabled)
		{
			dwEnrollNumber = Name = Password = null;
			Privilege = 0;
			Enabled = false;
			if (!IsTFTMachine(dwMachineNumber) || _Users.Count == 0)
			{
				return false;
			}

			string[] user = _Users.Dequeue();
			dwEnrollNumber = user[0];
			ReadUser(user, out Name, out Password, out Privilege, out Enabled);
			return true;
		}

		public bool GetAllUserInfo(int dwMachineNumber, ref int dwEnrollNumber, ref string Name, ref string Password,
			ref int Privilege, ref bool Enabled)
		{
			if (_Folder == null || IsTFTMachine(dwMachineNumber) || _Users.Count == 0)
			{
				return false;
			}

			string[] user = _Users.Dequeue();
			dwEnrollNumber = int.Parse(user[0], CultureInfo.InvariantCulture);
			ReadUser(user, out Name, out Password, out Privilege, out Enabled);
			return true;
		}

		public bool GetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, out int Flag,
			out string TmpData, out int TmpLength)
		{
			string[] template = _Folder == null ? null : Lines("templates.txt").Select(l => l.Split(','))
				.FirstOrDefault(t => t[0] == dwEnrollNumber && t[1] == dwFingerIndex.ToString(CultureInfo.InvariantCulture));
			Flag = template == null ? 0 : 1;
			TmpData = template?[2];
			TmpLength = TmpData?.Length ?? 0;
			return template != null;
		}

		public bool SSR_DeleteEnrollData(int dwMachineNumber, string dwEnrollNumber, int dwBackupNumber)
		{
			// dwBackupNumber is ignored: the user line and all of their templates are removed,
			// where the SDK deletes only the data that number selects.
			return IsTFTMachine(dwMachineNumber) && DeleteUser(dwEnrollNumber);
		}

		public bool DeleteEnrollData(int dwMachineNumber, int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
		{
			return _Folder != null && !IsTFTMachine(dwMachineNumber)
				&& DeleteUser(dwEnrollNumber.ToString(CultureInfo.InvariantCulture));
		}

		private bool Open(string deviceName)
		{
			string root = Environment.GetEnvironmentVariable("ZKEM_DEVICES");
			string folder = string.IsNullOrEmpty(root) ? null : Path.Combine(root, deviceName);
			_Folder = folder != null && Directory.Exists(folder) ? folder : null;
			return Save("connected", new List<string> { "open" });
		}

		private List<string> Lines(string file)
		{
			string path = Path.Combine(_Folder, file);
			return File.Exists(path)
				? File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToList()
				: new List<string>();
		}

		private bool Load(string file, Queue<string[]> queue)
		{
			queue.Clear();
			if (_Folder == null)
			{
				return false;
			}

			foreach (string line in Lines(file))
			{
				queue.Enqueue(line.Split(','));
			}

			return true;
		}

		private bool Save(string file, List<string> lines)
		{
			if (_Folder == null)
			{
				return false;
			}

			File.WriteAllLines(Path.Combine(_Folder, file), lines);
			return true;
		}

		private bool DeleteUser(string enrollNumber)
		{
			List<string> users = Lines("users.txt");
			int removed = users.RemoveAll(l => l.Split(',')[0] == enrollNumber);
			if (removed == 0)
			{
				return false;
			}

			Save("users.txt", users);
			Save("templates.txt", Lines("templates.txt").Where(l => l.Split(',')[0] != enrollNumber).ToList());
			return true;
		}

		private static void ReadLog(string[] log, out int verifyMode, out int inOutMode, out int year, out int month,
			out int day, out int hour, out int minute, out int second, out int workCode)
		{
			DateTime time = DateTime.ParseExact(log[3], TIME_FORMAT, CultureInfo.InvariantCulture);
			verifyMode = int.Parse(log[1], CultureInfo.InvariantCulture);
			inOutMode = int.Parse(log[2], CultureInfo.InvariantCulture);
			year = time.Year;
			month = time.Month;
			day = time.Day;
			hour = time.Hour;
			minute = time.Minute;
			second = time.Second;
			workCode = int.Parse(log[4], CultureInfo.InvariantCulture);
		}

		private static void ReadUser(string[] user, out string name, out string password, out int privilege, out bool enabled)
		{
			name = user[1];
			password = user[2];
			privilege = int.Parse(user[3], CultureInfo.InvariantCulture);
			enabled = bool.Parse(user[4]);
		}
	}
}
