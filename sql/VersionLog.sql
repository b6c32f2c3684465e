-- VersionLog schema for the master database of the larger program (the one the code names before
-- .dbo.CompanyGroup). Run it batch by batch, split at GO.

-- The plainest form of the larger program's list of company groups, as VersionLog reads and writes it.
CREATE TABLE CompanyGroup (
    CompanyGroupId INT IDENTITY(1, 1) PRIMARY KEY,
    CompanyGroupName NVARCHAR(200),
    ServerName NVARCHAR(200),
    DatabaseName NVARCHAR(200),
    DatabaseVersion NVARCHAR(50),
    EntryDateTime DATETIME,
    CreatedStatus NVARCHAR(500) DEFAULT N'',
    StatusDetails NVARCHAR(1000) DEFAULT N''
);
GO

-- The log that BLLVersionLogGlobalFunction.WriteLog appends to.
CREATE TABLE VersionLogDetails (
    VersionLogDetailsId INT IDENTITY(1, 1) PRIMARY KEY,
    LogMessage NVARCHAR(4000),
    LogCategory NVARCHAR(100),
    LogDateTime DATETIME
);
GO

CREATE TABLE CompanyGroupMaster (
    CompanyGroupMasterId NUMERIC(18, 0) IDENTITY(1, 1) PRIMARY KEY,
    HddSerKey NVARCHAR(200) NOT NULL,
    CMLicenceKey NVARCHAR(200) NOT NULL,
    HddSerCMKey NVARCHAR(500) NOT NULL,
    ConfirmationKey NVARCHAR(500) NOT NULL,
    NoOfSystemUser SMALLINT NOT NULL,
    NoOfEspererUser SMALLINT NOT NULL,
    DateOfInstallation DATETIME NULL,
    VersionGraceDays SMALLINT NOT NULL,
    LicenceGraceDays SMALLINT NOT NULL,
    IsDisableUpdate BIT NOT NULL,
    IsDisableLicence BIT NOT NULL,
    InvoiceNo NVARCHAR(100) NOT NULL,
    InvoiceDate DATETIME NULL,
    CreatedStatus NVARCHAR(500) NOT NULL,
    LicenceTo NVARCHAR(200) NOT NULL
);
GO

CREATE TABLE CompanyGroupDetails (
    CompanyGroupDetailsId NUMERIC(18, 0) IDENTITY(1, 1) PRIMARY KEY,
    CompanyGroupMasterId NUMERIC(18, 0) NOT NULL,
    CompanyGroupName NVARCHAR(200) NOT NULL,
    CompanyGroupCreatedDateTime DATETIME NULL,
    HddSerKey NVARCHAR(200) NOT NULL,
    DatabaseName NVARCHAR(200) NOT NULL,
    DatabaseCreatedDateTime DATETIME NULL,
    DatabaseStatus NVARCHAR(500) NOT NULL,
    CurrentVersionNo NVARCHAR(50) NOT NULL,
    CurrentVersionUpdateDateTime DATETIME NULL,
    PreviousVersionNo NVARCHAR(50) NOT NULL,
    PreviousVersionUpdateDateTime DATETIME NULL,
    IsVersionUpdateStarted BIT NOT NULL
);
GO

-- Table types of the two table-valued parameters: the columns of the tables, in their order, as
-- the DataTables of the Get procedures hand them back.
CREATE TYPE CompanyGroupMasterType AS TABLE (
    CompanyGroupMasterId NUMERIC(18, 0),
    HddSerKey NVARCHAR(200),
    CMLicenceKey NVARCHAR(200),
    HddSerCMKey NVARCHAR(500),
    ConfirmationKey NVARCHAR(500),
    NoOfSystemUser SMALLINT,
    NoOfEspererUser SMALLINT,
    DateOfInstallation DATETIME,
    VersionGraceDays SMALLINT,
    LicenceGraceDays SMALLINT,
    IsDisableUpdate BIT,
    IsDisableLicence BIT,
    InvoiceNo NVARCHAR(100),
    InvoiceDate DATETIME,
    CreatedStatus NVARCHAR(500),
    LicenceTo NVARCHAR(200)
);
GO

CREATE TYPE CompanyGroupDetailsType AS TABLE (
    CompanyGroupDetailsId NUMERIC(18, 0),
    CompanyGroupMasterId NUMERIC(18, 0),
    CompanyGroupName NVARCHAR(200),
    CompanyGroupCreatedDateTime DATETIME,
    HddSerKey NVARCHAR(200),
    DatabaseName NVARCHAR(200),
    DatabaseCreatedDateTime DATETIME,
    DatabaseStatus NVARCHAR(500),
    CurrentVersionNo NVARCHAR(50),
    CurrentVersionUpdateDateTime DATETIME,
    PreviousVersionNo NVARCHAR(50),
    PreviousVersionUpdateDateTime DATETIME,
    IsVersionUpdateStarted BIT
);
GO

