-- Users area (J01-J06, J33, J34): employees, passwords, login, online, personal settings, in SQL Server's own T-SQL (GO-separated).

CREATE TABLE System_Users (
    ID                    bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID                bigint NOT NULL,
    Account               varchar(200) NULL,
    AgentID               varchar(2000) NULL,
    Password              varchar(100) NULL,
    UserName              nvarchar(100) NULL,
    PostTitle             nvarchar(200) NULL,
    DepartmentID          bigint NULL,
    UserStatus            int NULL DEFAULT (1),
    ValidityDate          datetime NULL,
    ChargePwdDate         datetime NULL,
    Underlings            varchar(4000) NULL,
    UnderlingName         nvarchar(4000) NULL,
    IsDifficulty          int NULL DEFAULT (1),
    CompanyID             varchar(100) NULL,
    AccountForThirdSystem varchar(200) NULL,
    ShowState             int NULL DEFAULT (0),
    OwnerCompanyID        varchar(100) NULL,
    OwnerGroupID          varchar(100) NULL,
    IDType                varchar(50) NULL,
    DocSendUserNames      nvarchar(2000) NULL,
    DocSendUserID         varchar(2000) NULL,
    DisCountQuota         decimal(18,2) NULL,
    CertificateName       varchar(100) NULL,
    CertificateNum        varchar(100) NULL,
    SpecialFunction       varchar(2000) NULL,
    Sex                   int NULL DEFAULT (0),
    Birthday              datetime NULL,
    MobilePhone           varchar(100) NULL,
    HomePhone             varchar(100) NULL,
    Email                 varchar(200) NULL,
    Business              int NULL DEFAULT (0),
    Post                  varchar(50) NULL,
    WorkType              varchar(50) NULL,
    SalaryLevel           varchar(50) NULL,
    EduLevel              varchar(50) NULL,
    GradeLevel            int NULL DEFAULT (0),
    WorkDate              datetime NULL,
    BeginWorkDate         datetime NULL,
    OrderID               int NULL DEFAULT (0),
    PhotoID               bigint NULL,
    EmployeePicPath       varchar(500) NULL,
    FlowStatus            varchar(20) NULL,
    isIDM                 int NULL DEFAULT (0),
    Height                varchar(20) NULL,
    Weight                varchar(20) NULL,
    HomeAddress           nvarchar(500) NULL,
    NowPlaceAddress       nvarchar(500) NULL,   -- Eqb.GetJoinRecord (J70)
    Remark                nvarchar(2000) NULL,
    State                 varchar(20) NULL,
    City                  varchar(20) NULL,
    County                varchar(20) NULL,
    bankState             varchar(20) NULL,
    bankCity              varchar(20) NULL,
    CreateTime            datetime NULL DEFAULT (getdate()),
    -- 人事表单 (SystemUsers.addInfo, upInfo, QuerySmart)
    StrongSuit nvarchar(500) NULL, Married varchar(20) NULL, HomePlace nvarchar(200) NULL, Polity varchar(20) NULL, Blood varchar(20) NULL,
    Health nvarchar(100) NULL, TeachDutyClass varchar(50) NULL, BankType varchar(50) NULL, BankCode varchar(100) NULL, IsVeteran int NULL,
    FixedPers decimal(18,2) NULL, FixSalaryDate datetime NULL, AssuranceInfo nvarchar(500) NULL, UrgencyContractPer nvarchar(100) NULL,
    UrgencyContractPhone varchar(100) NULL, PublicCatsh varchar(100) NULL, PrivadeCash varchar(100) NULL, ChineseDate varchar(50) NULL,
    GroupsType varchar(50) NULL, BelongSystem varchar(500) NULL, UserType varchar(50) NULL, WorkCompany nvarchar(200) NULL,
    JoinPartyDate datetime NULL, JoinWorkDate datetime NULL, IsPolity int NULL, IsCrime int NULL, DisHistory nvarchar(2000) NULL,
    SocialBase nvarchar(200) NULL, Archives nvarchar(200) NULL, School nvarchar(200) NULL, ResidenceType varchar(50) NULL,
    TempLiveNo varchar(100) NULL, HomeAddressCode varchar(50) NULL, Nation varchar(50) NULL, Speciality nvarchar(500) NULL,
    HelpLiveNo varchar(100) NULL, NowPlaceAddressCode varchar(50) NULL, PolicePhone varchar(100) NULL, ProbationPost varchar(50) NULL,
    -- 人员选择与总览 (SystemUsers.QueryForSelector, QueryOverView)
    Evaluation varchar(50) NULL, BusinessLevel varchar(50) NULL, FinanceCompany varchar(50) NULL, Section varchar(50) NULL,
    RedGreenPoint varchar(50) NULL, PostType varchar(50) NULL, ContractDepartID bigint NULL, Constellation varchar(50) NULL,
    IsContract int NULL, RuitingChannel varchar(50) NULL, CareerGuide bigint NULL,
    -- 最后修改时间：分区同步 (DBDataSync) 只推送此后改过的员工；改动时由触发器置为 getdate()
    LastUpdateDateTime    datetime NULL DEFAULT (getdate())
)
GO
CREATE INDEX IX_System_Users_UserID ON System_Users (UserID)
GO
CREATE TRIGGER System_Users_LastUpdate ON System_Users AFTER UPDATE
AS
BEGIN
    SET NOCOUNT ON
    UPDATE System_Users SET LastUpdateDateTime = GETDATE() WHERE ID IN (SELECT ID FROM inserted)
