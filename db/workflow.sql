-- Workflow (J48, J49) and the main-database side of BPM (J51, J52), in SQL Server's own T-SQL (GO-separated).
-- The outside BPM engine's tables live in their own database: db/bpm.sql. Its name is System_ParamValue 100801/2
-- (BPMDBSetting.DBName), used by the code as the prefix "BPMDB.." and by the BPM_* procedures below.

-- 工作流定义：流程、步骤、步骤办理人、流转动作（实体 EFlow, EFlowStep, EStepUser, EStepAction）
CREATE TABLE WF_Flow (
    ID           bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FlowID       bigint NOT NULL,
    FlowName     nvarchar(100) NULL,
    FlowCatalog  varchar(10) NULL,      -- = WF_CatalogURL.StyleCatalog
    StyleID      bigint NULL            -- = System_Style.StyleID
)
GO
CREATE TABLE WF_FlowStep (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FlowID      bigint NOT NULL,
    StepID      bigint NOT NULL,
    StepName    nvarchar(100) NULL,
    StepFlag    smallint NOT NULL DEFAULT (0),   -- StepFlagType: 1 开始, 2 中间, 3 结束
    WakeStatus  varchar(10) NULL                 -- 第1位 '1' 系统提醒，第2位 '1' 短信提醒
)
GO
CREATE TABLE WF_StepUser (
    ID      bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FlowID  bigint NOT NULL,
    StepID  bigint NOT NULL,
    UserID  bigint NOT NULL
)
GO
CREATE TABLE WF_StepAction (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FlowID          bigint NOT NULL,
    StepID          bigint NOT NULL,
    ActionID        bigint NOT NULL,
    ActionName      nvarchar(100) NULL,
    ActionFlag      char(1) NOT NULL DEFAULT ('0'),  -- ActionFlagType: 1 改变状态, 2 提交, 3 提交（不可退回）, 4 重新开始, 5 完成
    Relationship    char(1) NOT NULL DEFAULT ('0'),  -- '0' 串行, '1' 并行
    JumpStep        bigint NOT NULL DEFAULT (0),
    ActionType      int NOT NULL DEFAULT (0),
    BusinessStatus  varchar(2) NULL
)
GO

-- 流程实例与活动步骤（实体 EMainProgress, ESubProgress）
CREATE TABLE WF_MainProgress (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ProgressID      bigint NOT NULL,
    FlowID          bigint NOT NULL,
    BusinessID      bigint NULL,
    Title           nvarchar(200) NULL,
    Writer          bigint NULL,
    PassDays        bigint NULL,
    ProgressStatus  smallint NOT NULL DEFAULT (1),   -- ProgressStatusType: 1 等待, 2 运行, 3 催办, 4 暂停, 5 完成, 6 终止
    CurrentStep     bigint NULL,
    BeginDate       datetime NULL,
    EndDate         datetime NULL
)
GO
CREATE TABLE WF_SubProgress (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ProgressID      bigint NOT NULL,
    SubProgressID   bigint NOT NULL,
    FlowID          bigint NOT NULL,
    StepID          bigint NOT NULL,
    UserID          bigint NULL,
    OperatorStatus  int NOT NULL DEFAULT (1),        -- OperatorStatusType: 1 等待, 4 完成, 5 中断, 6 重新开始
    Advice          nvarchar(4000) NULL,
    MessageID       bigint NULL,
    WakeUserID      varchar(4000) NULL,
    WakeCount       bigint NULL,
    StartDate       datetime NULL,
    DealDate        datetime NULL,
    Flag            int NOT NULL DEFAULT (0),
    ActionFlag      varchar(50) NOT NULL DEFAULT ('')
)
GO
CREATE TABLE WF_ProgressUser (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ProgressID  bigint NOT NULL,
    StepID      bigint NOT NULL,
    UserID      bigint NOT NULL
)
GO

-- 业务类型与其业务表（Progress.UpdateBusinessStatus / isClose）
CREATE TABLE System_Style (
    StyleID       bigint NOT NULL PRIMARY KEY,
    StyleName     nvarchar(100) NULL,
    StyleCatalog  varchar(10) NULL
)
GO
CREATE TABLE WF_CatalogURL (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    StyleCatalog  varchar(10) NOT NULL,
    DBTableName   varchar(100) NULL,
    DBKey         varchar(100) NULL
)
GO

