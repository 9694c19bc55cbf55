using System;

namespace TimeClockService.Exceptions
{
	/// <summary>
	/// A device could not be reached, or refused a command.
	/// </summary>
	public class DeviceConnectionException : Exception
	{
		public int Code { get; }

		public DeviceConnectionException(int code, string message) : base(message)
		{
			Code = code;
		}
	}

	/// <summary>
	/// A device answered, but its data could not be read, written or accepted.
	/// </summary>
	public class DeviceDataException : Exception
	{
		public int Code { get; }

		public DeviceDataException(int code, string message) : base(message)
		{
			Code = code;
		}
	}
}