END
GO
-- per-user rights and login state (CheckCode*: the forgotten-password SMS code)
CREATE TABLE System_UserPermission (
    ID                   bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID               bigint NOT NULL,
    Type                 varchar(10) NULL,
    DirectSupervisor     bigint NULL,
    DepartmentsID        varchar(4000) NULL,
    ManageDepartmentsID  varchar(4000) NULL,
    DocDepartmentsID     varchar(4000) NULL,
    UserUnitIds          varchar(4000) NULL,
    PrecinctName nvarchar(2000) NULL, PrecinctID varchar(2000) NULL, Especially varchar(50) NULL,
    Skin                 varchar(50) NULL,
    LastSkin             varchar(50) NULL,
    NavShowType          int NULL,
    DBAccessID           bigint NULL,
    LoginError           int NULL DEFAULT (0),
    CheckCode            varchar(20) NULL,
    CheckCodeTime        datetime NULL,
    CheckCodeRun         int NULL DEFAULT (0),
    ExecPowerTime        datetime NULL
)
GO
CREATE TABLE System_UserDepartment (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NOT NULL,
    DepartmentID  bigint NOT NULL,
    BusinessID    int NULL DEFAULT (0),
    CreateTime    datetime NULL DEFAULT (getdate()),
    UpdateTime    datetime NULL
)
GO
-- login accounts: each user's account with its rights and department (SystemOnline.LoginAccount)
CREATE VIEW System_UserAccount AS
SELECT A.UserID, A.AgentID, A.Account, A.AccountForThirdSystem, A.UserName, A.Password, A.ValidityDate, A.DepartmentID, A.CertificateName,
    A.UserStatus, B.Type AS ManageDepartmentType, A.ChargePwdDate, A.Underlings AS UnderLings, A.SpecialFunction, B.DBAccessID, B.LoginError,
    A.MobilePhone, C.DepartmentName, C.AncestorName
