namespace TimeClockService.Data
{
	public interface IDevice
	{
		int ID { get; }
		string Name { get; }
		Connection Connection { get; }
		ushort Port { get; }
		int Number { get; }
		string TimeZoneId { get; }
	}

	/// <summary>
	/// A time clock: how to reach it (connection and port) and its machine number.
	/// </summary>
	public class Device : IDevice
	{
		public int ID { get; set; }
		public string Name { get; }
		public Connection Connection { get; }
		/// <summary>
		/// The TCP port for network devices, the COM port number for serial devices.
		/// </summary>
		public ushort Port { get; }
		public int Number { get; }
		public string TimeZoneId { get; set; }

		public Device(string name, Connection connection, ushort port, int number)
		{
			Name = name;
			Connection = connection;
			Port = port;
			Number = number;
		}
	}
}