CREATE PROCEDURE CMSP_CompanyGroupMasterInsertUpdate
    @mode NVARCHAR(10),
    @companyGroupMasterId NUMERIC(18, 0),
    @hddSerKey NVARCHAR(200),
    @cMLicenceKey NVARCHAR(200),
    @hddSerCMKey NVARCHAR(500),
    @confirmationKey NVARCHAR(500),
    @noOfSystemUser SMALLINT,
    @noOfEspererUser SMALLINT,
    @dateOfInstallation DATETIME = NULL,
    @versionGraceDays SMALLINT,
    @licenceGraceDays SMALLINT,
    @isDisableUpdate BIT,
    @isDisableLicence BIT,
    @invoiceNo NVARCHAR(100),
    @invoiceDate DATETIME = NULL,
    @createdStatus NVARCHAR(500),
    @licenceTo NVARCHAR(200)
AS
BEGIN
    IF @mode = N'Insert'
    BEGIN
        INSERT INTO CompanyGroupMaster (HddSerKey, CMLicenceKey, HddSerCMKey, ConfirmationKey, NoOfSystemUser, NoOfEspererUser, DateOfInstallation,
            VersionGraceDays, LicenceGraceDays, IsDisableUpdate, IsDisableLicence, InvoiceNo, InvoiceDate, CreatedStatus, LicenceTo)
        VALUES (@hddSerKey, @cMLicenceKey, @hddSerCMKey, @confirmationKey, @noOfSystemUser, @noOfEspererUser, @dateOfInstallation,
            @versionGraceDays, @licenceGraceDays, @isDisableUpdate, @isDisableLicence, @invoiceNo, @invoiceDate, @createdStatus, @licenceTo);
        SELECT SCOPE_IDENTITY();
    END
    ELSE
    BEGIN
        UPDATE CompanyGroupMaster SET HddSerKey = @hddSerKey, CMLicenceKey = @cMLicenceKey, HddSerCMKey = @hddSerCMKey, ConfirmationKey = @confirmationKey,
            NoOfSystemUser = @noOfSystemUser, NoOfEspererUser = @noOfEspererUser, DateOfInstallation = @dateOfInstallation,
            VersionGraceDays = @versionGraceDays, LicenceGraceDays = @licenceGraceDays, IsDisableUpdate = @isDisableUpdate,
            IsDisableLicence = @isDisableLicence, InvoiceNo = @invoiceNo, InvoiceDate = @invoiceDate, CreatedStatus = @createdStatus, LicenceTo = @licenceTo
        WHERE CompanyGroupMasterId = @companyGroupMasterId;
    END
END
GO

CREATE PROCEDURE CMSP_CompanyGroupDetailsInsertUpdate
    @mode NVARCHAR(10),
    @companyGroupDetailsId NUMERIC(18, 0),
    @companyGroupMasterId NUMERIC(18, 0),
    @companyGroupName NVARCHAR(200),
    @companyGroupCreatedDateTime DATETIME = NULL,
    @hddSerKey NVARCHAR(200),
    @databaseName NVARCHAR(200),
    @databaseCreatedDateTime DATETIME = NULL,
    @databaseStatus NVARCHAR(500),
    @currentVersionNo NVARCHAR(50),
    @currentVersionUpdateDateTime DATETIME = NULL,
    @previousVersionNo NVARCHAR(50),
    @previousVersionUpdateDateTime DATETIME = NULL,
    @isVersionUpdateStarted BIT
AS
BEGIN
    IF @mode = N'Insert'
    BEGIN
        INSERT INTO CompanyGroupDetails (CompanyGroupMasterId, CompanyGroupName, CompanyGroupCreatedDateTime, HddSerKey, DatabaseName, DatabaseCreatedDateTime,
            DatabaseStatus, CurrentVersionNo, CurrentVersionUpdateDateTime, PreviousVersionNo, PreviousVersionUpdateDateTime, IsVersionUpdateStarted)
        VALUES (@companyGroupMasterId, @companyGroupName, @companyGroupCreatedDateTime, @hddSerKey, @databaseName, @databaseCreatedDateTime,
            @databaseStatus, @currentVersionNo, @currentVersionUpdateDateTime, @previousVersionNo, @previousVersionUpdateDateTime, @isVersionUpdateStarted);
        SELECT SCOPE_IDENTITY();
    END
    ELSE
    BEGIN
        UPDATE CompanyGroupDetails SET CompanyGroupMasterId = @companyGroupMasterId, CompanyGroupName = @companyGroupName,
            CompanyGroupCreatedDateTime = @companyGroupCreatedDateTime, HddSerKey = @hddSerKey, DatabaseName = @databaseName,
            DatabaseCreatedDateTime = @databaseCreatedDateTime, DatabaseStatus = @databaseStatus, CurrentVersionNo = @currentVersionNo,
            CurrentVersionUpdateDateTime = @currentVersionUpdateDateTime, PreviousVersionNo = @previousVersionNo,
            PreviousVersionUpdateDateTime = @previousVersionUpdateDateTime, IsVersionUpdateStarted = @isVersionUpdateStarted
        WHERE CompanyGroupDetailsId = @companyGroupDetailsId;
    END
