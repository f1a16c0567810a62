-- SQLite schema of SMDRDbContext (the entity classes' tables, keys and indexes); run at start, keeps existing data.
CREATE TABLE IF NOT EXISTS [Servers] (
	[ServerAddress] nvarchar(128) NOT NULL PRIMARY KEY,
	[LastSMDRHeartbeat] datetime NULL,
	[LastACDHeartbeat] datetime NULL,
	[LastMiTaiHeartbeat] datetime NULL,
	[TimeOffsetMins] integer NULL
);
CREATE TABLE IF NOT EXISTS [SystemConfig] (
	[Id] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
	[ServerName] nvarchar NULL,
	[MiVBServerAddress] nvarchar NULL,
	[MiVBUsername] nvarchar NULL,
	[MiVBPassword] nvarchar NULL,
	[MiCollabServerAddress] nvarchar NULL,
	[MiCollabUsername] nvarchar NULL,
	[MiCollabPassword] nvarchar NULL,
	[MiXmlServiceAddress] nvarchar NULL,
	[ServerBlacklist] nvarchar NULL,
	[DisableSMDREvents] bit NOT NULL,
	[DisableACDEvents] bit NOT NULL,
	[DisableMiTaiEvents] bit NOT NULL,
	[LastHeartbeat] datetime NULL,
	[LastMiTaiHeartbeat] datetime NULL,
	[SMDRCutoffDate] datetime NULL,
	[CurrentSMDREventSchema] integer NOT NULL,
	[CurrentACDEventSchema] integer NOT NULL,
	[CurrentPathReportEventSchema] integer NOT NULL,
	[CurrentGroupReportEventSchema] integer NOT NULL
);
CREATE TABLE IF NOT EXISTS [RawSMDREvents] (
	[Id] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
	[ServerAddress] nvarchar NULL,
	[Record] nvarchar NULL,
	[CreatedDate] datetime NOT NULL,
	[CreatedDateUTC] datetime NOT NULL,
	[TimeOffsetMins] integer NOT NULL
);
CREATE TABLE IF NOT EXISTS [BadSMDREvents] (
	[Id] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
	[Reason] nvarchar NULL,
	[ServerAddress] nvarchar NULL,
	[Record] nvarchar NULL,
	[CreatedDate] datetime NOT NULL,
	[CreatedDateUTC] datetime NOT NULL,
	[TimeOffsetMins] integer NOT NULL
);
CREATE TABLE IF NOT EXISTS [SMDREvents] (
	[Id] integer NOT NULL PRIMARY KEY REFERENCES [RawSMDREvents] ([Id]),
	[LongCall] nvarchar NULL,
	[StartDateTime] datetime NOT NULL,
	[StartDateTimeUTC] datetime NOT NULL,
	[Duration] integer NOT NULL,
	[CallingParty] nvarchar NULL,
	[Attendant] bit NOT NULL,
	[TimeToAnswer] int NULL,
	[DigitsDialed] nvarchar NULL,
	[MeterPulses] nvarchar NULL,
	[CallCompletionStatus] nvarchar NULL,
	[CallForwardFlags] nvarchar NULL,
	[CalledParty] nvarchar NULL,
	[LDNCalled] nvarchar NULL,
	[Transfer] nvarchar NULL,
	[ThirdParty] nvarchar NULL,
	[AccountCode] nvarchar NULL,
	[RouteOptimizationFlag] nvarchar NULL,
	[SystemIdentifier] nvarchar NULL,
	[MLPPPrecedenceLevel] nvarchar NULL,
	[ANI] nvarchar NULL,
	[DNIS] nvarchar NULL,
	[SuiteIdentifier] nvarchar NULL,
	[CallIdentifier] nvarchar NULL,
	[CallSequenceIdentifier] nvarchar NULL,
	[AssociatedCallIdentifier] nvarchar NULL,
	[TBCTIdentifier] nvarchar NULL,
	[CallingExternalHotDeskUser] nvarchar NULL,
	[CalledExternalHotDeskUser] nvarchar NULL,
	[CallingPartyLocationIdentifier] nvarchar NULL,
	[CalledPartyLocationIdentifier] nvarchar NULL,
	[SchemaVersion] integer NOT NULL,
	[CreatedDate] datetime NOT NULL,
	[CreatedDateUTC] datetime NOT NULL
);
CREATE TABLE IF NOT EXISTS [RawACDEvents] (
	[Id] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
	[EventType] int NULL,
	[ServerAddress] nvarchar NULL,
	[Record] nvarchar NULL,
	[CreatedDate] datetime NOT NULL,
	[CreatedDateUTC] datetime NOT NULL,
	[TimeOffsetMins] integer NOT NULL
);
CREATE TABLE IF NOT EXISTS [ACDEvents] (
	[Id] integer NOT NULL PRIMARY KEY REFERENCES [RawACDEvents] ([Id]),
	[DirectoryNumber] nvarchar NULL,
	[EventTimeUTC] datetime NOT NULL,
	[AgentId] nvarchar(7) NULL,
	[ButtonNumber] nvarchar NULL,
	[MakeBusyStatus] nvarchar NULL,
	[RecordNumber] int NOT NULL,
	[EventType] int NOT NULL,
	[EventTime] datetime NOT NULL,
	[SchemaVersion] integer NOT NULL,
	[CreatedDate] datetime NOT NULL,
	[CreatedDateUTC] datetime NOT NULL
);
CREATE INDEX IF NOT EXISTS [IX_ACDEvents_AgentIdAndUTCEventTime] ON [ACDEvents] ([AgentId], [EventTimeUTC]);
CREATE INDEX IF NOT EXISTS [IX_ACDEvents_EventTime] ON [ACDEvents] ([EventTime]);
CREATE INDEX IF NOT EXISTS [IX_ACDEvents_EventTimeUTC] ON [ACDEvents] ([EventTimeUTC]);
CREATE TABLE IF NOT EXISTS [GroupReportEvents] (
	[Id] integer NOT NULL PRIMARY KEY REFERENCES [RawACDEvents] ([Id]),
	[GroupReportingNumber] nvarchar NULL,
	[NumberOfCallsWaiting] int NOT NULL,
	[NumberOfActiveAgents] int NOT NULL,
	[LongestCallWaitingSeconds] int NOT NULL,
	[RecordNumber] int NOT NULL,
	[EventType] int NOT NULL,
	[EventTime] datetime NOT NULL,
	[EventTimeUTC] datetime NOT NULL,
	[SchemaVersion] integer NOT NULL,
	[CreatedDate] datetime NOT NULL,
	[CreatedDateUTC] datetime NOT NULL
);
CREATE INDEX IF NOT EXISTS [IX_GroupReportEvents_EventTime] ON [GroupReportEvents] ([EventTime]);
CREATE INDEX IF NOT EXISTS [IX_GroupReportEvents_EventTimeUTC] ON [GroupReportEvents] ([EventTimeUTC]);
CREATE TABLE IF NOT EXISTS [PathReportEvents] (
	[Id] integer NOT NULL PRIMARY KEY REFERENCES [RawACDEvents] ([Id]),
	[PathReportingNumber] nvarchar NULL,
	[NumberOfCallsWaiting] int NOT NULL,
	[NumberOfActiveAgents] int NOT NULL,
	[LongestCallWaitingSeconds] int NOT NULL,
	[RecordNumber] int NOT NULL,
	[EventType] int NOT NULL,
	[EventTime] datetime NOT NULL,
	[EventTimeUTC] datetime NOT NULL,
	[SchemaVersion] integer NOT NULL,
	[CreatedDate] datetime NOT NULL,
	[CreatedDateUTC] datetime NOT NULL
);
CREATE INDEX IF NOT EXISTS [IX_PathReportEvents_EventTime] ON [PathReportEvents] ([EventTime]);
CREATE INDEX IF NOT EXISTS [IX_PathReportEvents_EventTimeUTC] ON [PathReportEvents] ([EventTimeUTC]);
CREATE TABLE IF NOT EXISTS [ConfigSnapshotRecords] (
	[Id] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
	[CreatedDate] datetime NOT NULL,
	[LastModifiedDate] datetime NOT NULL,
	[Name] nvarchar NULL,
	[Value] nvarchar NULL
);
