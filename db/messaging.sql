-- Messaging and logging (J35-J40): in-app messages, SMS queue, mail settings, app push, operation/SQL logs.
-- T-SQL, GO-separated; loaded after core.sql (System_OperationLog, System_SqlLog live there).

-- J35 in-app messages (SystemMessage)
CREATE TABLE System_Message (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MessageID   bigint NULL,
    SendUserID  bigint NULL,
    [Content]   nvarchar(max) NULL,
    ToUserID    bigint NULL,
    [DateTime]  datetime NULL DEFAULT (getdate()),
    WakeTime    datetime NULL,
    IsRead      int NULL DEFAULT (0)
)
GO
-- @ToUserID: one user ID or several, comma-separated
CREATE PROCEDURE System_SendMessage
    @SendUserID varchar(20),
    @ToUserID   varchar(4000),
    @Content    nvarchar(4000),
    @WakeTime   varchar(30) = NULL
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @MaxID bigint
    SELECT @MaxID = ISNULL(MAX(MessageID), 0) FROM System_Message
    INSERT INTO System_Message (MessageID, SendUserID, [Content], ToUserID, [DateTime], WakeTime, IsRead)
    SELECT @MaxID + ROW_NUMBER() OVER (ORDER BY F1), @SendUserID, @Content, F1, GETDATE(), NULLIF(@WakeTime, ''), 0
    FROM dbo.f_splitstr(@ToUserID, ',')
    RETURN 100
END
GO
-- returns the due unread messages @SendUserID sent to @UserID and marks them read
CREATE PROCEDURE System_ReadMessage
    @UserID     varchar(20),
    @SendUserID varchar(20)
AS
BEGIN
    SET NOCOUNT ON
    SELECT A.*, B.UserName FROM System_Message A LEFT JOIN System_Users B ON A.SendUserID = B.UserID
    WHERE A.ToUserID = @UserID AND A.SendUserID = @SendUserID AND A.IsRead = 0 AND ISNULL(A.WakeTime, 0) < GETDATE()
    ORDER BY A.ID
    UPDATE System_Message SET IsRead = 1
    WHERE ToUserID = @UserID AND SendUserID = @SendUserID AND IsRead = 0 AND ISNULL(WakeTime, 0) < GETDATE()
    RETURN 100
END
GO

