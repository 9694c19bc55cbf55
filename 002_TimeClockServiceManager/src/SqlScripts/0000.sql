-- TimeClockData, revision 1: the tables, the default settings and the procedures that the service
-- (DataManager), the manager (DataService) and ProtectionAssistant call.

CREATE TABLE [dbo].[Devices](
	[DeviceID] [int] NOT NULL CONSTRAINT [PK_Devices] PRIMARY KEY,
	[Active] [bit] NOT NULL,
	[DeviceName] [nvarchar](100) NOT NULL,
	[DeviceHost] [nvarchar](250) NULL,
	[DevicePort] [int] NOT NULL,
	[BaudRate] [int] NULL,
	[DeviceNumber] [int] NOT NULL,
	[Timeout] [tinyint] NOT NULL,
	[TimeZoneID] [nvarchar](100) NOT NULL
)
GO

CREATE TABLE [dbo].[AttendanceLogs](
	[AttendanceLogID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_AttendanceLogs] PRIMARY KEY,
	[DeviceUserID] [int] NOT NULL,
	[DeviceID] [int] NOT NULL CONSTRAINT [FK_AttendanceLogs_Devices] REFERENCES [dbo].[Devices] ([DeviceID]),
	[AttendanceTime] [datetime] NOT NULL,
	[TACode] [tinyint] NOT NULL,
	[DownloadTime] [datetime] NOT NULL
)
GO

CREATE TABLE [dbo].[Settings](
	[VariableName] [nvarchar](50) NOT NULL CONSTRAINT [PK_Settings] PRIMARY KEY,
	[VariableValue] [nvarchar](2000) NULL,
	[Description] [nvarchar](250) NULL
)
GO

CREATE TABLE [dbo].[UserBackups](
	[DeviceID] [int] NOT NULL CONSTRAINT [FK_UserBackups_Devices] REFERENCES [dbo].[Devices] ([DeviceID]),
	[UserID] [bigint] NOT NULL,
	[UserName] [nvarchar](100) NULL,
	[TimeZone] [int] NOT NULL,
	[Threshold] [int] NOT NULL,
	[Privilege] [tinyint] NOT NULL,
	[HandTemplate] [nvarchar](max) NULL,
	[BackupOn] [datetime] NOT NULL,
	CONSTRAINT [PK_UserBackups] PRIMARY KEY ([DeviceID], [UserID], [BackupOn])
)
GO

-- Users to delete from a device: rows are added by hand, the service deletes each user on its
-- device and confirms by removing the row.
CREATE TABLE [dbo].[UsersToDelete](
	[DeviceID] [int] NOT NULL CONSTRAINT [FK_UsersToDelete_Devices] REFERENCES [dbo].[Devices] ([DeviceID]),
	[UserID] [bigint] NOT NULL,
	CONSTRAINT [PK_UsersToDelete] PRIMARY KEY ([DeviceID], [UserID])
)
GO

-- Encrypted times of the licence and trial rules (ProtectionAssistant).
CREATE TABLE [dbo].[Protection](
	[Name] [nvarchar](50) NOT NULL CONSTRAINT [PK_Protection] PRIMARY KEY,
	[Value] [nvarchar](500) NOT NULL
)
GO

INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'DownloadLogsInterval', N'30', N'Minutes between two downloads of the attendance logs');
INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'SynchronizationDayOfWeek', N'MO;TU;WE;TH;FR;SA;SU', N'Days on which the devices'' clocks are set');
INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'SynchronizeTimeAt', N'02:00:00', N'Time of day at which the devices'' clocks are set');
INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'SynchronizeTimeWith', N'Local Server', N'Clock the devices are set from: Local Server or Database Server');
INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'DownloadUsersDayOfWeek', N'SU', N'Days on which the devices'' users are backed up');
INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'DownloadUsersTimeAt', N'03:00:00', N'Time of day at which the devices'' users are backed up');
INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'DeleteUsersDayOfWeek', N'MO;TU;WE;TH;FR;SA;SU', N'Days on which the users listed for deletion are deleted');
INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'DeleteUsersTimeAt', N'04:00:00', N'Time of day at which the users listed for deletion are deleted');
INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (N'TotalBackups', N'10', N'Number of user backup dates kept');
GO

CREATE PROCEDURE [dbo].[PR_GetSettings]
AS
BEGIN
	SELECT [VariableName], [VariableValue], [Description] FROM [dbo].[Settings];
