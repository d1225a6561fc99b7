-- The outside BPM engine's database (J51-J54), in SQL Server's own T-SQL (GO-separated).
-- Its name is System_ParamValue 100801/2 = 'BPMDB' (db/workflow.sql): the code reaches these tables as "BPMDB..Table"
-- from the main database, or directly through AppSettings ConnectionString_BPM (BPMUtility.BPMDBConnectionString, DES-encrypted),
-- site/Server.config (GenNum, Matrix.BPMDB) or param 100801/3 (Matrix.BPMDB). The BPM forms GenNum numbers and its event log: db/services.sql.
-- Only the columns the code reads or writes; the engine itself is not rebuilt.
CREATE DATABASE BPMDB
GO
USE BPMDB
GO
CREATE TABLE BPMInstTasks (
    TaskID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ProcessName     nvarchar(500) NULL,
    OwnerAccount    varchar(50) NULL,
    AgentAccount    varchar(50) NULL,
    CreateAt        datetime NULL DEFAULT (getdate()),
    FinishAt        datetime NULL,
    Description     nvarchar(2000) NULL,
    State           varchar(10) NULL,      -- Running, Approved, Rejected, Aborted, Deleted
    UrgentLevel     int NULL DEFAULT (0),  -- 0 一般, 1 紧急, 2 加急
    UpdateDateTime  datetime NULL
)
GO
CREATE TABLE BPMInstProcSteps (
    StepID               int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TaskID               int NOT NULL,
    ProcessName          nvarchar(500) NULL,
    NodeName             nvarchar(200) NULL,
    OwnerAccount         varchar(50) NULL,
    AgentAccount         varchar(50) NULL,
    HandlerAccount       varchar(50) NULL,
    OwnerPositionID      int NULL,
    ReceiveAt            datetime NULL DEFAULT (getdate()),
    FinishAt             datetime NULL,
    SelAction            nvarchar(50) NULL,
    Comments             nvarchar(2000) NULL,
    Share                int NULL DEFAULT (0),
    HumanStep            int NULL DEFAULT (1),
    AutoProcess          int NULL DEFAULT (0),
    Memo                 nvarchar(200) NULL,
    RecedeFromStep       int NULL,
    BelongConsignID      int NULL,
    ConsignOwnerAccount  varchar(50) NULL,
    UsedMinutes          int NULL,
    UsedMinutesWork      int NULL,
    AgreeActionType      int NULL
)
GO
CREATE TABLE BPMInstRouting (
    ID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TaskID      int NOT NULL,
    FromStepID  int NOT NULL,
    ToStepID    int NOT NULL
)
GO
CREATE TABLE BPMInstConsign (
    ConsignID   int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TaskID      int NULL,
    ReturnType  varchar(20) NULL     -- 'Return' 为退回
)
GO
-- BPMDataSource.Query(sql, primaryKey, ...) pages on the BPM database (BPMDataBase); same as db/core.sql. [0] the total count, [1] the page
CREATE PROCEDURE System_QueryByPage_SelectTopNotIn
    @SelecColumn    varchar(8000),
    @MainTableJoin  varchar(8000),
    @WhereCondition varchar(8000),
    @OrderBy        varchar(8000),
    @PrimaryKey     varchar(100),
    @CurrentPage    int,
    @Pagesize       int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @q nvarchar(max)
    IF ISNULL(@WhereCondition, '') = '' SET @WhereCondition = '1=1'
    IF ISNULL(@OrderBy, '') = '' SET @OrderBy = @PrimaryKey
    IF @CurrentPage < 1 SET @CurrentPage = 1
    SET @q = 'SELECT COUNT(*) FROM ' + @MainTableJoin + ' WHERE ' + @WhereCondition
    EXEC (@q)
    SET @q = 'SELECT TOP ' + CAST(@Pagesize AS varchar(20)) + ' ' + @SelecColumn + ' FROM ' + @MainTableJoin
           + ' WHERE (' + @WhereCondition + ') AND ' + @PrimaryKey + ' NOT IN (SELECT TOP '
           + CAST((@CurrentPage - 1) * @Pagesize AS varchar(20)) + ' ' + @PrimaryKey + ' FROM ' + @MainTableJoin
           + ' WHERE ' + @WhereCondition + ' ORDER BY ' + @OrderBy + ') ORDER BY ' + @OrderBy
    EXEC (@q)
    RETURN 0
END
GO
