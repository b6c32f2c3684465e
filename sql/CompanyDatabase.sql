-- The plainest form of the table of a company database of the larger program that VersionLog reads:
-- one row per version update script run on that database (e.g. FileName 'Update_5.2.1.mdb').
CREATE TABLE DBVersionUpdateLog (
    DBVersionUpdateLogId INT IDENTITY(1, 1) PRIMARY KEY,
    FileName NVARCHAR(200),
    EntryDateTime DATETIME
);
GO
