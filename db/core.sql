-- Core schema of the BelleRia data layer, in SQL Server's own T-SQL (GO-separated).
-- Loaded into the SQL Server stand-in (stubs/SqlServer) at start; it runs unchanged on SQL Server too.

-- Parameter types and values (SystemParamType / SystemParamValue, read by nearly every job)
CREATE TABLE System_ParamType (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ParamTypeID     bigint NOT NULL,
    ParamTypeName   nvarchar(200) NULL,
    ParamInModel    nvarchar(100) NULL,
    ParamTypeFlag   int NULL DEFAULT (0),
    ModifyFlag      int NULL DEFAULT (1),
    ParamKind       int NULL DEFAULT (0),
    ManageLevel     int NULL DEFAULT (0),
    Flag            int NULL DEFAULT (0),
    Status          int NULL DEFAULT (1)
)
GO
CREATE UNIQUE INDEX IX_System_ParamType_ParamTypeID ON System_ParamType (ParamTypeID)
GO
CREATE TABLE System_ParamValue (
    ID                  bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ParamTypeID         bigint NOT NULL,
    ParamValueID        bigint NOT NULL,
    ParamValueName      nvarchar(200) NULL,
    ParamValue          nvarchar(4000) NULL,
    ParamText           nvarchar(max) NULL,
    ParamFlag           nvarchar(200) NULL,
    OrderID             int NULL DEFAULT (0),
    PrecinctID          bigint NULL DEFAULT (0),
    Status              int NULL DEFAULT (1),
    CompanyID           varchar(100) NULL DEFAULT (''),
    GroupID             varchar(100) NULL DEFAULT (''),
    fatherParamTypeID   varchar(100) NULL,
    fatherParamValueID  varchar(100) NULL,
    isApp               int NULL DEFAULT (0),
    SFCode              varchar(100) NULL,
    CW_Name             nvarchar(200) NULL,
    CW_Code             varchar(100) NULL,
    CreateTime          datetime NULL DEFAULT (getdate())
)
GO
CREATE INDEX IX_System_ParamValue_Type ON System_ParamValue (ParamTypeID, ParamValueID)
GO
-- employees' certificates, by certificate name (a 10400537 value) and type (its father type): SystemParamValue.findIsUsed
CREATE TABLE HR_Certificate (
    ID               bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CertificateName  bigint NULL,
    CertificateType  varchar(100) NULL
)
GO

-- Operation log (SystemOperationLog)
CREATE TABLE System_OperationLog (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NULL,
    Summary       nvarchar(max) NULL,
    IP            varchar(50) NULL,
    TypeID        varchar(20) NULL,
    TypeIDName    nvarchar(100) NULL,
    BusinessID    bigint NULL,
    OperatorDate  datetime NULL DEFAULT (getdate())
)
GO

-- Slow/large SQL audit (DBLogger.LogSQLTime)
CREATE TABLE System_SqlLog (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID     bigint NULL,
    URL        nvarchar(2000) NULL,
    CONN       nvarchar(1000) NULL,
    [SQL]      nvarchar(max) NULL,
    BeginTime  datetime NULL,
    EndTime    datetime NULL,
    RunTime    float NULL,
    dtCount    int NULL,
    RunServer  nvarchar(100) NULL
)
GO

-- Request throttling (CurrentLimitRule): one row per running statement
CREATE TABLE System_CurrentLimit (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID     bigint NULL,
    URL        varchar(500) NULL,
    [SQL]      varchar(280) NULL,
    BeginTime  datetime NULL DEFAULT (getdate())
)
GO
CREATE PROCEDURE System_CurrentLimit_Begin
    @UserID bigint,
    @URL    varchar(500),
    @SQL    varchar(280),
    @ID     bigint OUTPUT,
    @MSG    varchar(300) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    -- 同一用户、同一地址的同一语句尚未结束：等它结束（End 是异步的），3 秒后仍在执行则不给ID，调用方拒绝执行 (-9876)
    DECLARE @until datetime = DATEADD(second, 3, GETDATE())
    WHILE EXISTS (SELECT 1 FROM System_CurrentLimit WHERE UserID = @UserID AND URL = @URL AND [SQL] = @SQL)
    BEGIN
        IF GETDATE() > @until BEGIN SELECT @ID = 0, @MSG = N'相同的请求正在执行，请稍后再试' RETURN 100 END
        WAITFOR DELAY '00:00:00.001'
    END
    INSERT INTO System_CurrentLimit (UserID, URL, [SQL], BeginTime) VALUES (@UserID, @URL, @SQL, GETDATE())
    SET @ID = SCOPE_IDENTITY()
    SET @MSG = ''
    RETURN 100
END
GO
CREATE PROCEDURE System_CurrentLimit_End
    @LimitID bigint,
    @UserID  bigint
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM System_CurrentLimit WHERE ID = @LimitID
    RETURN 0
END
GO

