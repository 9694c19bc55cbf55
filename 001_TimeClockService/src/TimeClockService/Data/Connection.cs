/*
 * Connects the SDK object to a time clock and disconnects it. Connect calls the subclass's Open,
 * which opens either a network link by host and port or a serial link by COM port, machine number
 * and baud rate. A false result from Open becomes a DeviceConnectionException with code 10001.
 */
using System;
using TimeClockService.Exceptions;
using zkemkeeper;

namespace TimeClockService.Data
{
	/// <summary>
	/// How the SDK reaches a device.
	/// </summary>
	public abstract class Connection
	{
		public TimeSpan Timeout { get; set; }

		public void Connect(CZKEMClass zk, ushort port, int number)
		{
			if (!Open(zk, port, number))
			{
				throw new DeviceConnectionException(10001, "Unable to connect to the device.");
			}
		}

		public void Disconnect(CZKEMClass zk)
		{
			zk?.Disconnect();
		}

		protected abstract bool Open(CZKEMClass zk, ushort port, int number);
	}

	public class TcpIpConnection : Connection
	{
		public string IpOrHost { get; set; }

		protected override bool Open(CZKEMClass zk, ushort port, int number)
		{
			return zk.Connect_Net(IpOrHost, port);
		}
	}

	public class SerialConnection : Connection
	{
		public enum BaudRates
		{
			BR300 = 300,
			BR600 = 600,
			BR1200 = 1200,
			BR2400 = 2400,
			BR4800 = 4800,
			BR9600 = 9600,
			BR19200 = 19200,
			BR28800 = 28800,
			BR38400 = 38400,
			BR56000 = 56000,
			BR57600 = 57600,
			BR115200 = 115200
		}

		public BaudRates BaudRate { get; set; }

		protected override bool Open(CZKEMClass zk, ushort port, int number)
		{
			// Each enum member's value is the baud rate itself, so the cast passes, for example,
			// 9600 for BR9600.
			return zk.Connect_Com(port, number, (int)BaudRate);
		}
	}
}
