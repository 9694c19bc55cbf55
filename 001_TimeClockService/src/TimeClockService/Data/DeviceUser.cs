using System;

namespace TimeClockService.Data
{
	public interface IDeviceUser
	{
		long UserID { get; }
		string UserName { get; }
		int TimeZone { get; }
		int Threshold { get; }
		int Privilege { get; }
		string HandTemplate { get; }
		DateTime DownloadTime { get; }
	}

	/// <summary>
	/// A user enrolled on a device, as backed up into the database.
	/// </summary>
	public class DeviceUser : IDeviceUser
	{
		public long UserID { get; set; }
		public string UserName { get; set; }
		public int TimeZone { get; set; }
		public int Threshold { get; set; }
		public int Privilege { get; set; }
		public string HandTemplate { get; set; }
		public DateTime DownloadTime { get; set; }
	}
}