END
GO

CREATE PROCEDURE CMSP_CompanyGroupMasterDelete
    @companyGroupMasterId NUMERIC(18, 0)
AS
BEGIN
    DELETE FROM CompanyGroupMaster WHERE CompanyGroupMasterId = @companyGroupMasterId;
END
GO

CREATE PROCEDURE CMSP_CompanyGroupDetailsDelete
    @companyGroupDetailsId NUMERIC(18, 0)
AS
BEGIN
    DELETE FROM CompanyGroupDetails WHERE CompanyGroupDetailsId = @companyGroupDetailsId;
END
GO

-- @searchCondition is a WHERE fragment on alias CGM; an empty one gives all rows.
CREATE PROCEDURE CMSP_CompanyGroupMasterGet
    @searchCondition NVARCHAR(4000) = N'',
    @isSearchForCreatedStatus BIT = 0
AS
BEGIN
    DECLARE @sql NVARCHAR(4000);
    SET @sql = N'SELECT CGM.* FROM CompanyGroupMaster CGM WHERE 1 = 1';
    IF @isSearchForCreatedStatus = 1
    BEGIN
        SET @sql = CONCAT(@sql, N' AND CGM.CreatedStatus <> N''''');
    END
    IF COALESCE(@searchCondition, N'') <> N''
    BEGIN
        SET @sql = CONCAT(@sql, N' AND (', @searchCondition, N')');
    END
    EXEC sp_executesql @sql;
END
GO

-- @searchCondition is a WHERE fragment on alias CGD; an empty one gives all rows.
CREATE PROCEDURE CMSP_CompanyGroupDetailsGet
    @searchCondition NVARCHAR(4000) = N''
AS
BEGIN
    DECLARE @sql NVARCHAR(4000);
    SET @sql = N'SELECT CGD.* FROM CompanyGroupDetails CGD WHERE 1 = 1';
    IF COALESCE(@searchCondition, N'') <> N''
    BEGIN
        SET @sql = CONCAT(@sql, N' AND (', @searchCondition, N')');
    END
    EXEC sp_executesql @sql;
END
GO

-- Updates the master rows by id and inserts the detail rows whose id is 0; the other detail rows
-- are updated only when @isUpdateCompanyGroupDetails is set.
CREATE PROCEDURE CMSP_CompanyGroupMasterDetailsInsertUpdate
    @dtCompanyGroupMaster CompanyGroupMasterType READONLY,
    @dtCompanyGroupDetails CompanyGroupDetailsType READONLY,
    @isUpdateCompanyGroupDetails BIT = 0
AS
BEGIN
    UPDATE CompanyGroupMaster SET HddSerKey = M.HddSerKey, CMLicenceKey = M.CMLicenceKey, HddSerCMKey = M.HddSerCMKey,
        ConfirmationKey = M.ConfirmationKey, NoOfSystemUser = M.NoOfSystemUser, NoOfEspererUser = M.NoOfEspererUser,
        DateOfInstallation = M.DateOfInstallation, VersionGraceDays = M.VersionGraceDays, LicenceGraceDays = M.LicenceGraceDays,
        IsDisableUpdate = M.IsDisableUpdate, IsDisableLicence = M.IsDisableLicence, InvoiceNo = M.InvoiceNo,
        InvoiceDate = M.InvoiceDate, CreatedStatus = M.CreatedStatus, LicenceTo = M.LicenceTo
    FROM @dtCompanyGroupMaster M
    WHERE M.CompanyGroupMasterId = CompanyGroupMaster.CompanyGroupMasterId;

    INSERT INTO CompanyGroupDetails (CompanyGroupMasterId, CompanyGroupName, CompanyGroupCreatedDateTime, HddSerKey, DatabaseName, DatabaseCreatedDateTime,
        DatabaseStatus, CurrentVersionNo, CurrentVersionUpdateDateTime, PreviousVersionNo, PreviousVersionUpdateDateTime, IsVersionUpdateStarted)
    SELECT CompanyGroupMasterId, CompanyGroupName, CompanyGroupCreatedDateTime, HddSerKey, DatabaseName, DatabaseCreatedDateTime,
        DatabaseStatus, CurrentVersionNo, CurrentVersionUpdateDateTime, PreviousVersionNo, PreviousVersionUpdateDateTime, IsVersionUpdateStarted
    FROM @dtCompanyGroupDetails
    WHERE CompanyGroupDetailsId = 0;

    IF @isUpdateCompanyGroupDetails = 1
    BEGIN
        UPDATE CompanyGroupDetails SET CompanyGroupMasterId = D.CompanyGroupMasterId, CompanyGroupName = D.CompanyGroupName,
            CompanyGroupCreatedDateTime = D.CompanyGroupCreatedDateTime, HddSerKey = D.HddSerKey, DatabaseName = D.DatabaseName,
            DatabaseCreatedDateTime = D.DatabaseCreatedDateTime, DatabaseStatus = D.DatabaseStatus, CurrentVersionNo = D.CurrentVersionNo,
            CurrentVersionUpdateDateTime = D.CurrentVersionUpdateDateTime, PreviousVersionNo = D.PreviousVersionNo,
            PreviousVersionUpdateDateTime = D.PreviousVersionUpdateDateTime, IsVersionUpdateStarted = D.IsVersionUpdateStarted
        FROM @dtCompanyGroupDetails D
        WHERE D.CompanyGroupDetailsId = CompanyGroupDetails.CompanyGroupDetailsId AND D.CompanyGroupDetailsId > 0;
    END
END
GO

-- Master rows joined with their details; an empty argument filters nothing, @databaseName is a
-- comma-separated list of names ("Test,Test1").
CREATE PROCEDURE CMSP_CompanyGroupMasterDetailsGet
    @createdStatus NVARCHAR(500) = N'',
    @databaseName NVARCHAR(4000) = N'',
    @databaseStatus NVARCHAR(500) = N''
AS
BEGIN
    SELECT CGM.*, CGD.CompanyGroupDetailsId, CGD.CompanyGroupName, CGD.CompanyGroupCreatedDateTime, CGD.DatabaseName,
        CGD.DatabaseCreatedDateTime, CGD.DatabaseStatus, CGD.CurrentVersionNo, CGD.CurrentVersionUpdateDateTime,
        CGD.PreviousVersionNo, CGD.PreviousVersionUpdateDateTime, CGD.IsVersionUpdateStarted
    FROM CompanyGroupMaster CGM
    INNER JOIN CompanyGroupDetails CGD ON CGD.CompanyGroupMasterId = CGM.CompanyGroupMasterId
    WHERE (COALESCE(@createdStatus, N'') = N'' OR CGM.CreatedStatus = @createdStatus)
    AND (COALESCE(@databaseName, N'') = N'' OR CHARINDEX(CONCAT(N',', CGD.DatabaseName, N','), CONCAT(N',', @databaseName, N',')) > 0)
    AND (COALESCE(@databaseStatus, N'') = N'' OR CGD.DatabaseStatus = @databaseStatus);
END
GO

-- @UpdateProcessState 'Start' marks the version update of that company's database started, and is
-- refused (@IsUpdateStateDone 0) while it is; 'Finish' ends it and records the new current version
-- with the time, the old current one becoming the previous version.
CREATE PROCEDURE CMSP_CompanyGroupDetailsVersionUpdateStatus
    @UpdateProcessState NVARCHAR(20),
    @CompanyGroupName NVARCHAR(200),
    @DatabaseName NVARCHAR(200),
    @CurrentVersionNo NVARCHAR(50),
    @PreviousVersionNo NVARCHAR(50),
    @IsUpdateStateDone BIT OUTPUT
AS
BEGIN
    SET @IsUpdateStateDone = 0;
    IF @UpdateProcessState = N'Start'
    BEGIN
        UPDATE CompanyGroupDetails SET IsVersionUpdateStarted = 1
        WHERE CompanyGroupName = @CompanyGroupName AND DatabaseName = @DatabaseName AND IsVersionUpdateStarted = 0;
    END
    ELSE
    BEGIN
        UPDATE CompanyGroupDetails SET IsVersionUpdateStarted = 0,
            PreviousVersionNo = @PreviousVersionNo, PreviousVersionUpdateDateTime = CurrentVersionUpdateDateTime,
            CurrentVersionNo = @CurrentVersionNo, CurrentVersionUpdateDateTime = GETDATE()
        WHERE CompanyGroupName = @CompanyGroupName AND DatabaseName = @DatabaseName AND IsVersionUpdateStarted = 1;
    END
    IF @@ROWCOUNT > 0
    BEGIN
        SET @IsUpdateStateDone = 1;
    END
END
GO
