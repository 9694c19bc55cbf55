/*
 * Holds one attendance punch read from a device and turns it into a CSV line. The punch time is
 * built from separate date and time parts, and both times are written with the invariant culture.
 */
using System;
using System.Globalization;

namespace TimeClockService.Data
{
	public interface IAttendanceLog
	{
		int UserID { get; }
		DateTime AttendanceTime { get; }
		byte TACode { get; }
		DateTime DownloadTime { get; }
		string ToCsvString();
	}

	/// <summary>
	/// One punch read from a device.
	/// </summary>
	public class AttendanceLog : IAttendanceLog
	{
		public int UserID { get; }
		public DateTime AttendanceTime { get; }
		public byte TACode { get; }
		public DateTime DownloadTime { get; }

		public AttendanceLog(int userID, byte taCode, int year, int month, int day, int hour, int minute, int second, DateTime downloadTime)
		{
			UserID = userID;
			TACode = taCode;
			// Invalid parts, such as month 13 or day 0, make the DateTime constructor throw, so no
			// log object is created.
			AttendanceTime = new DateTime(year, month, day, hour, minute, second);
			DownloadTime = downloadTime;
		}

		/// <summary>
		/// UserID,AttendanceTime,TACode,DownloadTime: the backup's columns after DeviceID.
		/// </summary>
		public string ToCsvString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1:yyyy-MM-dd HH:mm:ss},{2},{3:yyyy-MM-dd HH:mm:ss}",
				UserID, AttendanceTime, TACode, DownloadTime);
		}
	}
}