END
GO

CREATE PROCEDURE [dbo].[PR_AddSettings]
	@VariableName nvarchar(50),
	@VariableValue nvarchar(2000),
	@Description nvarchar(250) = NULL
AS
BEGIN
	INSERT INTO [dbo].[Settings] ([VariableName], [VariableValue], [Description]) VALUES (@VariableName, @VariableValue, @Description);
END
GO

-- A NULL description keeps the one stored.
CREATE PROCEDURE [dbo].[PR_UpdateSettings]
	@VariableName nvarchar(50),
	@VariableValue nvarchar(2000),
	@Description nvarchar(250) = NULL
AS
BEGIN
	UPDATE [dbo].[Settings] SET [VariableValue] = @VariableValue, [Description] = ISNULL(@Description, [Description])
	WHERE [VariableName] = @VariableName;
END
GO

CREATE PROCEDURE [dbo].[PR_GetActiveTcpIpDevices]
AS
BEGIN
	SELECT [DeviceID], [DeviceName], [DeviceHost], [DevicePort], [DeviceNumber], [Timeout], [TimeZoneID]
	FROM [dbo].[Devices] WHERE [Active] = 1 AND [BaudRate] IS NULL;
END
GO

CREATE PROCEDURE [dbo].[PR_GetActiveSerialDevices]
AS
BEGIN
	SELECT [DeviceID], [DeviceName], [BaudRate], [DevicePort], [DeviceNumber], [Timeout], [TimeZoneID]
	FROM [dbo].[Devices] WHERE [Active] = 1 AND [BaudRate] IS NOT NULL;
END
GO

CREATE PROCEDURE [dbo].[PR_GetAllActiveDevices]
AS
BEGIN
	SELECT [DeviceID], [DeviceName], [DeviceHost], [DevicePort], [DeviceNumber], [Timeout], [TimeZoneID]
	FROM [dbo].[Devices] WHERE [Active] = 1;
END
GO

CREATE PROCEDURE [dbo].[PR_GetAllDevices]
AS
BEGIN
	SELECT [DeviceID], [Active], [DeviceName], [DeviceHost], [DevicePort], [BaudRate], [DeviceNumber], [Timeout], [TimeZoneID]
	FROM [dbo].[Devices];
END
GO

CREATE PROCEDURE [dbo].[PR_GetNextDeviceId]
AS
BEGIN
	SELECT ISNULL(MAX([DeviceID]), 0) + 1 AS [ID] FROM [dbo].[Devices];
END
GO

CREATE PROCEDURE [dbo].[PR_AddTcpIpDevice]
	@DeviceID int,
	@Active bit,
	@DeviceName nvarchar(100),
	@DeviceHost nvarchar(250),
	@DevicePort int,
	@DeviceNumber int,
	@Timeout tinyint,
	@TimeZoneID nvarchar(100)
AS
BEGIN
	INSERT INTO [dbo].[Devices] ([DeviceID], [Active], [DeviceName], [DeviceHost], [DevicePort], [BaudRate], [DeviceNumber], [Timeout], [TimeZoneID])
	VALUES (@DeviceID, @Active, @DeviceName, @DeviceHost, @DevicePort, NULL, @DeviceNumber, @Timeout, @TimeZoneID);
END
GO

CREATE PROCEDURE [dbo].[PR_AddSerialDevice]
	@DeviceID int,
	@Active bit,
	@DeviceName nvarchar(100),
	@BaudRate int,
	@DevicePort int,
	@DeviceNumber int,
	@Timeout tinyint,
	@TimeZoneID nvarchar(100)
AS
BEGIN
	INSERT INTO [dbo].[Devices] ([DeviceID], [Active], [DeviceName], [DeviceHost], [DevicePort], [BaudRate], [DeviceNumber], [Timeout], [TimeZoneID])
	VALUES (@DeviceID, @Active, @DeviceName, NULL, @DevicePort, @BaudRate, @DeviceNumber, @Timeout, @TimeZoneID);
END
GO

CREATE PROCEDURE [dbo].[PR_UpdateTcpIpDevice]
	@DeviceID int,
	@Active bit,
	@DeviceName nvarchar(100),
	@DeviceHost nvarchar(250),
	@DevicePort int,
	@DeviceNumber int,
	@Timeout tinyint,
	@TimeZoneID nvarchar(100)