-- 系统内部提醒（SystemTimeMessage.add, Activity.ReaUserMessage）
CREATE TABLE System_TimeMessage (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NULL,
    FromUserID    bigint NULL,
    Title         nvarchar(200) NULL,
    Link          nvarchar(500) NULL,
    TypeID        varchar(20) NULL,
    WorkID        bigint NULL,
    BeginTime     datetime NULL,
    WakeTime      datetime NULL,
    Remark        nvarchar(500) NULL,
    IsWake        int NOT NULL DEFAULT (0),
    IsRead        int NOT NULL DEFAULT (0),
    ReadDateTime  datetime NULL,
    IsFinish      int NOT NULL DEFAULT (0),
    FinishTime    datetime NULL,
    CreateTime    datetime NULL DEFAULT (getdate())
)
GO

-- 服务工单（报修 W、送水 J、投诉 8、其他 K）与回访
CREATE TABLE SR_Services (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ServicesID      varchar(50) NULL,
    RelateID        bigint NULL,
    NWCode          varchar(20) NULL,
    ServiceState    int NOT NULL DEFAULT (0),  -- 0 待确认,1 已排单,2 已接单,3 已反馈,4 已作废,6 重新处理,7 已完成,8 已联系
    Content         nvarchar(2000) NULL,
    BusinessStatus  varchar(2) NULL,
    CloseFlag       char(1) NULL DEFAULT ('0')
)
GO
CREATE TABLE SR_Feedback (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ServiceID     bigint NOT NULL,
    CustomerIdea  nvarchar(2000) NULL,
    Satisfaction  int NULL
)
GO

-- 启动流程：新流程号，写主流程，并在开始步骤建第一个活动（等待办理）
CREATE PROCEDURE SR_Mainprogress_StartFlow
    @ProgressID      bigint OUTPUT,
    @FlowID          bigint,
    @BusinessID      bigint,
    @Title           nvarchar(200),
    @Writer          bigint,
    @PassDays        bigint,
    @ProgressStatus  bigint,
    @CurrentStep     bigint,
    @BeginDate       datetime,
    @EndDate         datetime
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @BeginStep bigint
    SELECT @ProgressID = ISNULL(MAX(ProgressID), 0) + 1 FROM WF_MainProgress
    SELECT @BeginStep = StepID FROM WF_FlowStep WHERE FlowID = @FlowID AND StepFlag = 1
    INSERT INTO WF_MainProgress (ProgressID, FlowID, BusinessID, Title, Writer, PassDays, ProgressStatus, CurrentStep, BeginDate, EndDate)
    VALUES (@ProgressID, @FlowID, @BusinessID, @Title, @Writer, @PassDays, @ProgressStatus, ISNULL(@BeginStep, @CurrentStep), @BeginDate, @EndDate)
    INSERT INTO WF_SubProgress (ProgressID, SubProgressID, FlowID, StepID, UserID, OperatorStatus, Advice, MessageID, WakeUserID, WakeCount, StartDate, DealDate, Flag)
    VALUES (@ProgressID, 1, @FlowID, ISNULL(@BeginStep, 0), 0, 1, '', 0, '', 0, GETDATE(), '1900-01-01', 0)
    RETURN 0
END
GO

-- 更新活动步骤（Activity.save）
CREATE PROCEDURE PROC_WF_SubProgress_Update
    @ProgressID      bigint,
    @SubProgressID   bigint,
    @FlowID          bigint,
    @StepID          bigint,
    @UserID          bigint,
    @OperatorStatus  int,
    @Advice          varchar(4000),
    @MessageID       bigint,
    @WakeUserID      varchar(4000),
    @WakeCount       bigint,
    @StartDate       datetime,
    @DealDate        datetime,
    @Flag            int,
    @ID              bigint
AS
BEGIN
    SET NOCOUNT ON
    UPDATE WF_SubProgress
    SET ProgressID = @ProgressID, SubProgressID = @SubProgressID, FlowID = @FlowID, StepID = @StepID, UserID = @UserID,
        OperatorStatus = @OperatorStatus, Advice = @Advice, MessageID = @MessageID, WakeUserID = @WakeUserID,
        WakeCount = @WakeCount, StartDate = @StartDate, DealDate = @DealDate, Flag = @Flag
    WHERE ID = @ID
    RETURN 0
END
GO

-- 报修/送水等工单随流程推进的状态：到结束步骤（或无下一步）为已完成，否则为已接单
CREATE PROCEDURE Services_Action
    @ProgressID  bigint,
    @JumpStep    bigint,
    @CurrStep    int,
    @FlowID      int,
    @UserID      bigint
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @BusinessID bigint, @State int
    SELECT @BusinessID = BusinessID FROM WF_MainProgress WHERE ProgressID = @ProgressID
    SET @State = 2
    IF @JumpStep = 0 OR EXISTS (SELECT 1 FROM WF_FlowStep WHERE FlowID = @FlowID AND StepID = @JumpStep AND StepFlag = 3)
        SET @State = 7
    UPDATE SR_Services SET ServiceState = @State WHERE ID = @BusinessID
    RETURN 0
