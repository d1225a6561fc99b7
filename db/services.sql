-- Numbering, outside services and web entities (J67-J74, J83), in SQL Server's own T-SQL (GO-separated).
-- WEB_*, HR_*, BCRM_Legal_Unit, CRM_Customer* and the O2O/OAuth parameters are in db/files.sql.

-- 业务编码规则 (PublicFuction.GetRoleCode / ConfirmRoleCode). CodeRole 1 前缀 2 单号 3 后缀 4 全有
CREATE TABLE System_CodeRole (
    ID               bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CodeTypeID       varchar(50) NOT NULL,
    CodeTypeName     nvarchar(100) NULL,
    Prefix           nvarchar(50) NULL DEFAULT (''),
    Length           int NULL DEFAULT (4),
    Postfix          nvarchar(50) NULL DEFAULT (''),
    BeginNo          bigint NULL DEFAULT (1),
    CodeRole         varchar(2) NULL DEFAULT ('2'),
    LastGetCodeDate  datetime NULL
)
GO
INSERT INTO System_CodeRole (CodeTypeID, CodeTypeName, Prefix, Length, Postfix, BeginNo, CodeRole, LastGetCodeDate) VALUES ('10400502', N'用户编号', '', 6, '', 1001, '2', '2020-01-01')
GO

-- 主库经同义词看 BPM 库的投诉处理单 (GenNum 不带 BPM 标志时经 DataSource 读它)
CREATE SYNONYM BPM_投诉处理单 FOR BPMDB.dbo.BPM_投诉处理单
GO

-- 以下在 BPM 库 (BPMDB, 参数 100801/2; db/bpm.sql 建库)
USE BPMDB
GO
-- BPM 单据编号 (GenNum; 连接串取站点目录 Server.config, 或 BPMDataSource)
CREATE TABLE BPM_投诉处理单 (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WorkOrderID     varchar(20) NULL,
    ServicesID      varchar(20) NULL,
    CustomerRoomID  bigint NULL,
    CreateDate      datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE BPM_CompFW (
    ID       bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Number   varchar(20) NULL,
    NumYear  varchar(20) NULL
)
GO
CREATE TABLE BPM_CommentsHandle (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ServicesID varchar(20) NULL)
GO
CREATE TABLE BPM_Consult (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ServicesID varchar(20) NULL)
GO
CREATE TABLE BPM_AdviceForm (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ServicesID varchar(20) NULL)
GO
CREATE TABLE BPM_OtherHandle (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ServicesID varchar(20) NULL)
GO
CREATE TABLE BPM_ComplaintReport (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, Number varchar(20) NULL)
GO

-- Java 事件服务调用日志 (GenNum.EventPublicService). HandleStatus 0 成功 1 失败
CREATE TABLE BPM_EventBusinessOpLog (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TaskID        int NULL,
    StepID        int NULL,
    EventName     varchar(100) NULL,
    ServiceName   varchar(100) NULL,
    NWCode        varchar(500) NULL,
    RequestData   nvarchar(4000) NULL,
    HandleStatus  tinyint NULL,
    FailReason    nvarchar(4000) NULL,
    CreateDate    datetime NULL,
    CreateUserID  bigint NULL
)
GO

-- 共享中心工单 (Eqb)
CREATE TABLE BPM_2_共享中心工单 (
    ID                  bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TaskID              int NULL,
    EntrantID           bigint NULL,
    UserID              bigint NULL,
    SalaryDepartmentID  bigint NULL,
    UUID                varchar(100) NULL
)
GO