AS
BEGIN
	UPDATE [dbo].[Devices] SET [Active] = @Active, [DeviceName] = @DeviceName, [DeviceHost] = @DeviceHost, [DevicePort] = @DevicePort,
		[BaudRate] = NULL, [DeviceNumber] = @DeviceNumber, [Timeout] = @Timeout, [TimeZoneID] = @TimeZoneID
	WHERE [DeviceID] = @DeviceID;
END
GO

CREATE PROCEDURE [dbo].[PR_UpdateSerialDevice]
	@DeviceID int,
	@Active bit,
	@DeviceName nvarchar(100),
	@BaudRate int,
	@DevicePort int,
	@DeviceNumber int,
	@Timeout tinyint,
	@TimeZoneID nvarchar(100)
AS
BEGIN
	UPDATE [dbo].[Devices] SET [Active] = @Active, [DeviceName] = @DeviceName, [DeviceHost] = NULL, [DevicePort] = @DevicePort,
		[BaudRate] = @BaudRate, [DeviceNumber] = @DeviceNumber, [Timeout] = @Timeout, [TimeZoneID] = @TimeZoneID
	WHERE [DeviceID] = @DeviceID;
END
GO

-- A device that has downloaded attendance logs is kept: the error's state 31 tells the manager why.
CREATE PROCEDURE [dbo].[PR_DeleteDevice]
	@DeviceId int
AS
BEGIN
	IF EXISTS (SELECT * FROM [dbo].[AttendanceLogs] WHERE [DeviceID] = @DeviceId)
	BEGIN
		RAISERROR (N'The device has attendance logs and cannot be deleted.', 16, 31);
		RETURN;
	END
	DELETE FROM [dbo].[UsersToDelete] WHERE [DeviceID] = @DeviceId;
	DELETE FROM [dbo].[UserBackups] WHERE [DeviceID] = @DeviceId;
	DELETE FROM [dbo].[Devices] WHERE [DeviceID] = @DeviceId;
END
GO

CREATE PROCEDURE [dbo].[PR_AddAttLog]
	@DeviceUserID int,
	@DeviceID int,
	@AttendanceTime datetime,
	@TACode tinyint,
	@DownloadTime datetime
AS
BEGIN
	INSERT INTO [dbo].[AttendanceLogs] ([DeviceUserID], [DeviceID], [AttendanceTime], [TACode], [DownloadTime])
	VALUES (@DeviceUserID, @DeviceID, @AttendanceTime, @TACode, @DownloadTime);
END
GO

-- Both dates are whole days and both are included.
CREATE PROCEDURE [dbo].[PR_GetRangeAttendanceLog]
	@DateFrom datetime,
	@DateTo datetime
AS
BEGIN
	SELECT a.[AttendanceLogID], a.[AttendanceTime], a.[DeviceID], d.[Active], d.[DeviceNumber], d.[DeviceHost], d.[DeviceName],
		d.[DevicePort], d.[Timeout], a.[DeviceUserID], a.[TACode], a.[DownloadTime]
	FROM [dbo].[AttendanceLogs] a INNER JOIN [dbo].[Devices] d ON d.[DeviceID] = a.[DeviceID]
	WHERE CAST(a.[AttendanceTime] AS date) >= CAST(@DateFrom AS date) AND CAST(a.[AttendanceTime] AS date) <= CAST(@DateTo AS date)
	ORDER BY a.[AttendanceTime];
END
GO

CREATE PROCEDURE [dbo].[PR_GetUtcDateTime]
AS
BEGIN
	SELECT GETUTCDATE() AS [UtcDateTime];
END
GO

-- Keeps the backups of the newest TotalBackups dates only.
CREATE PROCEDURE [dbo].[PR_AddUserBackup]
	@DeviceID int,
	@UserID bigint,
	@UserName nvarchar(100),
	@TimeZone int,
	@Threshold int,
	@Privilege tinyint,
	@HandTemplate nvarchar(max) = NULL,
	@DownloadDateTime datetime
AS
BEGIN
	DECLARE @TotalBackups int;
	INSERT INTO [dbo].[UserBackups] ([DeviceID], [UserID], [UserName], [TimeZone], [Threshold], [Privilege], [HandTemplate], [BackupOn])
	VALUES (@DeviceID, @UserID, @UserName, @TimeZone, @Threshold, @Privilege, @HandTemplate, @DownloadDateTime);
	SET @TotalBackups = (SELECT CAST([VariableValue] AS int) FROM [dbo].[Settings] WHERE [VariableName] = N'TotalBackups');
	DELETE FROM [dbo].[UserBackups]
	WHERE (SELECT COUNT(DISTINCT CAST(b.[BackupOn] AS date)) FROM [dbo].[UserBackups] b
		WHERE CAST(b.[BackupOn] AS date) > CAST([dbo].[UserBackups].[BackupOn] AS date)) >= @TotalBackups;
