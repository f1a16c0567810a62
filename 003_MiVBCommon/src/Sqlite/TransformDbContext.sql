-- SQLite schema of TransformDbContext (the call store; the columns BulkInsert/DataObjectMaps.cs loads); keeps existing data.
CREATE TABLE IF NOT EXISTS [Calls] (
	[CallId] nvarchar(128) NOT NULL PRIMARY KEY,
	[StartTime] datetime NOT NULL,
	[EndTime] datetime NOT NULL
);
CREATE TABLE IF NOT EXISTS [CallParticipants] (
	[CallParticipantId] uniqueidentifier NOT NULL PRIMARY KEY,
	[CallId] nvarchar(128) NULL REFERENCES [Calls] ([CallId]),
	[Name] nvarchar NULL,
	[Id] nvarchar NULL,
	[Type] int NOT NULL
);
CREATE INDEX IF NOT EXISTS [IX_CallParticipants_CallId] ON [CallParticipants] ([CallId]);
CREATE TABLE IF NOT EXISTS [Sessions] (
	[SessionId] uniqueidentifier NOT NULL PRIMARY KEY,
	[CallParticipantId] uniqueidentifier NOT NULL REFERENCES [CallParticipants] ([CallParticipantId]) ON DELETE CASCADE,
	[PreviousSessionId] uniqueidentifier NULL,
	[NextSessionId] uniqueidentifier NULL,
	[Closed] bit NOT NULL DEFAULT 0,
	[CallId] nvarchar NULL,
	[StartTime] datetime NOT NULL,
	[EndTime] datetime NOT NULL,
	[CallType] int NOT NULL,
	[EndReason] int NULL,
	[Direction] int NOT NULL,
	[DNIS] nvarchar NULL,
	[CallerId] nvarchar NULL,
	[DigitsDialed] nvarchar NULL
);
CREATE INDEX IF NOT EXISTS [IX_Sessions_CallParticipantId] ON [Sessions] ([CallParticipantId]);
CREATE TABLE IF NOT EXISTS [Segments] (
	[SegmentId] uniqueidentifier NOT NULL PRIMARY KEY,
	[SessionId] uniqueidentifier NOT NULL REFERENCES [Sessions] ([SessionId]) ON DELETE CASCADE,
	[SegmentIndex] int NOT NULL,
	[PreviousSegmentId] uniqueidentifier NULL,
	[NextSegmentId] uniqueidentifier NULL,
	[SegmentType] int NOT NULL,
	[SegmentStartTime] datetime NOT NULL,
	[SegmentEndTime] datetime NOT NULL
);
CREATE INDEX IF NOT EXISTS [IX_Segments_SessionId] ON [Segments] ([SessionId]);
CREATE TABLE IF NOT EXISTS [CallEventRelations] (
	[CallId] nvarchar(128) NOT NULL REFERENCES [Calls] ([CallId]) ON DELETE CASCADE,
	[EventId] integer NOT NULL,
	PRIMARY KEY ([CallId], [EventId])
);
CREATE TABLE IF NOT EXISTS [ProcessedDateRanges] (
	[ProcessingVersion] int NOT NULL,
	[Start] datetime NOT NULL,
	[End] datetime NOT NULL,
	PRIMARY KEY ([ProcessingVersion], [Start], [End])
);
CREATE TABLE IF NOT EXISTS [IndexUpdates] (
	[IndexUpdateId] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
	[LastIndexUpdate] datetime NOT NULL
);
