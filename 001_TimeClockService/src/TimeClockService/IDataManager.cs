/*
 * Declares the storage that TimeClockService uses each cycle: it reads the schedule and devices
 * from it and writes logs, user backups and licence state to it.
 */
using System;
using System.Collections.Generic;
using TimeClockService.Data;

namespace TimeClockService
{
	public interface IDataManager
	{
		ISchedule GetSchedule();
		List<IDevice> GetDeviceList();
		bool DownloadDisabled(TimeSpan interval);
		void Disable();
		void SetLastLoad();
		TimeSpan Offline();
		void AddAttendanceLog(IAttendanceLog attLog, int deviceID);
		DateTime GetUtcNow(Schedule.SynchronizeServer syncServer);
		void AddUserBackup(IDeviceUser user, int deviceID);
		List<long> GetUsersToDelete(int deviceID);
		void ConfirmDeleteUser(int deviceID, long userID);
	}
}