FROM System_Users A
LEFT JOIN System_UserPermission B ON A.UserID = B.UserID
LEFT JOIN System_Department C ON A.DepartmentID = C.DepartmentID
WHERE ISNULL(A.Account, '') <> ''
GO
CREATE TABLE System_LoginLog (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID      bigint NULL,
    Account     varchar(200) NULL,
    IP          varchar(50) NULL,
    ClientMode  varchar(20) NULL,
    UserUA      nvarchar(200) NULL,
    Status      int NULL DEFAULT (1),
    Remark      nvarchar(500) NULL,
    LoginTime   datetime NULL DEFAULT (getdate()),
    LogoutTime  datetime NULL,
    Action      varchar(200) NULL
)
GO
-- who is online: one row per user (Status 1 online, 9 offline)
CREATE TABLE System_Online (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID     bigint NOT NULL,
    LogID      bigint NULL,
    IP         varchar(50) NULL,
    Status     varchar(10) NULL DEFAULT ('1'),
    LoginDate  datetime NULL DEFAULT (getdate()),
    URL        nvarchar(2000) NULL
)
GO
CREATE TABLE System_Users_History (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NULL,
    OpUserID      bigint NULL,
    FieldName     varchar(100) NULL,
    FieldValue    nvarchar(2000) NULL,
    ChangeType    int NULL,
    ChangeTag     varchar(100) NULL,
    ChangeRemark  nvarchar(2000) NULL,
    CreateTime    datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_Users_AccountChangeLog (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID      bigint NULL,
    OldAccount  varchar(200) NULL,
    NewAccount  varchar(200) NULL,
    CreateTime  datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_UserBelongSystem (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID          bigint NULL,
    BelongSystemID  varchar(50) NULL,
    CreateUserID    bigint NULL
)
GO
CREATE TABLE System_UserChoiceHistory (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CreateUserID  bigint NULL,
    UserID        bigint NULL,
    CreateDate    datetime NULL DEFAULT (getdate())
)
GO
-- headcount per department and post (posts: System_ParamValue type 30)
CREATE TABLE System_DepartmentPost (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DepartmentID  bigint NULL,
    PostID        varchar(50) NULL,
    PeopleNumber  int NULL DEFAULT (0),
    ShijiNum      int NULL DEFAULT (0),
    Remark        nvarchar(500) NULL
)
GO
-- 人事异动 (TypeID)：参数 1040051125/1 开启时，编制统计据此不计离职人员
CREATE TABLE HR_ChangeDetail (
    ID               bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID           bigint NULL,
    TypeID           int NULL,
    DimissionReason  nvarchar(500) NULL
)
GO
-- 每人最近一次异动的离职原因 (SystemUsers.QueryForSelector)
CREATE VIEW hr_changedetail_view AS
SELECT A.UserID, A.DimissionReason FROM HR_ChangeDetail A
WHERE A.ID = (SELECT MAX(B.ID) FROM HR_ChangeDetail B WHERE B.UserID = A.UserID)
GO
-- 劳动合同：每人最近签的一份 (HR_Contract_View)
CREATE TABLE HR_Contract (
    ID                   bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID               bigint NULL,
    ContractSubjectID    bigint NULL,
    ContractSubjectName  nvarchar(200) NULL,
    BeginDate            datetime NULL,
    EndDate              datetime NULL,
    SignDate             datetime NULL,
    Status               int NULL DEFAULT (1)
)
GO
CREATE VIEW HR_Contract_View AS
SELECT A.UserID, A.ContractSubjectID, A.ContractSubjectName, A.BeginDate, A.EndDate, A.SignDate, A.Status FROM HR_Contract A
WHERE A.ID = (SELECT MAX(B.ID) FROM HR_Contract B WHERE B.UserID = A.UserID)
GO
-- 学历 (IsFirstDegree = 1：第一学历)
CREATE TABLE HR_Education (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID          bigint NULL,
    IsFirstDegree   int NULL DEFAULT (0),
    GraduateSchool  nvarchar(200) NULL,
    GraduateMajor   nvarchar(200) NULL,
    ChangeLevel     varchar(50) NULL,
    Degree          varchar(50) NULL
)
GO
CREATE TABLE HR_FamilyInfo (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID      bigint NULL,
    MemberName  nvarchar(100) NULL,
    Mobile      varchar(100) NULL
)
GO
-- 薪资停发记录
CREATE TABLE HR_SalaryInfoLog (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NULL,
    CreateUserID  bigint NULL,
    CreateTime    datetime NULL DEFAULT (getdate())
)
GO
-- 考勤：签到人员 (IsCompanyCheckUser = 1：公司统一签到) 和考勤记录
CREATE TABLE HR_WorkCheckUsers (
    ID                  bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID              bigint NULL,
    IsCompanyCheckUser  int NULL DEFAULT (0)
)
GO
CREATE TABLE HR_WorkCheck (
    ID      bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID  bigint NULL
)
GO
-- 员工组 (SystemUsers.QueryUserList F=2)
CREATE TABLE System_GroupList (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GroupID    bigint NULL,
    ContactID  bigint NULL
)
GO
CREATE TABLE System_UserSetting (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NOT NULL,
    SettingName   varchar(200) NULL,
    SettingValue  nvarchar(500) NULL,
    LastDate      datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_UserDeskWork (
    ID       bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID   bigint NOT NULL,
    MenuID   varchar(50) NOT NULL,
    DeskID   varchar(100) NULL,
    OrderID  int NULL DEFAULT (0)
)
GO
CREATE TABLE System_User_FavoriteMenu (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID          bigint NOT NULL,
    MenuID          varchar(50) NOT NULL,
    FatherMenuID    varchar(50) NULL,
    MenuName        nvarchar(200) NULL,
    CreateDateTime  datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE Grid_Columns (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MenuID    bigint NOT NULL,
    GridID    varchar(100) NULL,
    ColumnEN  varchar(100) NULL,
    ColumnCN  nvarchar(100) NULL,
    IsShow    int NULL DEFAULT (1),
    OrderID   int NULL
)
GO
CREATE TABLE Grid_UserColumns (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID    bigint NOT NULL,
    ColumnID  bigint NOT NULL,
    IsShow    int NULL DEFAULT (1),
    OrderID   int NULL
)
GO

-- 修改登录密码（@Password 已编码）
CREATE PROCEDURE System_Users_UpdatePassword
    @UserID bigint, @Password varchar(100), @PasswordNoEnt varchar(100), @chargePwdDate datetime, @Optype smallint, @opUserID bigint
AS
BEGIN
    UPDATE System_Users SET Password = @Password, ChargePwdDate = @chargePwdDate WHERE UserID = @UserID
    IF @@ROWCOUNT = 0 RETURN -100
    INSERT INTO System_OperationLog (UserID, Summary, TypeID) VALUES (@opUserID,
        CASE @Optype WHEN 2 THEN '重置员工' ELSE '修改员工' END + CAST(@UserID AS varchar(20)) + '的登录密码', 'Password')
    RETURN 100
END
GO
-- 员工变更历史
CREATE PROCEDURE System_Users_HistoryInsert
    @OpUserID bigint, @FieldName varchar(100), @FieldValue varchar(2000), @ChangeType int, @ChangeTag varchar(100), @ChangeRemark varchar(2000), @UserID bigint
AS
BEGIN
    INSERT INTO System_Users_History (UserID, OpUserID, FieldName, FieldValue, ChangeType, ChangeTag, ChangeRemark)
    VALUES (@UserID, @OpUserID, @FieldName, @FieldValue, @ChangeType, @ChangeTag, @ChangeRemark)
    RETURN 100
END
GO
-- 保存员工（帐号、部门、角色、权限范围）并记日志
CREATE PROCEDURE System_Users_UpdateAndLog
    @UserID bigint, @UserName varchar(100), @Account varchar(200), @AgentID varchar(2000), @Password varchar(100), @PasswordNoEnt varchar(100),
    @DepartmentID varchar(16), @RoleIDs nvarchar(4000), @UserStatus varchar(2), @ValidityDate datetime = NULL, @DirectSupervisorUserID bigint,
    @Underlings nvarchar(4000), @DepartmentIDs nvarchar(max), @ManageDepartmentIDs nvarchar(max), @DocDepartmentIDs nvarchar(max),
    @TrainingClassIDs nvarchar(4000), @SpecialFunction varchar(2000), @opIP varchar(50), @OpUserID bigint
AS
BEGIN
    IF EXISTS (SELECT 1 FROM System_Users WHERE Account = @Account AND ISNULL(@Account, '') <> '' AND UserID <> @UserID) RETURN -101
    UPDATE System_Users SET UserName = @UserName, Account = @Account, AgentID = @AgentID, Password = @Password, DepartmentID = @DepartmentID,
        UserStatus = @UserStatus, ValidityDate = @ValidityDate, Underlings = @Underlings, SpecialFunction = @SpecialFunction
    WHERE UserID = @UserID
    IF @@ROWCOUNT = 0 RETURN -100
    DELETE FROM System_RoleUser WHERE UserID = @UserID
    INSERT INTO System_RoleUser (RoleID, UserID) SELECT F1, @UserID FROM dbo.f_splitstr(@RoleIDs, ',') WHERE F1 <> ''
    IF NOT EXISTS (SELECT 1 FROM System_UserPermission WHERE UserID = @UserID)
        INSERT INTO System_UserPermission (UserID, Type) VALUES (@UserID, '1')
    UPDATE System_UserPermission SET DirectSupervisor = NULLIF(@DirectSupervisorUserID, 0), DepartmentsID = @DepartmentIDs,
        ManageDepartmentsID = @ManageDepartmentIDs, DocDepartmentsID = @DocDepartmentIDs
    WHERE UserID = @UserID
    INSERT INTO System_OperationLog (UserID, Summary, IP, TypeID, BusinessID) VALUES (@OpUserID, '修改员工' + @UserName, @opIP, 'User', @UserID)
    RETURN 100
END
GO
-- 删除员工：结果集 NS_Code, NS_Summary
CREATE PROCEDURE System_Users_DelUser
    @DelID bigint, @IP varchar(200), @UserID bigint
AS
BEGIN
    DELETE FROM System_RoleUser WHERE UserID = @DelID
    DELETE FROM System_UserDepartment WHERE UserID = @DelID
    DELETE FROM System_UserDepartmentRight WHERE UserID = @DelID
    DELETE FROM System_UserPermission WHERE UserID = @DelID
    DELETE FROM System_Users WHERE UserID = @DelID
    INSERT INTO System_OperationLog (UserID, Summary, IP, TypeID, BusinessID) VALUES (@UserID, '删除员工' + CAST(@DelID AS varchar(20)), @IP, 'User', @DelID)
    SELECT 100 AS NS_Code, '删除成功' AS NS_Summary
    RETURN 100
END
GO
-- 职员加入本人（@AUserID）所属部门
CREATE PROCEDURE HR_User_Join
    @UserID bigint, @AUserID bigint
AS
BEGIN
    INSERT INTO System_UserDepartment (UserID, DepartmentID)
    SELECT @UserID, A.DepartmentID FROM System_Users A
    WHERE A.UserID = @AUserID AND NOT EXISTS (SELECT 1 FROM System_UserDepartment D WHERE D.UserID = @UserID AND D.DepartmentID = A.DepartmentID)
    RETURN 100
END
GO
-- 清除员工的单元授权
CREATE PROCEDURE HR_DepUserUnitIds_Clear
    @BusinessCode varchar(20), @UserID varchar(20), @OpUserID bigint
AS
BEGIN
    UPDATE System_UserPermission SET UserUnitIds = '' WHERE UserID = @UserID
    INSERT INTO System_OperationLog (UserID, Summary, TypeID, BusinessID) VALUES (@OpUserID, '清除员工单元授权' + ISNULL(@BusinessCode, ''), 'User', @UserID)
    RETURN 100
END
GO
-- 重建员工可见部门：本部门、挂接部门、管理部门及其下级
CREATE PROCEDURE System_Department_UserRight
    @UserID bigint, @CreateUserID bigint = 0, @CheckMode bigint = 0
AS
BEGIN
    DECLARE @ids varchar(8000)
    SELECT @ids = ',' + CAST(ISNULL(U.DepartmentID, 0) AS varchar(20)) + ',' + ISNULL(P.ManageDepartmentsID, '') + ',' + ISNULL(P.DepartmentsID, '') + ','
    FROM System_Users U LEFT JOIN System_UserPermission P ON P.UserID = U.UserID WHERE U.UserID = @UserID
    SELECT @ids = @ids + CAST(DepartmentID AS varchar(20)) + ',' FROM System_UserDepartment WHERE UserID = @UserID
    SET @ids = REPLACE(@ids, '''', '')   -- the pages keep the ids quoted: '30','31'
    DELETE FROM System_UserDepartmentRight WHERE UserID = @UserID
    INSERT INTO System_UserDepartmentRight (UserID, DepartmentID)
    SELECT @UserID, D.DepartmentID FROM System_Department D
    WHERE EXISTS (SELECT 1 FROM dbo.f_splitstr(@ids, ',') S WHERE S.F1 <> ''
                  AND (D.DepartmentID = S.F1 OR D.AncestorID LIKE '%|' + S.F1 + '|%'))
    UPDATE System_UserPermission SET ExecPowerTime = GETDATE() WHERE UserID = @UserID
    RETURN 100
END
GO
-- 登录：记登录日志、在线表；返回 LogID, UpdatePowerTime, ExecPowerTime
CREATE PROCEDURE System_UserLogin
    @UserID varchar(20), @ClientMode varchar(20), @UserUA varchar(200), @IP varchar(20), @LastAddDepartmentTime varchar(50)
AS
BEGIN
    DECLARE @LogID bigint
    INSERT INTO System_LoginLog (UserID, Account, IP, ClientMode, UserUA)
    SELECT @UserID, Account, @IP, @ClientMode, @UserUA FROM System_Users WHERE UserID = @UserID
    SET @LogID = SCOPE_IDENTITY()
    DELETE FROM System_Online WHERE UserID = @UserID
    INSERT INTO System_Online (UserID, LogID, IP, Status, LoginDate) VALUES (@UserID, @LogID, @IP, '1', GETDATE())
    UPDATE System_UserPermission SET LoginError = 0 WHERE UserID = @UserID
    SELECT @LogID AS LogID, GETDATE() AS UpdatePowerTime, ISNULL(P.ExecPowerTime, '1900-01-01') AS ExecPowerTime
    FROM (SELECT 1 AS X) A LEFT JOIN System_UserPermission P ON P.UserID = @UserID
    RETURN 100
END
GO
-- 在线心跳：刷新在线时间和所在页面
CREATE PROCEDURE System_Online_Time
    @UserID varchar(20) = NULL, @IP varchar(20) = NULL, @LogID varchar(20), @URL varchar(max)
AS
BEGIN
    UPDATE System_Online SET LoginDate = GETDATE(), Status = '1', URL = @URL, IP = ISNULL(@IP, IP)
    WHERE LogID = @LogID OR (UserID = @UserID AND ISNULL(@LogID, '0') = '0')
    RETURN 100
END
GO
-- 本次登录的在线时长（分钟）
CREATE PROCEDURE System_OnlineTime
    @UserID varchar(20), @IP varchar(20)
AS
BEGIN
    SELECT L.LoginTime, DATEDIFF(minute, L.LoginTime, GETDATE()) AS OnlineMinutes, O.IP, O.Status
    FROM System_Online O INNER JOIN System_LoginLog L ON L.ID = O.LogID WHERE O.UserID = @UserID
    RETURN 100
END
GO
-- 用户当前的提醒消息（@Flag 0 全部, 1 消息, 2 提示）
CREATE PROCEDURE System_UserMessage
    @UserID varchar(20), @Flag int
AS
BEGIN
    SELECT ID, Title, Link, TypeID, WakeTime FROM System_TimeMessage
    WHERE UserID = @UserID AND IsRead = 0 AND IsFinish = 0 AND ISNULL(WakeTime, GETDATE()) <= GETDATE()
    ORDER BY WakeTime
    RETURN 100
END
GO
-- 退出：下线并记退出时间
CREATE PROCEDURE System_UserUnLogin
    @UserID bigint, @LogID bigint, @IP varchar(50), @Action varchar(200)
AS
BEGIN
    DECLARE @ID bigint
    SELECT @ID = MAX(ID) FROM System_LoginLog WHERE UserID = @UserID AND (ID = @LogID OR @LogID = 0)
    UPDATE System_LoginLog SET LogoutTime = GETDATE(), Action = @Action WHERE ID = @ID
    UPDATE System_Online SET Status = '9' WHERE UserID = @UserID
    RETURN 100
END
GO
-- 常用联系人：记下所选帐号
CREATE PROCEDURE System_Users_ChoiceHistory
    @Accounts varchar(8000), @UserID bigint
AS
BEGIN
    DELETE FROM System_UserChoiceHistory WHERE CreateUserID = @UserID
        AND UserID IN (SELECT U.UserID FROM System_Users U INNER JOIN dbo.f_splitstr(@Accounts, ',') S ON S.F1 = U.Account)
    INSERT INTO System_UserChoiceHistory (CreateUserID, UserID)
    SELECT @UserID, U.UserID FROM System_Users U INNER JOIN dbo.f_splitstr(@Accounts, ',') S ON S.F1 = U.Account
    RETURN 100
END
GO
-- 手机端按姓名找人
CREATE PROCEDURE System_Users_GetByUserName_PDA
    @UserName varchar(50)
AS
BEGIN
    SELECT A.UserID, A.UserName, A.Account, A.MobilePhone, A.DepartmentID, D.DepartmentName
    FROM System_Users A LEFT JOIN System_Department D ON D.DepartmentID = A.DepartmentID
    WHERE A.UserStatus = 1 AND A.UserName LIKE '%' + @UserName + '%'
    ORDER BY A.OrderID
    RETURN 100
END
GO

-- the administrator (UserID 1, password 123456 encoded; UserName admin makes him the super operator of PublicFrame.IsSuperOperator) in the head office, and two employees of the sales department
INSERT INTO System_Department (DepartmentID, FatherDepartmentID, DepartmentName, AncestorID, AncestorName, Layer, OrderStr) VALUES
 (1, '', N'总部', '|', N'总部', 1, '001'),
 (2, '1', N'销售部', '|1|', N'总部/销售部', 2, '001002')
GO
INSERT INTO System_Users (UserID, Account, Password, UserName, DepartmentID, UserStatus, IsDifficulty, Post, CertificateName, MobilePhone, Email) VALUES
 (1, 'admin', 'hsoxURzO2oM=', 'admin', 1, 1, 1, '1', 'A001', '13800000001', 'admin@localhost'),
 (2, 'lisi', 'hsoxURzO2oM=', N'李四', 2, 1, 1, '2', 'A002', '13800000002', 'lisi@localhost'),
 (3, 'wangwu', 'hsoxURzO2oM=', N'王五', 2, 1, 1, '2', 'A003', '13800000003', 'wangwu@localhost')
GO
INSERT INTO System_UserPermission (UserID, Type, ManageDepartmentsID) VALUES (1, '1', '1'), (2, '1', ''), (3, '1', '')
GO
INSERT INTO System_UserDepartmentRight (UserID, DepartmentID) VALUES (1, 1), (1, 2)
GO
-- the administrator's role, one menu on it and that menu's grid columns
INSERT INTO System_RoleUser (RoleID, UserID) VALUES (1, 1)
GO
INSERT INTO System_Menu (MenuID, MenuName, FatherMenuID, URL) VALUES (101, N'职员管理', '', 'HR/UserList.aspx')
GO
INSERT INTO System_RoleRight (RoleID, MenuID, MenuRight) VALUES (1, 101, '1111')
GO
INSERT INTO Grid_Columns (MenuID, GridID, ColumnEN, ColumnCN, IsShow, OrderID) VALUES (101, 'Users', 'UserName', N'姓名', 1, 1), (101, 'Users', 'Account', N'帐号', 1, 2)
GO
-- parameters read by the users area
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, ParamText) VALUES
 (901001, 25, N'登录出错次数上限', '5', NULL),
 (901001, 23, N'忘记密码短信模板', N'校验码：{Code}，重新设置【{UserName}】登录密码', NULL),
 (10400513, 4, N'新员工直接启用', '1', NULL),
 (90100580, 10, N'会话超时（分钟）', '20', NULL),
 (30, 1, N'经理', '1', NULL),
 (30, 2, N'专员', '2', NULL),
 (24, 1, N'在线超时（秒）', '600', NULL),
 (18, 1, N'在线', '1', NULL),
 (18, 9, N'离线', '9', NULL),
 (9010058001, 1, N'SMTP 用户', 'oa', NULL),
 (9010058001, 2, N'SMTP 密码', 'oa', NULL),
 (9010058001, 3, N'SMTP 服务器', '127.0.0.1', NULL),
 (9010058001, 4, N'SMTP 端口', '2525', NULL),
 (9010058001, 5, N'SMTP SSL', '0', NULL),
 (9010058001, 6, N'发件地址', 'oa@localhost', NULL),
 (9010058001, 7, N'发件人', N'BelleRia OA', NULL)
GO
-- 部门编制：保存部门定编人数；结果集 NS_Code, NS_Summary
CREATE PROCEDURE System_Department_SaveFixedPersons
    @DepartmentID varchar(50), @FixedPersons int
AS
BEGIN
    UPDATE System_Department SET FixedPersons = @FixedPersons WHERE DepartmentID = @DepartmentID
    SELECT 100 AS NS_Code, '保存成功' AS NS_Summary
    RETURN 100
END
GO
