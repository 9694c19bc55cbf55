/*
 * Declares the per-device calls the service makes: reading logs and users, setting the clock and
 * deleting a user.
 */
using System;
using System.Collections.Generic;
using TimeClockService.Data;

namespace TimeClockService
{
	public interface IDeviceManager
	{
		List<IAttendanceLog> GetAllAttendanceLogs();
		void SynchronizeTime(DateTime newDateTime);
		List<IDeviceUser> GetAllUsers();
		void DeleteUser(long userID);
	}
}