-- J36 SMS queue (SystemSendMobile): company and user packages, queue, send log, bad words
CREATE TABLE MSG_CompanyInfo (
    ID           bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CheckFlag    int NULL DEFAULT (1),
    PowerCode    varchar(200) NULL,
    PowerNum     bigint NULL DEFAULT (0),
    SysPowerNum  bigint NULL DEFAULT (0),
    UserPowerNum bigint NULL DEFAULT (0),
    SendNum      bigint NULL DEFAULT (0),
    SysSendNum   bigint NULL DEFAULT (0),
    UserSendNum  bigint NULL DEFAULT (0)
)
GO
CREATE TABLE MSG_UserInfo (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID     bigint NOT NULL,
    PowerCode  varchar(200) NULL,
    PowerNum   bigint NULL DEFAULT (0),
    SendNum    bigint NULL DEFAULT (0)
)
GO
-- MessageStatus: 0 queued, 9 system message, -1 failed
CREATE TABLE Crm_MessageInfo (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TemplateID      bigint NULL,
    BatchID         varchar(50) NULL,
    Destination     varchar(20) NULL,
    DestinationName nvarchar(100) NULL,
    MessageContent  nvarchar(max) NULL,
    OperatorCode    varchar(20) NULL,
    SendTime        datetime NULL,
    MessageStatus   int NULL DEFAULT (0),
    CustomerID      bigint NULL,
    MessageType     int NULL DEFAULT (0),
    PrecinctID      bigint NULL,
    HouseInfo       nvarchar(500) NULL,
    BusinessType    nvarchar(100) NULL,
    CreateTime      datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE CRM_MessageInfoLog (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TemplateID      bigint NULL,
    BatchID         varchar(50) NULL,
    Destination     varchar(20) NULL,
    DestinationName nvarchar(100) NULL,
    MessageContent  nvarchar(max) NULL,
    OperatorCode    varchar(20) NULL,
    CustomerID      varchar(20) NULL,
    Summary         nvarchar(500) NULL,
    MessageStatus   varchar(10) NULL,
    CreateTime      datetime NULL DEFAULT (getdate())
)
GO
-- read by the outside SMS sender (ReadStatus 0 = not yet taken)
CREATE TABLE CRM_MessageSend (
    ID               bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MessageID        bigint NULL,
    Destination      varchar(20) NULL,
    MessageContent   nvarchar(max) NULL,
    LinkName         nvarchar(100) NULL,
    MessageType      int NULL,
    BusinessType     int NULL,
    BusinessID       bigint NULL,
    BusinessStepID   int NULL,
    BusinessUserType int NULL,
    CreateUserID     bigint NULL,
    PrecinctID       bigint NULL,
    HouseInfo        nvarchar(500) NULL,
    ReadStatus       int NULL DEFAULT (0),
    CreateTime       datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_BadWords (
    ID       bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BadWords nvarchar(max) NULL
)
GO
CREATE TABLE Msg_SensitiveKeyWords (
    ID      bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    KeyWord nvarchar(100) NULL,
    ISDel   int NULL DEFAULT (0)
)
GO

-- J38 customer-tracking reminders pushed to the sales app
CREATE TABLE Sales_CustomerTrack (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NULL,
    CustomerName  nvarchar(100) NULL,
    TrackContent  nvarchar(500) NULL,
    NextTrackTime datetime NULL,
    IsPush        int NULL DEFAULT (0)
)
GO
CREATE TABLE Sales_App_PushMessage (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID     bigint NULL,
    Title      nvarchar(200) NULL,
    [Content]  nvarchar(1000) NULL,
    BusinessID bigint NULL,
    CreateTime datetime NULL DEFAULT (getdate()),
    IsRead     int NULL DEFAULT (0)
)
GO
CREATE PROCEDURE Sales_App_CustomerTrack_TimeingPushMessage
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Now datetime
    SET @Now = GETDATE()
    INSERT INTO Sales_App_PushMessage (UserID, Title, [Content], BusinessID, CreateTime)
    SELECT UserID, N'客户跟进提醒', CustomerName + N'：' + ISNULL(TrackContent, ''), ID, @Now
    FROM Sales_CustomerTrack WHERE IsPush = 0 AND NextTrackTime <= @Now
    UPDATE Sales_CustomerTrack SET IsPush = 1 WHERE IsPush = 0 AND NextTrackTime <= @Now
    RETURN 100
END
GO

-- J39 operation logs (SystemOperationLog)
CREATE TABLE HR_UserInfo_Log (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID     bigint NULL,
    Summary    nvarchar(max) NULL,
    CreateTime datetime NULL DEFAULT (getdate()),
    IP         varchar(50) NULL,
    [Type]     varchar(20) NULL,
    CreateID   bigint NULL
)
GO
-- [0] the total count, [1] the page; @whereString on A = System_OperationLog, B = System_Users
CREATE PROCEDURE Proc_System_OperationLog_Query
    @whereString varchar(800),
    @pageSize    bigint,
    @pageNo      bigint
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @from nvarchar(1000), @q nvarchar(max)
    IF @pageNo < 1 SET @pageNo = 1
    SET @from = ' FROM System_OperationLog A LEFT JOIN System_Users B ON A.UserID = B.UserID WHERE ' + @whereString
    SET @q = 'SELECT COUNT(*)' + @from
    EXEC (@q)
    SET @q = 'SELECT A.*, B.UserName' + @from + ' ORDER BY A.OperatorDate DESC, A.ID DESC OFFSET '
           + CAST((@pageNo - 1) * @pageSize AS varchar(20)) + ' ROWS FETCH NEXT ' + CAST(@pageSize AS varchar(20)) + ' ROWS ONLY'
    EXEC (@q)
    RETURN 0
END
GO
-- the typed business log (TypeID set: 1 scan date, 3 stock event ...), same shape
CREATE PROCEDURE Proc_System_OperationCarLog_Query
    @whereString varchar(800),
    @pageSize    bigint,
    @pageNo      bigint
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @w varchar(900)
    SET @w = 'A.TypeID IS NOT NULL AND ' + @whereString
    EXEC Proc_System_OperationLog_Query @w, @pageSize, @pageNo
    RETURN 0
END
GO
-- login view: per user the number of logins (System_LoginLog, written by System_UserLogin; of client @TypeID when given) and the last one;
-- @CID: comma-separated user IDs (all when empty)
CREATE PROCEDURE System_UserLoginLog
    @CID    varchar(4000),
    @UserID bigint,
    @TypeID varchar(20)
AS
BEGIN
    SET NOCOUNT ON
    SELECT A.UserID, B.UserName, COUNT(*) AS LoginCount, MAX(A.LoginTime) AS LastDate
    FROM System_LoginLog A LEFT JOIN System_Users B ON A.UserID = B.UserID
    WHERE (ISNULL(@CID, '') = '' OR A.UserID IN (SELECT F1 FROM dbo.f_splitstr(@CID, ',')))
      AND (ISNULL(@TypeID, '') = '' OR A.ClientMode = @TypeID)
    GROUP BY A.UserID, B.UserName
    ORDER BY A.UserID
    RETURN 0
END
GO

-- Settings
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName) VALUES (9010058001, N'邮件发送设置')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName) VALUES (900109, N'SQL日志')
GO
-- 9010058001/1-7 (SMTP user, password, host, port, SSL, from address, from name for Mail.SendMail) are seeded in users.sql
-- 900109/1: log database connection string (DES-encrypted; empty = the main database); 900109/4: 1 = log the log's own slow inserts to file
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (900109, 1, N'日志数据库连接', '')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (900109, 4, N'日志写文件', '0')
GO