END
GO

CREATE PROCEDURE [dbo].[PR_GetAllBackupDates]
AS
BEGIN
	SELECT DISTINCT CAST([BackupOn] AS date) AS [BackupDate] FROM [dbo].[UserBackups] ORDER BY [BackupDate] DESC;
END
GO

-- The backups of one date; the devices' users carry neither password, card number nor face here.
CREATE PROCEDURE [dbo].[PR_GetUserBackups]
	@DownloadDate datetime
AS
BEGIN
	SELECT b.[DeviceID], d.[DeviceName], b.[UserID], b.[UserName], b.[Privilege], CAST(NULL AS int) AS [Password],
		CAST(NULL AS bigint) AS [CardNumber], CAST(NULL AS nvarchar(100)) AS [Face], b.[HandTemplate] AS [Fingerprints], b.[BackupOn]
	FROM [dbo].[UserBackups] b INNER JOIN [dbo].[Devices] d ON d.[DeviceID] = b.[DeviceID]
	WHERE CAST(b.[BackupOn] AS date) = CAST(@DownloadDate AS date)
	ORDER BY b.[DeviceID], b.[UserID];
END
GO

-- Each user's newest backup.
CREATE PROCEDURE [dbo].[PR_GetLatestBackups]
AS
BEGIN
	SELECT b.[DeviceID], d.[DeviceName], b.[UserID], b.[UserName], b.[Privilege], CAST(NULL AS int) AS [Password],
		CAST(NULL AS bigint) AS [CardNumber], CAST(NULL AS nvarchar(100)) AS [Face], b.[HandTemplate] AS [Fingerprints], b.[BackupOn]
	FROM [dbo].[UserBackups] b INNER JOIN [dbo].[Devices] d ON d.[DeviceID] = b.[DeviceID]
	WHERE b.[BackupOn] = (SELECT MAX(l.[BackupOn]) FROM [dbo].[UserBackups] l WHERE l.[DeviceID] = b.[DeviceID] AND l.[UserID] = b.[UserID])
	ORDER BY b.[DeviceID], b.[UserID];
END
GO

CREATE PROCEDURE [dbo].[PR_DeleteUserBackup]
	@DeviceID int,
	@UserID bigint,
	@DownloadDate datetime
AS
BEGIN
	DELETE FROM [dbo].[UserBackups] WHERE [DeviceID] = @DeviceID AND [UserID] = @UserID AND [BackupOn] = @DownloadDate;
END
GO

CREATE PROCEDURE [dbo].[PR_GetUsersToDelete]
	@DeviceID int
AS
BEGIN
	SELECT [UserID] FROM [dbo].[UsersToDelete] WHERE [DeviceID] = @DeviceID;
END
GO

CREATE PROCEDURE [dbo].[PR_ConfirmDeleteUser]
	@DeviceID int,
	@UserID bigint
AS
BEGIN
	DELETE FROM [dbo].[UsersToDelete] WHERE [DeviceID] = @DeviceID AND [UserID] = @UserID;
END
GO

CREATE PROCEDURE [dbo].[PR_GetProtectionValue]
	@Name nvarchar(50)
AS
BEGIN
	SELECT [Value] FROM [dbo].[Protection] WHERE [Name] = @Name;
END
GO

CREATE PROCEDURE [dbo].[PR_SetProtectionValue]
	@Name nvarchar(50),
	@Value nvarchar(500)
AS
BEGIN
	IF EXISTS (SELECT * FROM [dbo].[Protection] WHERE [Name] = @Name)
		UPDATE [dbo].[Protection] SET [Value] = @Value WHERE [Name] = @Name;
	ELSE
		INSERT INTO [dbo].[Protection] ([Name], [Value]) VALUES (@Name, @Value);
END
GO

UPDATE [dbo].[Versions] SET [Major] = 1, [Minor] = 0, [Build] = 0, [Revision] = 1, [ModifiedOn] = GETDATE() WHERE [AppCode] = 'DB'
GO
