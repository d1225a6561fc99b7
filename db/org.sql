-- Organisation area (departments, roles, rights, menus, desk; J07-J19), in SQL Server's own T-SQL (GO-separated).
-- Started minimally by the users area (J01-J06, J33, J34); the org area extends it.
-- DepartmentID/MenuID are varchar as the code treats them ('' or '0' = no father, LIKE '77%').

CREATE TABLE System_Department (
    ID                  bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DepartmentID        varchar(50) NOT NULL,
    FatherDepartmentID  varchar(50) NULL DEFAULT (''),
    DepartmentName      nvarchar(200) NULL,
    DeptAbbreviation    nvarchar(100) NULL,
    AncestorID          varchar(2000) NULL DEFAULT ('|'),
    AncestorName        nvarchar(2000) NULL,
    Layer               int NULL DEFAULT (1),
    OrderID             int NULL DEFAULT (0),
    OrderStr            varchar(200) NULL,
    TypeID              int NULL DEFAULT (0),
    UserID              bigint NULL,
    Remark              nvarchar(500) NULL,
    FixedPersons        int NULL DEFAULT (0),
    NCCode              varchar(50) NULL,
    ManageStyle         int NULL,
    OutSourceStyle      int NULL,
    OrganizationKind    int NULL,
    CompanyID           varchar(50) NULL,
    GroupID             varchar(50) NULL,
    KindID              int NULL,
    LevelID             varchar(50) NULL,
    IsManage            int NULL DEFAULT (0),
    BelongsCityID       varchar(50) NULL,
    BelongToDepId       varchar(50) NULL,
    Status              int NULL DEFAULT (1),
    IsDelete            int NULL DEFAULT (0),
    WorkEndDate         datetime NULL,
    SalaryDepartmentID  varchar(50) NULL,   -- Eqb.GetJoinRecord (J70)
    SalaryDepartmentName nvarchar(200) NULL,
    Address             nvarchar(500) NULL,
    LegalUnitId         bigint NULL,
    ManagerUserID       bigint NULL,
    CreateTime          datetime NULL DEFAULT (getdate()),
    UpdateTime          datetime NULL
)
GO
CREATE TABLE System_Department_Manage (
    ID                 bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DepartmentID       varchar(50) NULL,
    ChildDepartmentID  varchar(50) NULL
)
GO
CREATE TABLE System_Department_History (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DepartmentID  varchar(50) NULL,
    FieldName     varchar(100) NULL,
    FieldValue    nvarchar(2000) NULL,
    ChangeType    int NULL,
    ChangeTag     varchar(100) NULL,
    ChangeRemark  nvarchar(2000) NULL,
    OpUserID      bigint NULL,
    CreateTime    datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE Wygl_System_TaxSetting (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DepartmentID  varchar(50) NULL,
    CompanyName   nvarchar(200) NULL,
    TaxNo         varchar(100) NULL,
    Address       nvarchar(500) NULL,
    LinkPhone     varchar(100) NULL,
    BankName      nvarchar(200) NULL,
    BankNo        varchar(100) NULL,
    AppIPAddress  varchar(200) NULL,
    AppID         varchar(200) NULL,
    AppKey        varchar(500) NULL,
    CreateUserID  bigint NULL,
    CreateTime    datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_Area (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    AreaCode  varchar(50) NULL,
    AreaName  nvarchar(200) NULL,
    ParentAreaCode  varchar(50) NULL,
    OrderID         int NULL DEFAULT (0),
    Status          varchar(2) NULL DEFAULT ('1')
)
GO
INSERT INTO System_Area (AreaCode, AreaName, ParentAreaCode, OrderID) VALUES ('0001', N'中国', '0', 1)
GO
-- the departments each user may see (rebuilt by System_Department_UserRight, db/users.sql)
CREATE TABLE System_UserDepartmentRight (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NOT NULL,
    DepartmentID  varchar(50) NOT NULL
)
GO
CREATE TABLE System_UserDepartmentManage (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NOT NULL,
    DepartmentID  varchar(50) NOT NULL,
    CreateUserID  bigint NULL
)
GO
-- a department and all departments under it
CREATE FUNCTION dbo.FN_System_Department_Children(@DepartmentID bigint)
RETURNS @t TABLE (DepartmentID varchar(50))
AS
BEGIN
    INSERT @t SELECT DepartmentID FROM System_Department
    WHERE DepartmentID = @DepartmentID OR AncestorID LIKE '%|' + CAST(@DepartmentID AS varchar(20)) + '|%'
    RETURN
END
GO
-- the departments a user may see and all their fathers
CREATE FUNCTION dbo.Get_UserDepartmentRightFather(@UserID bigint)
RETURNS @t TABLE (DepartmentID varchar(50))
AS
BEGIN
    INSERT @t SELECT DISTINCT D.DepartmentID FROM System_Department D, System_UserDepartmentRight R
    WHERE R.UserID = @UserID AND (R.DepartmentID = D.DepartmentID
        OR (SELECT C.AncestorID FROM System_Department C WHERE C.DepartmentID = R.DepartmentID) LIKE '%|' + D.DepartmentID + '|%')
    RETURN
END
GO

-- roles, members, rights
CREATE TABLE System_Roles (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID          bigint NOT NULL,
    RoleName        nvarchar(200) NULL,
    Description     nvarchar(500) NULL,
    Status          int NULL DEFAULT (1),
    HomePage        varchar(50) NULL,
    DepartmentID    varchar(50) NULL,
    ShowMode        int NULL DEFAULT (0),
    OrderID         int NULL,
    HouseRight      varchar(10) NULL,
    CreateDate      datetime NULL DEFAULT (getdate()),
    CreateUserID    bigint NULL,
    ModifiedDate    datetime NULL,
    ModifiedUserID  bigint NULL
)
GO
CREATE TABLE System_RoleUser (
    ID                bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID            bigint NOT NULL,
    UserID            bigint NOT NULL,
    DepartmentIDList  varchar(4000) NULL
)
GO
-- MenuRight: R/M/A/D/P flags ('11111'); ViewRight: 0 all, 1 department, 2 self only
CREATE TABLE System_RoleRight (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID     bigint NOT NULL,
    MenuID     varchar(50) NOT NULL,
    MenuRight  varchar(50) NULL,
    ViewRight  int NULL DEFAULT (0)
)
GO
CREATE TABLE System_RoleManager (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID        bigint NOT NULL,
    UserID        bigint NOT NULL,
    CreateUserID  bigint NULL,
    CreateTime    datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_UserRoleRight (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NOT NULL,
    RoleID        bigint NOT NULL,
    CreateUserID  bigint NULL
)
GO
CREATE TABLE System_RolesPost (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID        bigint NOT NULL,
    PostID        varchar(50) NULL,
    CreateUserID  bigint NULL
)
GO
-- a deleted role's rights, members, posts and managers go with it (SystemRoles.delete deletes only the role; the next role takes its RoleID)
CREATE TRIGGER System_Roles_Delete ON System_Roles AFTER DELETE
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM System_RoleRight WHERE RoleID IN (SELECT RoleID FROM deleted)
    DELETE FROM System_RoleUser WHERE RoleID IN (SELECT RoleID FROM deleted)
    DELETE FROM System_RolesPost WHERE RoleID IN (SELECT RoleID FROM deleted)
    DELETE FROM System_RoleManager WHERE RoleID IN (SELECT RoleID FROM deleted)
END
GO
CREATE TABLE System_RoleSpecialValue (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID     bigint NOT NULL,
    TypeID     int NULL,
    TypeValue  varchar(4000) NULL
)
GO
CREATE TABLE System_RoleChargeItem (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID        bigint NOT NULL,
    ChargeItemID  bigint NULL
)
GO
CREATE TABLE System_RoleChargeDepositItem (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID        bigint NOT NULL,
    ChargeItemID  bigint NULL
)
GO
CREATE TABLE Wygl_Charge_ChargeItem (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ChargeItemName  nvarchar(200) NULL
)
GO

-- menus
CREATE TABLE System_Menu (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MenuID          varchar(50) NOT NULL,
    MenuName        nvarchar(200) NULL,
    FatherMenuID    varchar(50) NULL DEFAULT (''),
    URL             nvarchar(500) NULL,
    Layer           int NULL DEFAULT (1),
    IsLeaf          int NULL DEFAULT (1),
    IconIndex       int NULL,
    OrderID         int NULL DEFAULT (0),
    HotKey          varchar(50) NULL,
    IsSys           int NULL DEFAULT (0),
    ModeType        int NULL DEFAULT (0),
    FatherModuleID  varchar(50) NULL
)
GO
CREATE TABLE System_Module (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MenuID    varchar(50) NOT NULL,
    MenuName  nvarchar(200) NULL,
    OrderID   int NULL DEFAULT (0)
)
GO
CREATE TABLE System_ModuleMenu (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ModuleID  varchar(50) NOT NULL,
    MenuID    varchar(50) NOT NULL,
    IconUrl   varchar(500) NULL,
    ImgUrl    varchar(500) NULL
)
GO
CREATE TABLE system_CompanyPermission (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompanyID       varchar(100) NULL,
    SystemID        varchar(100) NULL,
    MenuID          varchar(50) NULL,
    MenuRight       varchar(50) NULL,
    IsFlag          int NULL DEFAULT (0),
    MenuName        nvarchar(200) NULL,
    FatherMenuID    varchar(50) NULL,
    URL             nvarchar(500) NULL,
    Layer           varchar(10) NULL,
    IsLeaf          varchar(10) NULL,
    IconIndex       varchar(50) NULL,
    OrderID         varchar(10) NULL,
    HotKey          varchar(50) NULL,
    IsSys           varchar(10) NULL,
    ModeType        varchar(10) NULL,
    FatherModuleID  varchar(50) NULL
)
GO
CREATE TABLE Service_ServerUpgradeConfig (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompanyID  varchar(100) NULL,
    SystemID   varchar(100) NULL,
    IsFlag     int NULL DEFAULT (0),
    SystemName nvarchar(200) NULL
)
GO

-- control-level rights (UI_*: pages/controls a role may use; System_Page*: per-role read/modify of page controls)
CREATE TABLE UI_Page (
    PageID    bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MenuID    varchar(50) NULL,
    PageName  varchar(200) NULL
)
GO
CREATE TABLE UI_Controls (
    ControlID    bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PageID       bigint NULL,
    ControlName  varchar(200) NULL
)
GO
CREATE TABLE UI_ControlProperty (
    ID             bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ControlID      bigint NULL,
    PropertyValue  varchar(200) NULL
)
GO
CREATE TABLE ui_ControlRoleRights (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ControlID  bigint NULL,
    RoleID     bigint NULL,
    IsRight    int NULL DEFAULT (1)
)
GO
CREATE TABLE System_Page (
    PageID    bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MenuID    varchar(50) NULL,
    PageName  nvarchar(200) NULL,
    PageUrl   varchar(500) NULL
)
GO
CREATE TABLE System_PageControlItems (
    ID           bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PageID       bigint NULL,
    ControlName  nvarchar(200) NULL
)
GO
CREATE TABLE System_PageControlRoleRights (
    ID                  bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID              bigint NULL,
    PageControlItemsID  bigint NULL,
    ReadRight           int NULL DEFAULT (1),
    ModifyRight         int NULL DEFAULT (1)
)
GO
CREATE TABLE System_APICode (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Code      varchar(50) NULL,
    CodeName  nvarchar(200) NULL,
    ModuleNo  varchar(20) NULL,
    OrderID   int NULL DEFAULT (0)
)
GO
CREATE TABLE System_RoleAPIRight (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID        bigint NULL,
    CodeID        varchar(50) NULL,
    CreateUserID  bigint NULL
)
GO

-- business and salary visibility
CREATE TABLE System_UserBusinessRight (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID      bigint NOT NULL,
    BusinessID  int NULL
)
GO
CREATE TABLE System_PostBusiness (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PostID          varchar(50) NULL,
    PostName        nvarchar(200) NULL,
    GroupsTypeID    varchar(50) NULL,
    BelongSystemID  varchar(50) NULL,
    TypeID          varchar(50) NULL,
    State           int NULL DEFAULT (0),
    OrderID         int NULL DEFAULT (0)
)
GO
CREATE TABLE System_PostBusinessDetail (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PostID          varchar(50) NULL,
    BusinessID      varchar(50) NULL,
    BusinessName    nvarchar(200) NULL,
    State           int NULL DEFAULT (0),
    OrderID         int NULL DEFAULT (0),
    CreateUserID    bigint NULL,
    CreateDateTime  datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_BusinessGradeLevel (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BusinessID    varchar(50) NULL,
    GradeLevelID  varchar(50) NULL
)
GO
CREATE TABLE System_UserPostType (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID    bigint NOT NULL,
    PostType  int NULL
)
GO
CREATE TABLE HR_SalaryWell (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WellName  nvarchar(200) NULL,
    OrderID   int NULL DEFAULT (0)
)
GO
CREATE TABLE HR_SalaryUserWellRight (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NOT NULL,
    WellID        bigint NULL,
    CreateUserID  bigint NULL
)
GO

-- projects (houses) a user may see
CREATE TABLE crm_HouseInfo (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HouseName     nvarchar(200) NULL,
    ResKind       varchar(10) NULL,
    ResName       nvarchar(200) NULL,
    IsDelete int NULL DEFAULT (0), IsStop int NULL DEFAULT (0), DBID int NULL DEFAULT (1), SubHouseID bigint NULL DEFAULT (0),   -- partitions (J56): DBID + its own ID
    ParentID      bigint NULL DEFAULT (0),
    AncestorID    varchar(2000) NULL DEFAULT ('|0|'),
    DepartmentID  bigint NULL,
    OrderStr      varchar(200) NULL
)
GO
CREATE TABLE CRM_OperatorHouseBak (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NULL,
    HouseID       bigint NULL,
    ActionDate    datetime NULL,
    ActionUserID  bigint NULL
)
GO

-- portal desk
CREATE TABLE System_RoleDesk (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID    bigint NULL,
    ModuleID  bigint NULL,
    Flag      int NULL DEFAULT (1),
    Area      int NULL DEFAULT (0),
    OrderID   int NULL DEFAULT (0)
)
GO
CREATE TABLE System_UserTabs (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TabName   nvarchar(100) NULL,
    UserID    bigint NULL,
    ShowMode  int NULL DEFAULT (0),
    OrderID   int NULL DEFAULT (0)
)
GO
CREATE TABLE System_UserDesk (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NULL,
    TabID         bigint NULL DEFAULT (0),
    ModuleID      bigint NULL DEFAULT (0),
    UserModuleID  bigint NULL DEFAULT (0),
    Flag          int NULL DEFAULT (1),
    Area          int NULL DEFAULT (0),
    OrderID       int NULL DEFAULT (0)
)
GO
CREATE TABLE System_UserModule (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID      bigint NULL,
    ModuleName  nvarchar(200) NULL,
    ModuleUrl   varchar(500) NULL
)
GO

-- ===== J07/J08 departments =====
-- children of @ParentID ('' = the top) the user may see (or all when the user has no department rights)
CREATE PROCEDURE System_Department_GetTree
    @UserID bigint, @ParentID varchar(50) = ''
AS
BEGIN
    SET NOCOUNT ON
    SELECT A.*, CASE WHEN EXISTS (SELECT 1 FROM System_Department B WHERE B.FatherDepartmentID = A.DepartmentID) THEN 1 ELSE 0 END AS HasChild
    FROM System_Department A
    WHERE ISNULL(A.IsDelete, 0) = 0 AND ISNULL(A.FatherDepartmentID, '') IN (@ParentID, CASE WHEN @ParentID = '' THEN '0' ELSE @ParentID END)
      AND (NOT EXISTS (SELECT 1 FROM System_UserDepartmentRight R WHERE R.UserID = @UserID)
           OR A.DepartmentID IN (SELECT DepartmentID FROM dbo.Get_UserDepartmentRightFather(@UserID)))
    ORDER BY A.OrderStr
    RETURN 100
END
GO
-- the departments the user manages (System_UserDepartmentManage) under @ParentID (0 = the managed ones themselves)
CREATE PROCEDURE System_ManageDepartment_Get
    @UserID bigint, @ParentID bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT A.*, CASE WHEN EXISTS (SELECT 1 FROM System_Department B WHERE B.FatherDepartmentID = A.DepartmentID) THEN 1 ELSE 0 END AS HasChild
    FROM System_Department A
    WHERE ISNULL(A.IsDelete, 0) = 0 AND A.Status = 1
      AND ((@ParentID = 0 AND A.DepartmentID IN (SELECT DepartmentID FROM System_UserDepartmentManage WHERE UserID = @UserID))
        OR (@ParentID <> 0 AND A.FatherDepartmentID = CAST(@ParentID AS varchar(50))))
    ORDER BY A.OrderStr
    RETURN 100
END
GO
-- add (@ID 0) or edit a department; a new father moves it with its whole subtree (Layer, AncestorID, AncestorName, OrderStr)
CREATE PROCEDURE System_Department_Save
    @ID bigint = 0, @DepartmentID varchar(50), @DepartmentName nvarchar(200), @FatherDepartmentID varchar(50) = '',
    @OrderID int = 0, @TypeID int = 0, @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @fAnc varchar(2000), @fName nvarchar(2000), @fLayer int, @fOrder varchar(200), @oldAnc varchar(2000), @oldName nvarchar(2000), @oldLayer int, @oldOrder varchar(200),
            @newAnc varchar(2000), @newName nvarchar(2000), @newOrder varchar(200), @oldNo varchar(50)
    IF @FatherDepartmentID = '0' SET @FatherDepartmentID = ''
    IF EXISTS (SELECT 1 FROM System_Department WHERE DepartmentID = @DepartmentID AND ID <> @ID)
    BEGIN SELECT -1 AS NS_Code, N'部门编号已存在' AS NS_Msg RETURN -1 END
    IF @FatherDepartmentID <> '' AND NOT EXISTS (SELECT 1 FROM System_Department WHERE DepartmentID = @FatherDepartmentID)
    BEGIN SELECT -2 AS NS_Code, N'上级部门不存在' AS NS_Msg RETURN -2 END
    IF @ID > 0 AND EXISTS (SELECT 1 FROM System_Department F, System_Department S WHERE S.ID = @ID AND F.DepartmentID = @FatherDepartmentID
                           AND (F.DepartmentID = S.DepartmentID OR F.AncestorID LIKE '%|' + S.DepartmentID + '|%'))
    BEGIN SELECT -3 AS NS_Code, N'不能移到本部门或其下级部门之下' AS NS_Msg RETURN -3 END
    SELECT @fAnc = '|', @fName = '', @fLayer = 0, @fOrder = ''
    SELECT @fAnc = AncestorID + DepartmentID + '|', @fName = AncestorName + '>', @fLayer = Layer, @fOrder = OrderStr
    FROM System_Department WHERE DepartmentID = @FatherDepartmentID
    SELECT @newAnc = @fAnc, @newName = @fName + @DepartmentName, @newOrder = ISNULL(@fOrder, '') + RIGHT('000' + CAST(@OrderID AS varchar(10)), 3)
    IF @ID = 0
    BEGIN
        INSERT INTO System_Department (DepartmentID, FatherDepartmentID, DepartmentName, OrderID, TypeID)   -- the tree fields: System_Department_Tree
        VALUES (@DepartmentID, @FatherDepartmentID, @DepartmentName, @OrderID, @TypeID)
        INSERT INTO System_UserDepartmentRight (UserID, DepartmentID)
        SELECT DISTINCT R.UserID, @DepartmentID FROM System_UserDepartmentRight R WHERE R.DepartmentID = @FatherDepartmentID
        SELECT 100 AS NS_Code, N'保存成功' AS NS_Msg
        RETURN 100
    END
    SELECT @oldNo = DepartmentID, @oldAnc = AncestorID + DepartmentID + '|', @oldName = AncestorName, @oldLayer = Layer, @oldOrder = OrderStr FROM System_Department WHERE ID = @ID
    -- a new number: the children, the staff, the users' rights and the manage rows go with it
    UPDATE System_Department SET FatherDepartmentID = @DepartmentID WHERE FatherDepartmentID = @oldNo
    UPDATE System_Users SET DepartmentID = @DepartmentID WHERE CAST(DepartmentID AS varchar(50)) = @oldNo AND @oldNo <> @DepartmentID
    UPDATE System_UserDepartment SET DepartmentID = @DepartmentID, UpdateTime = getdate() WHERE CAST(DepartmentID AS varchar(50)) = @oldNo AND @oldNo <> @DepartmentID
    UPDATE System_UserDepartmentRight SET DepartmentID = @DepartmentID WHERE DepartmentID = @oldNo
    UPDATE System_UserDepartmentManage SET DepartmentID = @DepartmentID WHERE DepartmentID = @oldNo
    UPDATE System_Department_Manage SET DepartmentID = @DepartmentID WHERE DepartmentID = @oldNo
    UPDATE System_Department_Manage SET ChildDepartmentID = @DepartmentID WHERE ChildDepartmentID = @oldNo
    UPDATE System_Department SET DepartmentID = @DepartmentID, FatherDepartmentID = @FatherDepartmentID, DepartmentName = @DepartmentName, AncestorID = @newAnc,
        AncestorName = @newName, Layer = @fLayer + 1, OrderID = @OrderID, OrderStr = @newOrder, TypeID = @TypeID WHERE ID = @ID
    UPDATE System_Department SET AncestorID = @newAnc + @DepartmentID + '|' + SUBSTRING(AncestorID, LEN(@oldAnc) + 1, 2000),
        AncestorName = @newName + SUBSTRING(AncestorName, LEN(@oldName) + 1, 2000), Layer = Layer + (@fLayer + 1 - @oldLayer),
        OrderStr = @newOrder + SUBSTRING(OrderStr, LEN(@oldOrder) + 1, 200)
    WHERE AncestorID LIKE @oldAnc + '%'
    SELECT 100 AS NS_Code, N'保存成功' AS NS_Msg
    RETURN 100
END
GO
-- a department added without its tree fields (System_Department_Save, SystemDepartment.add) takes them from its father
CREATE TRIGGER System_Department_Tree ON System_Department AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE D SET AncestorID = ISNULL(F.AncestorID + F.DepartmentID + '|', '|'), AncestorName = ISNULL(F.AncestorName + '>', '') + D.DepartmentName,
        Layer = ISNULL(F.Layer, 0) + 1, OrderStr = ISNULL(F.OrderStr, '') + RIGHT('000' + CAST(ISNULL(D.OrderID, 0) AS varchar(10)), 3)
    FROM System_Department D INNER JOIN inserted I ON I.ID = D.ID
    LEFT JOIN System_Department F ON F.DepartmentID = D.FatherDepartmentID
    WHERE ISNULL(D.AncestorName, '') = '' AND ISNULL(D.OrderStr, '') = ''
END
GO
-- enable (1) or disable (0) a department; disabling takes its subtree with it
CREATE PROCEDURE System_Department_StatusSet
    @DepartmentID varchar(50), @Status int, @UserID bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    IF @Status = 0 AND EXISTS (SELECT 1 FROM System_Users U, System_Department D WHERE U.DepartmentID = D.DepartmentID AND U.UserStatus = '1'
                               AND (D.DepartmentID = @DepartmentID OR D.AncestorID LIKE '%|' + @DepartmentID + '|%'))
    BEGIN SELECT -1 AS NS_Code, N'部门下还有在职员工，不能停用' AS NS_Msg RETURN -1 END
    UPDATE System_Department SET Status = @Status
    WHERE DepartmentID = @DepartmentID OR (@Status = 0 AND AncestorID LIKE '%|' + @DepartmentID + '|%')
    EXEC System_Department_HistoryInsert @OpUserID = @UserID, @FieldName = 'Status', @FieldValue = @Status, @ChangeType = 1, @DepartmentID = @DepartmentID
    SELECT 100 AS NS_Code, N'设置成功' AS NS_Msg
    RETURN 100
END
GO
-- dissolve a department (and its subtree) from @WorkEndDate
CREATE PROCEDURE System_Department_Remove
    @DepartmentID varchar(20), @WorkEndDate varchar(20), @UserID varchar(20), @IP varchar(15)
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT 1 FROM System_Users U, System_Department D WHERE U.DepartmentID = D.DepartmentID AND U.UserStatus = '1'
               AND (D.DepartmentID = @DepartmentID OR D.AncestorID LIKE '%|' + @DepartmentID + '|%'))
    BEGIN SELECT -1 AS NS_Code, N'部门下还有在职员工，不能撤销' AS NS_Msg RETURN -1 END
    UPDATE System_Department SET IsDelete = 1, Status = 0, WorkEndDate = @WorkEndDate
    WHERE DepartmentID = @DepartmentID OR AncestorID LIKE '%|' + @DepartmentID + '|%'
    EXEC System_Department_HistoryInsert @OpUserID = @UserID, @FieldName = 'WorkEndDate', @FieldValue = @WorkEndDate, @ChangeType = 2, @DepartmentID = @DepartmentID
    INSERT INTO System_OperationLog (UserID, Summary, IP, TypeID) VALUES (@UserID, N'撤销部门' + @DepartmentID, @IP, 'Department')
    SELECT 100 AS NS_Code, N'撤销成功' AS NS_Msg
    RETURN 100
END
GO
-- department change history (-2: the value is already the latest recorded one)
CREATE PROCEDURE System_Department_HistoryInsert
    @OpUserID bigint, @FieldName varchar(100), @FieldValue varchar(2000), @ChangeType int, @ChangeTag varchar(100) = '', @ChangeRemark varchar(2000) = '', @DepartmentID varchar(100)
AS
BEGIN
    SET NOCOUNT ON
    IF @FieldName <> '' AND @FieldValue = (SELECT TOP 1 FieldValue FROM System_Department_History WHERE DepartmentID = @DepartmentID AND FieldName = @FieldName ORDER BY ID DESC)
        RETURN -2
    INSERT INTO System_Department_History (DepartmentID, FieldName, FieldValue, ChangeType, ChangeTag, ChangeRemark, OpUserID)
    VALUES (@DepartmentID, @FieldName, @FieldValue, @ChangeType, @ChangeTag, @ChangeRemark, @OpUserID)
    RETURN 100
END
GO
CREATE PROCEDURE System_TaxSetting_Save
    @TaxID bigint, @DepartmentID varchar(50), @CompanyName varchar(200), @TaxNo varchar(100), @Address varchar(500), @LinkPhone varchar(100),
    @BankName varchar(200), @BankNo varchar(100), @AppIPAddress varchar(200), @AppID varchar(200), @AppKey varchar(500), @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    IF @TaxID > 0
        UPDATE Wygl_System_TaxSetting SET DepartmentID = @DepartmentID, CompanyName = @CompanyName, TaxNo = @TaxNo, Address = @Address, LinkPhone = @LinkPhone,
            BankName = @BankName, BankNo = @BankNo, AppIPAddress = @AppIPAddress, AppID = @AppID, AppKey = @AppKey WHERE ID = @TaxID
    ELSE
        INSERT INTO Wygl_System_TaxSetting (DepartmentID, CompanyName, TaxNo, Address, LinkPhone, BankName, BankNo, AppIPAddress, AppID, AppKey, CreateUserID)
        VALUES (@DepartmentID, @CompanyName, @TaxNo, @Address, @LinkPhone, @BankName, @BankNo, @AppIPAddress, @AppID, @AppKey, @UserID)
    RETURN 100
END
GO

-- ===== J09/J10 roles and members =====
-- a user moved from one department/post to another: drop the roles of the old post, take those of the new one
CREATE PROCEDURE System_RolesPostRight
    @OldDepartmentID varchar(50), @NewDepartmentID varchar(50), @OldPostID varchar(50), @NewPostID varchar(50), @UUserID bigint, @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM System_RoleUser WHERE UserID = @UUserID AND RoleID IN (SELECT P.RoleID FROM System_RolesPost P, System_Roles R
        WHERE P.RoleID = R.RoleID AND P.PostID = @OldPostID AND ISNULL(R.DepartmentID, '') IN ('', @OldDepartmentID))
    INSERT INTO System_RoleUser (RoleID, UserID)
    SELECT DISTINCT P.RoleID, @UUserID FROM System_RolesPost P, System_Roles R
    WHERE P.RoleID = R.RoleID AND P.PostID = @NewPostID AND ISNULL(R.DepartmentID, '') IN ('', @NewDepartmentID)
      AND P.RoleID NOT IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UUserID)
    RETURN 100
END
GO
-- members page: [0] the page, [1] the total
CREATE PROCEDURE System_RoleUser_GetByQuery
    @WhereCondition nvarchar(500) = '', @OrderByExpression nvarchar(250) = '', @PageIndex int = 1, @PageSize int = 20
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @sql nvarchar(4000)
    IF @PageIndex < 1 SET @PageIndex = 1
    SET @sql = ' FROM System_RoleUser A INNER JOIN System_Users U ON A.UserID = U.UserID INNER JOIN System_Roles R ON A.RoleID = R.RoleID'
        + ' LEFT JOIN System_Department D ON U.DepartmentID = D.DepartmentID WHERE 1=1 ' + ISNULL(@WhereCondition, '')
    EXEC ('SELECT A.ID, A.RoleID, A.UserID, A.DepartmentIDList, R.RoleName, U.UserName, U.Account, D.DepartmentName' + @sql
        + ' ORDER BY ' + CASE WHEN ISNULL(@OrderByExpression, '') = '' THEN 'A.ID' ELSE @OrderByExpression END
        + ' OFFSET ' + CAST((@PageIndex - 1) * @PageSize AS varchar(20)) + ' ROWS FETCH NEXT ' + CAST(@PageSize AS varchar(20)) + ' ROWS ONLY')
    EXEC ('SELECT COUNT(*)' + @sql)
    RETURN 100
END
GO
-- @RoleIDUserIDStr: 'RoleID|UserID,RoleID|UserID' or 'All' (every member of @RoleID)
CREATE PROCEDURE System_RoleUser_Delete
    @RoleIDUserIDStr nvarchar(max), @RoleID int = 0, @OpUserID bigint
AS
BEGIN
    SET NOCOUNT ON
    IF @RoleIDUserIDStr = 'All'
        DELETE FROM System_RoleUser WHERE RoleID = @RoleID
    ELSE
        DELETE FROM System_RoleUser WHERE EXISTS (SELECT 1 FROM dbo.f_splitstr(@RoleIDUserIDStr, ',') S
            WHERE S.F1 = CAST(System_RoleUser.RoleID AS varchar(20)) + '|' + CAST(System_RoleUser.UserID AS varchar(20)))
    RETURN 100
END
GO
-- @UserIDs: 'UserID,UserID' or 'All' (every active user)
CREATE PROCEDURE System_RoleUser_Add
    @RoleID int, @UserIDs nvarchar(max), @OpUserID bigint
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO System_RoleUser (RoleID, UserID)
    SELECT @RoleID, U.UserID FROM System_Users U
    WHERE (@UserIDs = 'All' AND U.UserStatus = '1' OR U.UserID IN (SELECT F1 FROM dbo.f_splitstr(@UserIDs, ',')))
      AND U.UserID NOT IN (SELECT UserID FROM System_RoleUser WHERE RoleID = @RoleID)
    RETURN 100
END
GO
-- the departments in which a member acts in the role (no @RoleID: in each of the user's roles);
-- 'clean' (login's repair) drops from the lists the departments that no longer exist
CREATE PROCEDURE System_RoleUserDep_Update
    @OpUserID bigint, @RoleID bigint = 0, @UserID bigint, @DepartmentIDList nvarchar(max)
AS
BEGIN
    SET NOCOUNT ON
    IF @DepartmentIDList = 'clean'
    BEGIN
        UPDATE System_RoleUser SET DepartmentIDList = ISNULL((SELECT STRING_AGG(D.DepartmentID, ',') FROM System_Department D
            WHERE ',' + System_RoleUser.DepartmentIDList + ',' LIKE '%,' + D.DepartmentID + ',%'), '')
        WHERE UserID = @UserID AND (@RoleID = 0 OR RoleID = @RoleID) AND DepartmentIDList <> ''
        RETURN 100
    END
    UPDATE System_RoleUser SET DepartmentIDList = @DepartmentIDList WHERE (@RoleID = 0 OR RoleID = @RoleID) AND UserID = @UserID
    IF @@ROWCOUNT = 0 RETURN -1
    RETURN 100
END
GO
-- role managers: the same as members, on System_RoleManager
CREATE PROCEDURE System_RoleManager_GetByQuery
    @WhereCondition nvarchar(500) = '', @OrderByExpression nvarchar(250) = '', @PageIndex int = 1, @PageSize int = 20
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @sql nvarchar(4000)
    IF @PageIndex < 1 SET @PageIndex = 1
    SET @sql = ' FROM System_RoleManager A INNER JOIN System_Users U ON A.UserID = U.UserID INNER JOIN System_Roles R ON A.RoleID = R.RoleID'
        + ' LEFT JOIN System_Department D ON U.DepartmentID = D.DepartmentID WHERE 1=1 ' + ISNULL(@WhereCondition, '')
    EXEC ('SELECT A.ID, A.RoleID, A.UserID, R.RoleName, U.UserName, U.Account, D.DepartmentName' + @sql
        + ' ORDER BY ' + CASE WHEN ISNULL(@OrderByExpression, '') = '' THEN 'A.ID' ELSE @OrderByExpression END
        + ' OFFSET ' + CAST((@PageIndex - 1) * @PageSize AS varchar(20)) + ' ROWS FETCH NEXT ' + CAST(@PageSize AS varchar(20)) + ' ROWS ONLY')
    EXEC ('SELECT COUNT(*)' + @sql)
    RETURN 100
END
GO
CREATE PROCEDURE System_RoleManager_Delete
    @RoleIDUserIDStr nvarchar(max), @RoleID int = 0, @OpUserID bigint
AS
BEGIN
    SET NOCOUNT ON
    IF @RoleIDUserIDStr = 'All'
        DELETE FROM System_RoleManager WHERE RoleID = @RoleID
    ELSE
        DELETE FROM System_RoleManager WHERE EXISTS (SELECT 1 FROM dbo.f_splitstr(@RoleIDUserIDStr, ',') S
            WHERE S.F1 = CAST(System_RoleManager.RoleID AS varchar(20)) + '|' + CAST(System_RoleManager.UserID AS varchar(20)))
    RETURN 100
END
GO
CREATE PROCEDURE System_RoleManager_Add
    @RoleID int, @UserIDs nvarchar(max), @OpUserID bigint
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO System_RoleManager (RoleID, UserID, CreateUserID)
    SELECT @RoleID, U.UserID, @OpUserID FROM System_Users U
    WHERE (@UserIDs = 'All' AND U.UserStatus = '1' OR U.UserID IN (SELECT F1 FROM dbo.f_splitstr(@UserIDs, ',')))
      AND U.UserID NOT IN (SELECT UserID FROM System_RoleManager WHERE RoleID = @RoleID)
    RETURN 100
END
GO

-- ===== J13 fine-grained rights =====
-- @saveStr: 'PageControlItemsID,ReadRight,ModifyRight;...' replaces the role's page-control rights for those items
CREATE PROCEDURE System_PageControlRoleRightsUpdate
    @roleID int, @saveStr varchar(8000)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @item varchar(200), @i int, @id bigint, @r int, @m int
    SET @saveStr = @saveStr + ';'
    WHILE CHARINDEX(';', @saveStr) > 0
    BEGIN
        SET @item = LEFT(@saveStr, CHARINDEX(';', @saveStr) - 1)
        SET @saveStr = SUBSTRING(@saveStr, CHARINDEX(';', @saveStr) + 1, 8000)
        IF @item <> ''
        BEGIN
            SET @i = CHARINDEX(',', @item)
            SET @id = LEFT(@item, @i - 1)
            SET @item = SUBSTRING(@item, @i + 1, 200)
            SET @r = LEFT(@item, CHARINDEX(',', @item) - 1)
            SET @m = SUBSTRING(@item, CHARINDEX(',', @item) + 1, 200)
            DELETE FROM System_PageControlRoleRights WHERE RoleID = @roleID AND PageControlItemsID = @id
            INSERT INTO System_PageControlRoleRights (RoleID, PageControlItemsID, ReadRight, ModifyRight) VALUES (@roleID, @id, @r, @m)
        END
    END
    RETURN 100
END
GO
-- @Ids: the API codes the role may call
CREATE PROCEDURE System_RoleAPI_Save
    @RoleID int, @Ids varchar(8000), @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    IF NOT EXISTS (SELECT 1 FROM System_Roles WHERE RoleID = @RoleID)
    BEGIN SELECT N'角色不存在' AS Msg RETURN -1 END
    DELETE FROM System_RoleAPIRight WHERE RoleID = @RoleID
    INSERT INTO System_RoleAPIRight (RoleID, CodeID, CreateUserID) SELECT @RoleID, F1, @UserID FROM dbo.f_splitstr(@Ids, ',') WHERE F1 <> ''
    RETURN 100
END
GO

-- ===== J15 data scope =====
-- the users' lists hold quoted ids: '1','2'. @ColumnName: DepartmentsID, ManageDepartmentsID or DocDepartmentsID
CREATE PROCEDURE System_Department_PowerSet
    @DepartmentID varchar(50), @UserIDs varchar(8000), @ColumnName varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @q varchar(60)
    SET @q = '''' + @DepartmentID + ''''
    UPDATE System_UserPermission SET
        DepartmentsID = CASE WHEN @ColumnName = 'DepartmentsID' AND ISNULL(DepartmentsID, '') NOT LIKE '%' + @q + '%'
            THEN ISNULL(NULLIF(DepartmentsID, '') + ',', '') + @q ELSE DepartmentsID END,
        ManageDepartmentsID = CASE WHEN @ColumnName = 'ManageDepartmentsID' AND ISNULL(ManageDepartmentsID, '') NOT LIKE '%' + @q + '%'
            THEN ISNULL(NULLIF(ManageDepartmentsID, '') + ',', '') + @q ELSE ManageDepartmentsID END,
        DocDepartmentsID = CASE WHEN @ColumnName = 'DocDepartmentsID' AND ISNULL(DocDepartmentsID, '') NOT LIKE '%' + @q + '%'
            THEN ISNULL(NULLIF(DocDepartmentsID, '') + ',', '') + @q ELSE DocDepartmentsID END
    WHERE UserID IN (SELECT F1 FROM dbo.f_splitstr(@UserIDs, ','))
    SELECT 100 AS NS_Code, N'设置成功' AS NS_Msg
    RETURN 100
END
GO
CREATE PROCEDURE System_Department_PowerDel
    @DepartmentID varchar(50), @UserIDs varchar(8000), @ColumnName varchar(50)
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @q varchar(60)
    SET @q = '''' + @DepartmentID + ''''
    UPDATE System_UserPermission SET
        DepartmentsID = CASE WHEN @ColumnName = 'DepartmentsID' THEN REPLACE(REPLACE(REPLACE(DepartmentsID, @q + ',', ''), ',' + @q, ''), @q, '') ELSE DepartmentsID END,
        ManageDepartmentsID = CASE WHEN @ColumnName = 'ManageDepartmentsID' THEN REPLACE(REPLACE(REPLACE(ManageDepartmentsID, @q + ',', ''), ',' + @q, ''), @q, '') ELSE ManageDepartmentsID END,
        DocDepartmentsID = CASE WHEN @ColumnName = 'DocDepartmentsID' THEN REPLACE(REPLACE(REPLACE(DocDepartmentsID, @q + ',', ''), ',' + @q, ''), @q, '') ELSE DocDepartmentsID END
    WHERE UserID IN (SELECT F1 FROM dbo.f_splitstr(@UserIDs, ','))
    SELECT 100 AS NS_Code, N'删除成功' AS NS_Msg
    RETURN 100
END
GO
-- the departments @UserID manages (@DepartmentIDs: comma list)
CREATE PROCEDURE System_Department_UserManage
    @DepartmentIDs varchar(8000), @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM System_UserDepartmentManage WHERE UserID = @UserID
    INSERT INTO System_UserDepartmentManage (UserID, DepartmentID, CreateUserID)
    SELECT @UserID, D.DepartmentID, @UserID FROM System_Department D WHERE D.DepartmentID IN (SELECT F1 FROM dbo.f_splitstr(@DepartmentIDs, ','))
    SELECT 100 AS NS_Code, N'保存成功' AS NS_Msg
    RETURN 100
END
GO

-- ===== J16 posts and businesses =====
-- a post with its group type and system, and the businesses (@BusinessIDs comma list) it covers
CREATE PROCEDURE System_PostBusinessSave
    @PostID varchar(50), @GroupsTypeID varchar(50) = '', @BelongSystemID varchar(50) = '', @BusinessIDs varchar(8000) = '', @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    IF NOT EXISTS (SELECT 1 FROM System_PostBusiness WHERE PostID = @PostID)
        INSERT INTO System_PostBusiness (PostID, PostName) SELECT @PostID, (SELECT TOP 1 ParamValueName FROM System_ParamValue WHERE ParamTypeID = 30 AND ParamValue = @PostID)
    UPDATE System_PostBusiness SET GroupsTypeID = @GroupsTypeID, BelongSystemID = @BelongSystemID WHERE PostID = @PostID
    INSERT INTO System_PostBusinessDetail (PostID, BusinessID, BusinessName, CreateUserID)
    SELECT @PostID, S.F1, (SELECT TOP 1 ParamValueName FROM System_ParamValue WHERE ParamTypeID = 10400501 AND ParamValue = S.F1), @UserID
    FROM dbo.f_splitstr(@BusinessIDs, ',') S
    WHERE S.F1 <> '' AND S.F1 NOT IN (SELECT BusinessID FROM System_PostBusinessDetail WHERE PostID = @PostID)
    RETURN 100
END
GO
CREATE PROCEDURE System_PostBusinessDetailDelete
    @IDs varchar(8000), @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM System_PostBusinessDetail WHERE ID IN (SELECT F1 FROM dbo.f_splitstr(@IDs, ','))
    RETURN 100
END
GO

-- ===== J17 menus =====
-- the menus the user may read (under @MenuID); FatherMenuID is '' where the father is not among them
CREATE PROCEDURE System_Menu_Get
    @UserID bigint, @MenuID varchar(50) = ''
AS
BEGIN
    SET NOCOUNT ON
    SELECT M.MenuID, M.MenuName, CASE WHEN M.FatherMenuID IN (SELECT R.MenuID FROM System_RoleRight R, System_RoleUser U
            WHERE R.RoleID = U.RoleID AND U.UserID = @UserID AND CHARINDEX('1', R.MenuRight) = 1) THEN M.FatherMenuID ELSE '' END AS FatherMenuID,
        M.URL, M.Layer, M.IsLeaf, M.IconIndex, M.OrderID
    FROM System_Menu M
    WHERE M.MenuID LIKE ISNULL(@MenuID, '') + '%' AND ISNULL(M.ModeType, 0) >= 0
      AND M.MenuID IN (SELECT R.MenuID FROM System_RoleRight R, System_RoleUser U WHERE R.RoleID = U.RoleID AND U.UserID = @UserID AND CHARINDEX('1', R.MenuRight) = 1)
    ORDER BY M.Layer, M.OrderID, M.MenuID
    RETURN 100
END
GO
CREATE PROCEDURE System_ParamValue_GetAppSetting
    @ParamTypeID bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT ParamValueID, ParamValueName, ParamValue FROM System_ParamValue WHERE ParamTypeID = @ParamTypeID AND Status = 1 ORDER BY OrderID, ParamValueID
    RETURN 100
END
GO

-- ===== J18 desk =====
CREATE PROCEDURE System_LoadUserTitle
    @UserID bigint
AS
BEGIN
    SET NOCOUNT ON
    SELECT U.UserID, U.UserName, D.DepartmentName,
        CASE WHEN DATEPART(hour, GETDATE()) < 12 THEN N'上午好' WHEN DATEPART(hour, GETDATE()) < 18 THEN N'下午好' ELSE N'晚上好' END AS Hello
    FROM System_Users U LEFT JOIN System_Department D ON U.DepartmentID = D.DepartmentID WHERE U.UserID = @UserID
    RETURN 100
END
GO
-- the modules on the user's tab; the roles' layout until the user has arranged one
CREATE PROCEDURE System_LoadUserDesk
    @UserID bigint, @TabID bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT 1 FROM System_UserDesk WHERE UserID = @UserID AND ISNULL(TabID, 0) = @TabID)
        SELECT D.ID, ISNULL(A.ParamValueID, 0) AS MID, ISNULL(A.ParamValueName, M.ModuleName) AS ModuleName, ISNULL(A.ParamValue, M.ModuleUrl) AS ModuleUrl,
            D.ModuleID, D.UserModuleID, D.Flag, D.Area, D.OrderID
        FROM System_UserDesk D
        LEFT JOIN System_ParamValue A ON A.ParamTypeID = 110 AND A.ParamValueID = D.ModuleID
        LEFT JOIN System_UserModule M ON M.ID = D.UserModuleID
        WHERE D.UserID = @UserID AND ISNULL(D.TabID, 0) = @TabID
        ORDER BY D.Area, D.OrderID
    ELSE
        SELECT MIN(D.ID) AS ID, A.ParamValueID AS MID, A.ParamValueName AS ModuleName, A.ParamValue AS ModuleUrl,
            D.ModuleID, 0 AS UserModuleID, MAX(D.Flag) AS Flag, MIN(D.Area) AS Area, MIN(D.OrderID) AS OrderID
        FROM System_RoleDesk D INNER JOIN System_ParamValue A ON A.ParamTypeID = 110 AND A.ParamValueID = D.ModuleID
        WHERE D.RoleID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID)
        GROUP BY A.ParamValueID, A.ParamValueName, A.ParamValue, D.ModuleID
        ORDER BY MIN(D.Area), MIN(D.OrderID)
    RETURN 100
END
GO

-- the administrators' role (its member, the administrator, is seeded in db/users.sql)
INSERT INTO System_Roles (RoleID, RoleName, Status, HomePage, OrderID) VALUES (1, N'系统管理员', 1, '1', 1)
GO
-- ===== settings the org jobs read =====
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName, ParamKind) VALUES (901011, N'主界面链接', 1)
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, ParamText) VALUES
 (90104001, 1, N'职能部门', '1', NULL),
 (90104001, 2, N'业务部门', '2', NULL),
 (90104002, 1, N'一级', '1', NULL),
 (90104002, 2, N'二级', '2', NULL),
 (10109015, 1, N'菜单查询部门权限方案（1 单据部门, 2 可见部门, 其他 全部）', '2', NULL),
 (100, 1, N'我的桌面', '../OfficeManagement/DeskIndex.aspx', NULL),
 (100, 2, N'工作台', '../OfficeManagement/WorkIndex.aspx', NULL),
 (110, 1, N'通知公告', '../Desk/Notice.aspx', NULL),
 (110, 2, N'待办事项', '../Desk/Todo.aspx', NULL),
 (110, 3, N'日程', '../Desk/Schedule.aspx', NULL),
 (30551210, 1, N'应用名称', 'BelleRia OA', NULL),
 (10400501, 1, N'物业管理', '1', NULL),
 (10400501, 2, N'工程维修', '2', NULL),
 (10400532, 1, N'管理岗', '1', NULL),
 (10400532, 2, N'操作岗', '2', NULL),
 (1040051160, 1, N'职能类', '1', NULL),
 (1040051175, 1, N'物业系统', '1', NULL),
 (1040051170, 1, N'A级', '1', NULL),
 (27, 1, N'一级薪资', '1', NULL),
 (10402011, 1, N'按岗位类别控制薪资级别显示', '1', NULL),
 (10402023, 1, N'按薪资井控制薪资查看', '1', NULL),
 (30350004, 1, N'装修押金', '1', NULL),
 (901001, 1, N'登录页', 'Login/LoginV9.aspx', NULL),
 (901001, 2, N'登录方式', '1', NULL),
 (901001, 5, N'系统皮肤', 'blue', NULL),
 (901001, 7, N'窗口模式', '1', NULL),
 (901001, 14, N'自定义主页', '', NULL),
 (901001, 21, N'验证金额', '1', NULL),
 (901008, 1, N'版本', '9', NULL),
 (90100510, 1, N'密码更换周期（天）', '90', NULL),
 (10000000, 100, N'帆软报表登录', '1', NULL),
 (10000000, 101, N'帆软报表地址', 'http://127.0.0.1:8075/WebReport', NULL),
 (10000000, 150, N'登录第三方系统', '0', NULL),
 (10000000, 151, N'第三方系统地址', 'http://127.0.0.1:8080/', NULL),
 (100000005, 1, N'显示菜单树', '1', NULL),
 (901004, 1, N'显示公告', '1', NULL),
 (901011, 1, N'显示链接', '1', N''),
 (901011, 2, N'链接文字', '', N'<a href="http://127.0.0.1/">门户</a>'),
 (901011, 3, N'链接文字V9', '', N'<a href="http://127.0.0.1/v9">门户V9</a>'),
 (901010, 1, N'主界面类型', '2', NULL),
 (95000005, 2, N'在线客服', '0', NULL)
GO