END
GO

-- 会员类流程（9 人员加入, C 撤销入会, D 计入积分, E 撤销计分, F 提现, H 清算返佣, I 取消清算返佣）：
-- 把动作的业务状态写到该流程类别的业务表（WF_CatalogURL）中该业务单据上
CREATE PROCEDURE WF_SetBusinessStatus
    @ProgressID  bigint,
    @Status      int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @tablename varchar(100), @dbkey varchar(100), @BusinessID bigint, @q nvarchar(1000)
    SELECT @tablename = c.DBTableName, @dbkey = c.DBKey, @BusinessID = m.BusinessID
    FROM WF_MainProgress m, WF_Flow b, System_Style a, WF_CatalogURL c
    WHERE m.ProgressID = @ProgressID AND b.FlowID = m.FlowID AND a.StyleID = b.StyleID AND a.StyleCatalog = c.StyleCatalog
    IF @tablename IS NULL RETURN -1
    SET @q = 'UPDATE ' + @tablename + ' SET BusinessStatus = ''' + CAST(@Status AS varchar(10)) + ''' WHERE ' + @dbkey + ' = ' + CAST(@BusinessID AS varchar(20))
    EXEC (@q)
    RETURN 0
END
GO
CREATE PROCEDURE CRM_IndividualJoin @ProgressID bigint, @Status int AS
BEGIN
    DECLARE @r int
    EXEC @r = WF_SetBusinessStatus @ProgressID, @Status
    RETURN @r
END
GO
CREATE PROCEDURE CRM_CancelJoin @ProgressID bigint, @Status int AS
BEGIN
    DECLARE @r int
    EXEC @r = WF_SetBusinessStatus @ProgressID, @Status
    RETURN @r
END
GO
CREATE PROCEDURE CRM_AddIntegral @ProgressID bigint, @Status int AS
BEGIN
    DECLARE @r int
    EXEC @r = WF_SetBusinessStatus @ProgressID, @Status
    RETURN @r
END
GO
CREATE PROCEDURE CRM_CancelIntegral @ProgressID bigint, @Status int AS
BEGIN
    DECLARE @r int
    EXEC @r = WF_SetBusinessStatus @ProgressID, @Status
    RETURN @r
END
GO
CREATE PROCEDURE CRM_AddCash @ProgressID bigint, @Status int AS
BEGIN
    DECLARE @r int
    EXEC @r = WF_SetBusinessStatus @ProgressID, @Status
    RETURN @r
END
GO
CREATE PROCEDURE CRM_Liquidate @ProgressID bigint, @Status int AS
BEGIN
    DECLARE @r int
    EXEC @r = WF_SetBusinessStatus @ProgressID, @Status
    RETURN @r
END
GO
CREATE PROCEDURE CRM_CancelLiquidate @ProgressID bigint, @Status int AS
BEGIN
    DECLARE @r int
    EXEC @r = WF_SetBusinessStatus @ProgressID, @Status
    RETURN @r
END
GO

-- 积分审批结果（CallBackPack.AddIntegration）：批次中的积分、积分项与方案、会员的方案积分与会所积分
CREATE TABLE CRM_BatchCustomer (
    ID       bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BatchNo  varchar(50) NOT NULL,
    RowID    varchar(36) NOT NULL      -- = CRM_Point.RowID
)
GO
CREATE TABLE CRM_Point (
    RowID        varchar(36) NOT NULL PRIMARY KEY,
    CustomerID   varchar(36) NULL,
    PointItemID  bigint NULL,
    PointAmount  decimal(10,2) NULL DEFAULT (0),
    PointStatus  int NULL DEFAULT (0)  -- 1 审批批准, 0 未批准或拒绝
)
GO
CREATE TABLE CRM_PointItemSet (
    ID      bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PlanID  bigint NULL
)
GO
CREATE TABLE CRM_PointPlanSet (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SalonID   bigint NULL,
    PlanKind  int NULL DEFAULT (0)
)
GO
CREATE TABLE CRM_PointPlan (
    ID                  bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerID          varchar(36) NOT NULL,
    PlanID              bigint NOT NULL,
    PrevPoints          decimal(10,2) NULL DEFAULT (0),
    CurrentPointsSum    decimal(10,2) NULL DEFAULT (0),
    CurrentPrizePoints  decimal(10,2) NULL DEFAULT (0),
    NextPoints          decimal(10,2) NULL DEFAULT (0),
    ValidPoints         decimal(10,2) NULL DEFAULT (0)
)
GO
CREATE TABLE CRM_CustomerSalon (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerID  varchar(36) NOT NULL,
    SalonID     bigint NOT NULL,
    PointSum    decimal(10,2) NULL DEFAULT (0)
)
GO

-- ===== BPM, main-database side =====
-- BPM 数据库名（BPMDBSetting.DBName）
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (100801, 2, N'BPM数据库名', 'BPMDB')
-- BPM 库连接串（Matrix.BPMDB 读不到 Server.config 时用；DES 加密，同 Web.config 的 ConnectionString_BPM）
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (100801, 3, N'BPM数据库连接串', 'BQsgFpXEyuB8T8sjl4s65IBem5TGOp9PeLl0ZJyjJdUp6INxTNAY3w4AkCRbN0TSiTO80MMUAZkCyMtWzyLKRAPVkNq0iyClEHvj4vmyP8jWTrbukYUU+w==')
GO

-- 业务编码与 BPM 流程名的对应
CREATE TABLE WF_Business2BPM (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BusinessCode  int NOT NULL,
    BPMName       nvarchar(200) NOT NULL
)
GO
CREATE TABLE System_BPM_ErrorLog (
    ID           bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID       bigint NULL,
    TaskID       int NULL,
    ProcessName  varchar(100) NULL,
    ErrorInfo    nvarchar(max) NULL,
    ErrorData    nvarchar(max) NULL,
    CreateTime   datetime NULL DEFAULT (getdate())
)
GO

-- 账号办理步骤时所在部门：取账号（或委托人）现在的部门
CREATE PROCEDURE BPM_GetUserHistoryDepName
    @Account              varchar(1000),
    @ConsignOwnerAccount  varchar(1000),
    @StepID               bigint,
    @OwnerPositionID      int
AS
BEGIN
    SET NOCOUNT ON
    SELECT d.AncestorName FROM System_Users u, System_Department d
    WHERE u.Account = ISNULL(NULLIF(@ConsignOwnerAccount, ''), @Account) AND d.DepartmentID = u.DepartmentID
    RETURN 0
END
GO

-- 已完成的任务撤回到步骤 @StepID：任务重回处理中，删去其后的步骤与流转，重开该步骤
CREATE PROCEDURE BPM_CancelApprovedTaskToPrevStep
    @TaskID  int,
    @StepID  int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE BPMDB..BPMInstTasks SET State = 'Running', FinishAt = NULL WHERE TaskID = @TaskID
    DELETE BPMDB..BPMInstProcSteps WHERE TaskID = @TaskID AND StepID > @StepID
    DELETE BPMDB..BPMInstRouting WHERE TaskID = @TaskID AND FromStepID >= @StepID
    UPDATE BPMDB..BPMInstProcSteps SET FinishAt = NULL, SelAction = NULL, HandlerAccount = NULL, Comments = NULL
    WHERE TaskID = @TaskID AND StepID = @StepID
    RETURN 100
END
GO

-- 处理中的任务撤回到步骤 @StepID：删去其后的步骤与流转，重开该步骤
CREATE PROCEDURE BPM_CancelRunningTaskToPrevStep
    @TaskID  int,
    @StepID  int
AS
BEGIN
    SET NOCOUNT ON
    DELETE BPMDB..BPMInstProcSteps WHERE TaskID = @TaskID AND StepID > @StepID
    DELETE BPMDB..BPMInstRouting WHERE TaskID = @TaskID AND FromStepID >= @StepID
    UPDATE BPMDB..BPMInstProcSteps SET FinishAt = NULL, SelAction = NULL, HandlerAccount = NULL, Comments = NULL
    WHERE TaskID = @TaskID AND StepID = @StepID
    RETURN 100
END
GO

-- 回退上一步：最后一个已处理的人工步骤重开，其后的步骤与流转删去
CREATE PROCEDURE BPM_RecedeToPrevStep
    @TaskID    int,
    @OpUserID  bigint
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @StepID int
    SELECT @StepID = MAX(StepID) FROM BPMDB..BPMInstProcSteps WHERE TaskID = @TaskID AND HumanStep = 1 AND FinishAt IS NOT NULL
    IF @StepID IS NULL RETURN -1
    DELETE BPMDB..BPMInstProcSteps WHERE TaskID = @TaskID AND StepID > @StepID
    DELETE BPMDB..BPMInstRouting WHERE TaskID = @TaskID AND FromStepID >= @StepID
    UPDATE BPMDB..BPMInstProcSteps SET FinishAt = NULL, SelAction = NULL, HandlerAccount = NULL, Comments = NULL
    WHERE TaskID = @TaskID AND StepID = @StepID
    RETURN 100
END
GO
