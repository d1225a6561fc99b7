-- Settings area (J20-J32, J80, J81): company, parameters, security, reference and office data, in SQL Server's own T-SQL (GO-separated).

-- 公司资料 (SystemCompany, J20)
CREATE TABLE System_Company (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompanyID       int NULL,
    CompanyName     nvarchar(200) NULL,
    CompanyNameEng  nvarchar(200) NULL,
    Title           nvarchar(200) NULL,
    SysTitle        nvarchar(200) NULL,
    Logo            nvarchar(500) NULL,
    SysLogo         nvarchar(500) NULL,
    Address         nvarchar(500) NULL,
    Contact         nvarchar(100) NULL,
    ContactPhone    varchar(100) NULL,
    ContactEmail    varchar(200) NULL,
    Fax             varchar(100) NULL,
    Register        varchar(500) NULL,
    RegDate         datetime NULL,
    ValidityDate    datetime NULL,
    AppLogoFileID   varchar(50) NULL
)
GO
INSERT INTO System_Company (CompanyID, CompanyName, SysTitle, Title) VALUES (1, N'BelleRia', N'BelleRia OA', N'BelleRia OA')
GO
CREATE TABLE System_Company_Setting (
    ID                  bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Title               nvarchar(200) NULL,
    CompanyID           int NULL,
    CompanyName         nvarchar(200) NULL,
    CompanyNameEng      nvarchar(200) NULL,
    Address             nvarchar(500) NULL,
    Contact             nvarchar(100) NULL,
    Ver                 varchar(50) NULL,
    InstallDate         varchar(50) NULL,
    DepCompanyID        varchar(100) NULL,
    DepGroupID          varchar(100) NULL,
    AppLogoFileID       varchar(50) NULL,
    AppWorkBenchFileID  varchar(50) NULL
)
GO
-- 本库的分库设置 (SystemConfigs, DBDataSync J55)
CREATE TABLE System_Configs (
    ID                        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IsMainDB                  int NULL DEFAULT (1),
    DBPartitionID             bigint NULL DEFAULT (0),
    PrecinctLastSyncDateTime  datetime NULL,
    CustomerLastSyncDateTime  datetime NULL,
    DataSyncState             varchar(20) NULL DEFAULT ('Stoped'),
    DataSyncBeginTime         datetime NULL,
    SystemDataLastSyncDateTime datetime NULL
)
GO
INSERT INTO System_Configs (IsMainDB, DBPartitionID, DataSyncState) VALUES (1, 0, 'Stoped')
GO
-- 系统配置：修改公司资料
CREATE PROCEDURE System_Config
    @UserID       varchar(1000),
    @CompanyName  varchar(1000) = NULL,
    @Title        varchar(1000) = NULL,
    @SysTitle     varchar(1000) = NULL,
    @Address      varchar(1000) = NULL,
    @Contact      varchar(1000) = NULL,
    @Fax          varchar(1000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE System_Company SET CompanyName = ISNULL(@CompanyName, CompanyName), Title = ISNULL(@Title, Title),
        SysTitle = ISNULL(@SysTitle, SysTitle), Address = ISNULL(@Address, Address), Contact = ISNULL(@Contact, Contact), Fax = ISNULL(@Fax, Fax)
    RETURN 100
END
GO

-- 登录安全 (SystemSafety, SystemMAC, J23)
CREATE TABLE System_Safety (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    passwdStatus  varchar(50) NULL,
    picPass       varchar(50) NULL,
    fromIP        varchar(50) NULL,
    endIP         varchar(50) NULL
)
GO
CREATE TABLE System_MAC (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MAC           varchar(200) NOT NULL,
    IP            varchar(50) NULL,
    Status        int NULL DEFAULT (0),
    Remark        nvarchar(500) NULL,
    CreateUserID  bigint NULL,
    CreateTime    datetime NULL DEFAULT (getdate()),
    UpdateUserID  bigint NULL,
    UpdateTime    datetime NULL
)
GO

-- 会议室、公告 (J25, J26)
CREATE TABLE System_MeetingRoom (
    ID             bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoomId         bigint NULL,
    RoomName       nvarchar(200) NULL,
    RoomStatus     varchar(20) NULL,
    RoomEquipment  nvarchar(500) NULL,
    Summary        nvarchar(2000) NULL
)
GO
CREATE TABLE System_Publish (
    ID               bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PublishId        bigint NULL,
    Type             varchar(20) NULL,
    Title            nvarchar(500) NULL,
    Content          nvarchar(max) NULL,
    PublishDateTime  datetime NULL,
    StartData        datetime NULL,
    ValidData        int NULL DEFAULT (0),
    FileId           bigint NULL,
    pType            nvarchar(50) NULL,
    path             nvarchar(500) NULL
)
GO

-- 开发商及附件 (J27)
CREATE TABLE System_Developer (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    name          nvarchar(200) NULL,
    corporate     nvarchar(100) NULL,
    address       nvarchar(500) NULL,
    phone         varchar(100) NULL,
    manager       nvarchar(100) NULL,
    managerPhone  varchar(100) NULL,
    precinct      bigint NULL,
    tendererDate  datetime NULL
)
GO
CREATE TABLE System_DeveloperFile (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DevloperID  bigint NULL,
    FileType    varchar(20) NULL,
    FileID      bigint NULL
)
GO

-- 知识库目录、档案目录 (J28)
CREATE TABLE System_Directory (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DirID         bigint NOT NULL,
    DirName       nvarchar(200) NULL,
    FatherDirID   bigint NULL DEFAULT (0),
    Layer         int NULL DEFAULT (1),
    IsLeaf        varchar(2) NULL DEFAULT ('1'),
    FileSum       int NULL DEFAULT (0),
    Type          int NULL DEFAULT (1),
    LinkID        bigint NULL,
    KeyWords      nvarchar(200) NULL,
    Summary       nvarchar(2000) NULL,
    OrderID       int NULL DEFAULT (0),
    OrderStr      varchar(200) NULL,
    AncestorName  nvarchar(2000) NULL
)
GO
-- 目录树的根 (DirID 2, Layer 2: 目录从第二层起)
INSERT INTO System_Directory (DirID, DirName, FatherDirID, Layer, IsLeaf, Type, OrderStr, AncestorName) VALUES (2, N'知识库', 0, 2, '0', 1, '0002', N'知识库')
GO
-- View: 用户可看的目录；Edit: 可维护的目录；@Key 按目录名过滤
CREATE PROCEDURE HR_Knowledge_Dir
    @UserID  bigint,
    @Key     nvarchar(200) = NULL,
    @Action  varchar(20) = 'View'
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, DirID, DirName, FatherDirID, Layer - 2 AS Layer, IsLeaf, FileSum, Type, LinkID, KeyWords, Summary
    FROM System_Directory WHERE Type IN (1, 2) AND (ISNULL(@Key, '') = '' OR DirName LIKE '%' + @Key + '%')
    ORDER BY Layer, OrderStr
    RETURN 100
END
GO
CREATE TABLE Administration_Archives (
    ID                bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ArchivesID        bigint NOT NULL,
    ArchivesName      nvarchar(200) NULL,
    FatherArchivesID  bigint NULL DEFAULT (0),
    Layer             int NULL DEFAULT (1),
    IsLeaf            varchar(2) NULL DEFAULT ('1'),
    Summary           nvarchar(2000) NULL
)
GO

-- 客户端版本与升级日志 (J29)
CREATE TABLE System_Version (
    ID                bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SoftName          nvarchar(100) NULL,
    VersionName       nvarchar(100) NULL,
    SystemType        tinyint NULL DEFAULT (0),
    VersionNumber     int NULL DEFAULT (1),
    NeedForcedUpdate  int NULL DEFAULT (0),
    VersionFeature    nvarchar(1000) NULL,
    IsCanceled        int NULL DEFAULT (0),
    CreateUserID      bigint NULL,
    CreateDate        datetime NULL DEFAULT (getdate()),
    UpdateUserID      bigint NULL,
    UpdateDate        datetime NULL
)
GO
CREATE TABLE System_VersionFiles (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VersionID     bigint NOT NULL,
    FileID        varchar(50) NULL,
    FilePath      nvarchar(500) NULL,
    CreateUserID  bigint NULL,
    CreateDate    datetime NULL DEFAULT (getdate())
)
GO
CREATE PROCEDURE System_Version_Add
    @SoftName          nvarchar(100),
    @VersionName       nvarchar(100),
    @SystemType        tinyint,
    @FileID            nvarchar(50),
    @FilePath          nvarchar(500),
    @UserID            bigint,
    @NeedForcedUpdate  int,
    @VersionFeature    nvarchar(1000)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ID bigint
    INSERT INTO System_Version (SoftName, VersionName, SystemType, VersionNumber, NeedForcedUpdate, VersionFeature, IsCanceled, CreateUserID, CreateDate)
    VALUES (@SoftName, @VersionName, @SystemType, 1, @NeedForcedUpdate, @VersionFeature, 0, @UserID, GETDATE())
    SET @ID = SCOPE_IDENTITY()
    IF ISNULL(@FileID, '0') <> '0'
        INSERT INTO System_VersionFiles (VersionID, FileID, FilePath, CreateUserID) VALUES (@ID, @FileID, @FilePath, @UserID)
    SELECT @ID AS ID
    RETURN 100
END
GO
CREATE PROCEDURE System_Version_Update
    @ID                bigint,
    @SoftName          nvarchar(100),
    @VersionName       nvarchar(100),
    @SystemType        tinyint,
    @FileID            nvarchar(50),
    @FilePath          nvarchar(500),
    @UserID            bigint,
    @NeedForcedUpdate  int,
    @VersionFeature    nvarchar(1000)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE System_Version SET SoftName = @SoftName, VersionName = @VersionName, SystemType = @SystemType, NeedForcedUpdate = @NeedForcedUpdate,
        VersionFeature = @VersionFeature, UpdateUserID = @UserID, UpdateDate = GETDATE()
    WHERE ID = @ID AND IsCanceled = 0
    IF @@ROWCOUNT = 0 RETURN -1
    IF ISNULL(@FileID, '0') <> '0'
        INSERT INTO System_VersionFiles (VersionID, FileID, FilePath, CreateUserID) VALUES (@ID, @FileID, @FilePath, @UserID)
    RETURN 100
END
GO
CREATE TABLE System_UpgradeLog (
    ID                bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RemindType        int NULL,
    VersionID         nvarchar(40) NULL,
    SystemID          int NULL,
    UpgradeContent    nvarchar(4000) NULL,
    OperatorDate      datetime NULL,
    CreateDate        datetime NULL,
    CreateUserID      varchar(40) NULL,
    OperatorUser      nvarchar(40) NULL,
    CompanyID         int NULL,
    GID               varchar(128) NULL,
    CurrUpgradeStep   int NULL,
    IsUpgradeSuccess  int NULL,
    UpgradeErrorInfo  nvarchar(max) NULL,
    UpgradeTime       int NULL,
    RemindMessage     nvarchar(4000) NULL,
    IsReminded        int NULL DEFAULT (0),
    estimateUPDate    datetime NULL
)
GO

-- 到期提醒设置、首页概况 (J30)
CREATE TABLE System_WakeSetup (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WakeType    varchar(50) NULL,
    Roles       varchar(50) NULL,
    RolesName   nvarchar(200) NULL,
    TimeType    int NULL DEFAULT (0),
    BeforeDays  int NULL DEFAULT (0)
)
GO
-- 首页概况：有效公告数、本人的提醒设置数
CREATE PROCEDURE HomePage_Overview
    @UserID bigint
AS
BEGIN
    SET NOCOUNT ON;
    SELECT (SELECT COUNT(*) FROM System_Publish WHERE DATEADD(day, ValidData, StartData) >= CONVERT(varchar(10), GETDATE(), 120)) AS PublishCount,
           (SELECT COUNT(*) FROM System_WakeSetup W INNER JOIN System_RoleUser R ON CAST(R.RoleID AS varchar(50)) = W.Roles WHERE R.UserID = @UserID) AS WakeCount
    RETURN 100
END
GO

-- 手机端意见反馈 (J31)
CREATE TABLE System_App_Feedback (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Title         nvarchar(200) NULL,
    Content       nvarchar(2000) NULL,
    UserID        bigint NULL,
    CreateTime    datetime NULL DEFAULT (getdate()),
    UpdateTime    datetime NULL,
    UpdateUserID  bigint NULL,
    PrecinctID    bigint NULL DEFAULT (0),
    Status        int NULL DEFAULT (1)
)
GO

-- 短网址 (J32)
CREATE TABLE Wygl_Charge_ShortUrl (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Url         varchar(2000) NULL,
    CreateTime  datetime NULL DEFAULT (getdate())
)
GO

-- 拓展管理：删除城市前检查引用 (SystemNationalCity.TreeDelete)
CREATE TABLE ProjectExpand_CustomerInfo (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ProvinceID  varchar(20) NULL,
    CityID      varchar(20) NULL,
    DistrictID  varchar(20) NULL
)
GO
CREATE TABLE ProjectExpand_ProjectInfo (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ProvinceID  varchar(20) NULL,
    CityID      varchar(20) NULL,
    DistrictID  varchar(20) NULL
)
GO

-- 新加坡流程参数：来电类型、去电类型、默认设置、服务级别 (SystemParamValue.FindParameter)
CREATE PROCEDURE Sr_FindParameter
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ParamValueID, ParamValueName, ParamValue FROM System_ParamValue WHERE ParamTypeID = 90100711 AND Status = 1 ORDER BY OrderID
    SELECT ParamValueID, ParamValueName, ParamValue FROM System_ParamValue WHERE ParamTypeID = 90100712 AND Status = 1 ORDER BY OrderID
    SELECT ParamValueID, ParamValueName, ParamValue, ParamText FROM System_ParamValue WHERE ParamTypeID = 90100713 AND Status = 1 ORDER BY OrderID
    SELECT ParamValueID, ParamValueName, ParamValue, ParamText FROM System_ParamValue WHERE ParamTypeID = 90100714 AND Status = 1 ORDER BY OrderID
    RETURN 100
END
GO

-- 参数类型与参数值
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (901001, N'系统设置', N'系统')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (901009, N'参数缓存', N'系统')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (901022, N'域名白名单开关', N'系统')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (901023, N'域名白名单', N'系统')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel, ModifyFlag) VALUES (13, N'登录安全', N'系统', 2)
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (12, N'会议室状态', N'行政')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (23, N'公告类型', N'行政')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (30101001, N'开发商附件类型', N'项目')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (90100515, N'到期提醒类型', N'系统')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamInModel) VALUES (90100705, N'意见反馈状态', N'系统')
GO
-- 901009/1 参数缓存 (1 启用)；901009/2 Hash表缓存 (>0 启用)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901009, 1, N'参数缓存', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901009, 2, N'Hash表缓存', '0')
-- 901001: 17 登录背景图、20 MAC地址校验、24/27/28/29/31/32/34/35 各端图片（文件ID，0 无）
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 17, N'登录背景图', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 20, N'MAC地址校验', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 24, N'客户端启动画面', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 27, N'客户端顶部图片', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 28, N'Android下载图片', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 29, N'iOS下载图片', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 31, N'二维码图片', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 32, N'V9启动画面', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 34, N'登录标题图片', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901001, 35, N'最小化LOGO', '0')
-- 901022/1 域名白名单开关 (1 启用)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901022, 1, N'启用域名白名单', '0')
-- 允许出门 (10000000/76) 与在住客户短信验证 (30350017/1) 互相校验
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000000, 76, N'允许出门', '1')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (30350017, 1, N'在住客户短信验证是否启用', '0')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (12, 1, N'空闲', '1', 1)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (12, 2, N'停用', '2', 2)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (23, 1, N'通知', '1', 1)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (23, 2, N'公告', '2', 2)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (30101001, 1, N'营业执照', '1', 1)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (90100515, 1, N'合同到期', '1', 1)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (90100515, 56, N'手机端提醒', '56', 2)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (90100705, 1, N'未处理', '1', 1)
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (90100705, 2, N'已处理', '2', 2)
GO