-- Paging (DataSource.Query(..., out dt, out TotalCount)): result sets are
-- QueryByPage: [0] the columns (no rows), [1] the total count, [2] the page
CREATE PROCEDURE QueryByPage
    @currentpage int,
    @pagesize    int,
    @sql         nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @body nvarchar(max), @order nvarchar(max), @pos int, @q nvarchar(max)
    IF @currentpage < 1 SET @currentpage = 1
    SET @sql = RTRIM(@sql)
    SET @pos = CHARINDEX(REVERSE('order by'), REVERSE(@sql))
    IF @pos > 0
    BEGIN
        SET @body = LEFT(@sql, LEN(@sql) - @pos - 7)
        SET @order = RIGHT(@sql, @pos + 7)
    END
    ELSE
    BEGIN
        SET @body = @sql
        SET @order = 'ORDER BY (SELECT 1)'
    END
    SET @q = 'SELECT TOP 0 * FROM (' + @body + ') t'
    EXEC (@q)
    SET @q = 'SELECT COUNT(*) FROM (' + @body + ') t'
    EXEC (@q)
    SET @q = @body + ' ' + @order + ' OFFSET ' + CAST((@currentpage - 1) * @pagesize AS varchar(20))
           + ' ROWS FETCH NEXT ' + CAST(@pagesize AS varchar(20)) + ' ROWS ONLY'
    EXEC (@q)
    RETURN 0
END
GO
-- [0] the total count, [1] the page
CREATE PROCEDURE System_QueryByPage_SelectTopNotIn
    @SelecColumn    varchar(8000),
    @MainTableJoin  varchar(8000),
    @WhereCondition varchar(8000),
    @OrderBy        varchar(8000),
    @PrimaryKey     varchar(100),
    @CurrentPage    int,
    @Pagesize       int,
    @IsUnique       int = 0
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
-- [0] the total count, [1] the page (ordered by the primary key)
CREATE PROCEDURE System_QueryByPage_SetRowcount
    @SelecColumn       varchar(500),
    @MainTableJoin     varchar(8000),
    @WhereCondition    varchar(8000),
    @PrimaryKey        varchar(100),
    @OrderbyPrimaryKey varchar(4),
    @CurrentPage       int,
    @Pagesize          int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @q nvarchar(max), @order varchar(200)
    IF ISNULL(@WhereCondition, '') = '' SET @WhereCondition = '1=1'
    IF @CurrentPage < 1 SET @CurrentPage = 1
    SET @order = @PrimaryKey + ' ' + CASE WHEN LOWER(ISNULL(@OrderbyPrimaryKey, '')) = 'desc' THEN 'DESC' ELSE 'ASC' END
    SET @q = 'SELECT COUNT(*) FROM ' + @MainTableJoin + ' WHERE ' + @WhereCondition
    EXEC (@q)
    SET @q = 'SELECT ' + @SelecColumn + ' FROM ' + @MainTableJoin + ' WHERE (' + @WhereCondition + ') AND '
           + @PrimaryKey + ' NOT IN (SELECT TOP ' + CAST((@CurrentPage - 1) * @Pagesize AS varchar(20)) + ' ' + @PrimaryKey
           + ' FROM ' + @MainTableJoin + ' WHERE ' + @WhereCondition + ' ORDER BY ' + @order + ') ORDER BY ' + @order
    SET ROWCOUNT @Pagesize
    EXEC (@q)
    SET ROWCOUNT 0
    RETURN 0
END
GO
-- the page only; @OrderType 1 = descending, 0 = ascending
CREATE PROCEDURE System_Common_Page
    @tbName       varchar(8000),
    @tbGetFields  varchar(8000) = '*',
    @OrderfldName varchar(255),
    @PageSize     int = 10,
    @PageIndex    int = 1,
    @OrderType    int = 0,
    @strWhere     varchar(8000) = ''
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @q nvarchar(max), @order varchar(300)
    IF ISNULL(@strWhere, '') = '' SET @strWhere = '1=1'
    IF ISNULL(@tbGetFields, '') = '' SET @tbGetFields = '*'
    IF @PageIndex < 1 SET @PageIndex = 1
    SET @order = @OrderfldName + CASE WHEN @OrderType = 1 THEN ' DESC' ELSE ' ASC' END
    SET @q = 'SELECT TOP ' + CAST(@PageSize AS varchar(20)) + ' ' + @tbGetFields + ' FROM ' + @tbName
           + ' WHERE (' + @strWhere + ') AND ' + @OrderfldName + ' NOT IN (SELECT TOP '
           + CAST((@PageIndex - 1) * @PageSize AS varchar(20)) + ' ' + @OrderfldName + ' FROM ' + @tbName
           + ' WHERE ' + @strWhere + ' ORDER BY ' + @order + ') ORDER BY ' + @order
    EXEC (@q)
    RETURN 0
END
GO

-- Splits a delimited string into rows (SystemUsers, SystemRoleUser)
CREATE FUNCTION dbo.f_splitstr(@SourceSql varchar(8000), @StrSeprate varchar(10))
RETURNS @temp TABLE (F1 varchar(100))
AS
BEGIN
    DECLARE @i int
    SET @SourceSql = RTRIM(LTRIM(@SourceSql))
    SET @i = CHARINDEX(@StrSeprate, @SourceSql)
    WHILE @i >= 1
    BEGIN
        INSERT @temp VALUES (LEFT(@SourceSql, @i - 1))
        SET @SourceSql = SUBSTRING(@SourceSql, @i + 1, LEN(@SourceSql) - @i)
        SET @i = CHARINDEX(@StrSeprate, @SourceSql)
    END
    IF @SourceSql <> '' INSERT @temp VALUES (@SourceSql)
    RETURN
END
GO

-- Settings the core jobs read
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName) VALUES (90100589, N'读取报表数据库')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName) VALUES (90100591, N'SQL限流开关')
GO
-- 90100589/1: read KPI/report data from the read replica (0 = no)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100589, 1, N'读取报表数据库', '0')
-- 90100591/1: SQL throttling on (1) through System_CurrentLimit_Begin/End
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100591, 1, N'SQL限流开关', '1')
-- 90100588/1: read/write splitting off
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100588, 1, N'读写分离', '0')
GO
