-- Partitions, routing, data sync, Excel import batches and their clean-up (J55-J60, J62, J66), in SQL Server's own T-SQL.
-- Every database of the system (the main one, each partition 分区库, the read replica, the history DB) carries this same schema:
-- the procs that run ON a partition (System_DataSyncFromMainServerByWeb ...) and those that run on the main DB live side by side.
-- The partitions are listed on the main DB as System_ParamValue 90100585 rows (ParamValueID = DBID, ParamValue = connection
-- string DES-encrypted by PublicFuction.Encrypt; 1 = the main DB), read replicas as 90100587 rows (System_DBMasterSlaveRelation).

-- '<Table>_LastSyncTime' rows: the last sync of each table (daytime syncs take only what changed since)
CREATE TABLE system_settings (
    ID            int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SettingName   varchar(200) NOT NULL,
    SettingValue  datetime NULL
)
GO
-- Databases of other types (DBType 2 = 固定资产信息系统) per partition, and page-URL / interface-code routes
CREATE TABLE System_DBModule (
    ID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DBType      int NOT NULL,
    DBAccessID  int NOT NULL,
    DBConn      nvarchar(1000) NULL
)
GO
CREATE TABLE System_DBAccessPageUrl (
    ID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PageUrl     varchar(500) NOT NULL,
    DBType      int NULL DEFAULT (1),
    DBAccessID  int NULL DEFAULT (1),
    isRead      int NULL DEFAULT (0)
)
GO
CREATE TABLE System_DBMasterSlaveRelation (
    Id          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MasterDbId  int NOT NULL,
    SlaveDbId   int NOT NULL,
    DBType      int NULL DEFAULT (1),
    IsUse       int NULL DEFAULT (1)
)
GO
-- Further master tables pushed to the partitions (J55 table codes 2050, 9010-9040); no code here reads their columns
CREATE TABLE System_RoleSpecialTypeName (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, TypeName nvarchar(200) NULL)
GO
CREATE TABLE Wygl_Charge_ChargeItem_Class (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ClassName nvarchar(200) NULL)
GO
CREATE TABLE Wygl_Charge_PrePaymentSetting (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ChargeItemID bigint NULL)
GO
CREATE TABLE Wygl_Charge_BankQuota (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, BankName nvarchar(200) NULL, Quota decimal(18,2) NULL)
GO
CREATE TABLE SR_ServiceType (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ServiceTypeName nvarchar(200) NULL)
GO
CREATE TABLE SH_MaterialClass (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ClassName nvarchar(200) NULL)
GO
-- Precincts (项目) per partition: short name, payment config; Mingyuan projects; direct connection routes
CREATE TABLE Wygl_System_SubPrecinctConfig (
    ID                 bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PrecinctID         bigint NOT NULL,
    PrecinctShortName  varchar(500) NULL,
    SubConnConfigID    int NULL DEFAULT (1),
    IsCrm              int NULL DEFAULT (0),
    IsWappay           int NULL DEFAULT (0)
)
GO
CREATE TABLE Wygl_System_SubPrecinctDBAccess (
    ID               bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DBAccessID       int NOT NULL,
    MingYuanProject  varchar(500) NULL
)
GO
CREATE TABLE Wygl_System_SubConnConfig (
    ID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ConnString  nvarchar(1000) NULL
)
GO
-- Companies routed to their own database (DBAccessPageUrl.GetPowerDBList / GetRouteDBList)
CREATE TABLE System_Route_DBConfig (
    ID  int IDENTITY(1,1) NOT NULL PRIMARY KEY
)
GO
CREATE TABLE System_Route_Company (
    ID               int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompanyID        varchar(50) NOT NULL,
    SubConnConfigID  int NOT NULL
)
GO
-- Houses (CRM_HouseInfo, db/settings.sql): on the main DB pulled houses keep their partition (DBID) and partition ID (SubHouseID)
CREATE TABLE CRM_RoomInfo (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HouseID     bigint NOT NULL,
    PrecinctID  bigint NOT NULL,
    RoomName    nvarchar(200) NULL
)
GO
CREATE TABLE Wygl_Res_Precinct (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HouseID       bigint NOT NULL,
    PrecinctName  nvarchar(200) NULL,
    Address nvarchar(500) NULL, RectorID bigint NULL, ZipCode varchar(20) NULL, CommunityBelong nvarchar(200) NULL, SubDistrictBelong nvarchar(200) NULL
)
GO
-- Operator's rights on houses
CREATE TABLE CRM_OperatorHouse (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    OperatorCode  bigint NOT NULL,
    HouseID       bigint NOT NULL,
    DBID          int NULL DEFAULT (1),
    AncestorID    varchar(2000) NULL,
    CreateTime    datetime NULL DEFAULT (getdate())
)
GO
-- Customers and the charge data that Excel imports bring in (ImportBatchID)
-- on the main DB pulled customers keep their partition (DBID) and partition ID (SubCustomerID); CustomerID = the CRM customer
CREATE TABLE Wygl_Tenement_CustomerInfo (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerName  nvarchar(200) NULL,
    CustomerID    bigint NULL,
    DBID          int NULL DEFAULT (1),
    SubCustomerID bigint NULL DEFAULT (0)
)
GO
CREATE TABLE Wygl_Tenement_IndividualInfo (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerID  bigint NOT NULL,
    IDNumber    varchar(50) NULL
)
GO
CREATE TABLE Wygl_Tenement_GroupInfo (
    ID           bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerID   bigint NOT NULL,
    LegalPerson  nvarchar(200) NULL
)
GO
CREATE TABLE CRM_CustomerBusiness (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerID    bigint NOT NULL,
    BusinessName  nvarchar(200) NULL
)
GO
-- charge standards bound to a house, and the customers they bill
CREATE TABLE Wygl_Charge_HouseChargeStandard (
    ID                bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HouseID           bigint NOT NULL,
    ChargeStandardID  bigint NULL
)
GO
CREATE TABLE Wygl_Charge_HouseChargeStandardCustomer (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HouseChargeID bigint NOT NULL,
    CustomerID    bigint NOT NULL
)
GO
CREATE TABLE Wygl_Tenement_Sales (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HouseID         bigint NOT NULL,
    CustomerID      bigint NOT NULL,
    TenementStatus  int NULL DEFAULT (1)
)
GO
CREATE TABLE Wygl_Tenement_RentMaster (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    HouseID         bigint NOT NULL,
    RentCustomerID  bigint NOT NULL,
    IsCeased        int NULL DEFAULT (0)
)
GO
CREATE TABLE Wygl_Charge_ChargeStandard (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ChargeName  nvarchar(200) NULL
)
GO
CREATE TABLE Wygl_Charge_SysSubject (
    ID           bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SubjectCode  varchar(50) NULL,
    SubjectName  nvarchar(200) NULL
)
GO
CREATE TABLE Wygl_Charge_CustomerChargeDetail (
    ID             bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PrecinctID     bigint NULL,
    HouseID        bigint NULL,
    CustomerID     bigint NULL,
    ChargeItemID   bigint NULL,
    ChargeID       bigint NULL,
    ChargeSum      decimal(18,2) NULL DEFAULT (0),
    Discount       decimal(18,2) NULL DEFAULT (0),
    PaidChargeSum  decimal(18,2) NULL DEFAULT (0),
    CalcStartDate  datetime NULL,
    CalcEndDate    datetime NULL,
    PaidDate       datetime NULL,
    IsCheck        int NULL DEFAULT (0),
    ImportBatchID  bigint NULL DEFAULT (0)
)
GO
CREATE TABLE Wygl_Charge_PrePaymentDetail (
    ID             bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PrecinctID     bigint NULL,
    HouseID        bigint NULL,
    CustomerID     bigint NULL,
    ChargeItemID   bigint NULL,
    BeforeBalance  decimal(18,2) NULL DEFAULT (0),
    OccurBalance   decimal(18,2) NULL DEFAULT (0),
    AfterBalance   decimal(18,2) NULL DEFAULT (0),
    BillNum        varchar(50) NULL,
    OperatorDate   datetime NULL,
    SubjectCode    varchar(50) NULL,
    IsCanceled     int NULL DEFAULT (0),
    ImportBatchID  bigint NULL DEFAULT (0)
)
GO
CREATE TABLE Wygl_Charge_ChargeDepositDetail (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PrecinctID    bigint NULL,
    HouseID       bigint NULL,
    CustomerID    bigint NULL,
    OccurBalance  decimal(18,2) NULL DEFAULT (0),
    RealDoDate    datetime NULL,
    IsImportData  int NULL DEFAULT (0)
)
GO
-- Excel import batches (SystemDataImport) and their check results
CREATE TABLE System_DataImportBatch (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BatchName   varchar(500) NOT NULL,
    ExcelName   varchar(500) NULL,
    FileSize    int NULL,
    FileMD5     varchar(50) NULL,
    ImportType  int NULL,
    PrecinctID  bigint NULL DEFAULT (0),
    IsCanceled  int NULL DEFAULT (0),
    OperUserID  bigint NULL,
    OperDate    datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_DataImportCheck (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BatchID         bigint NOT NULL,
    BatchName       varchar(500) NULL,
    ExcelName       varchar(500) NULL,
    FailCount       int NULL DEFAULT (0),
    IsCheck         int NULL DEFAULT (1),
    IsSuccess       int NULL DEFAULT (0),
    IsImport        int NULL DEFAULT (0),
    OperUserID      bigint NULL,
    CheckDate       datetime NULL DEFAULT (getdate()),
    LastImportDate  datetime NULL
)
GO
-- the sheet of an HR import, checked for people already on file (SystemDataImport.IsRepeatUsers)
CREATE TABLE 人事数据样表 (
    姓名        nvarchar(100) NULL,
    身份证号码  nvarchar(200) NULL
)
GO
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName) VALUES (90100585, N'分区数据库')
GO
INSERT INTO System_ParamType (ParamTypeID, ParamTypeName) VALUES (90100587, N'读库(从库)')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100585005, 1, N'分区同步间隔(天)', '1')
GO

-- ON A PARTITION: merge the <Table>_Temp copies that DBDataSync bulk-loaded from the main DB into the tables.
-- By night (full copies) the rows missing from the copy go too; by day (NoDelete, changed rows only) they stay.
CREATE PROCEDURE System_DataSyncFromMainServerByWeb
    @TableIDs  nvarchar(max),
    @UserID    bigint,
    @NoDelete  int = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @t TABLE (N int IDENTITY(1,1), TableID varchar(20), TableName varchar(100), KeyName varchar(100), Ident int)
    INSERT INTO @t (TableID, TableName, KeyName, Ident) VALUES
        ('1010', 'System_Department', 'ID', 1), ('1020', 'System_Users', 'UserID', 1), ('1030', 'System_UserDepartment', 'ID', 1),
        ('1040', 'System_UserPermission', 'UserID', 0), ('1050', 'System_Menu', 'ID', 1), ('2010', 'System_Roles', 'ID', 1),
        ('2020', 'System_RoleUser', 'ID', 1), ('2030', 'System_RoleRight', 'ID', 1), ('2040', 'System_RoleDesk', 'ID', 1),
        ('2050', 'System_RoleSpecialTypeName', 'ID', 1), ('2060', 'System_RoleSpecialValue', 'ID', 1), ('2070', 'System_RoleChargeItem', 'ID', 1),
        ('2080', 'System_UserRoleRight', 'ID', 1), ('3010', 'UI_Page', 'PageID', 1), ('3020', 'UI_Controls', 'ControlID', 1),
        ('3030', 'UI_ControlProperty', 'ID', 1), ('3040', 'UI_ControlRoleRights', 'ID', 1), ('9010', 'Wygl_Charge_ChargeItem', 'ID', 1),
        ('9010', 'Wygl_Charge_ChargeItem_Class', 'ID', 1), ('9011', 'Wygl_Charge_PrePaymentSetting', 'ID', 1), ('9012', 'Wygl_Charge_BankQuota', 'ID', 1),
        ('9030', 'SR_ServiceType', 'ID', 1), ('9040', 'SH_MaterialClass', 'ID', 1), ('-9999', 'Wygl_System_TaxSetting', 'ID', 1),
        ('-10000', 'System_Area', 'ID', 1), ('305015', 'SH_Material', 'ID', 1), ('305017', 'SH_PartyAMaterial', 'ID', 1),
        ('301505', 'CRM_HouseInfo', 'ID', 1), ('301510', 'CRM_OperatorHouse', 'ID', 1)
    DECLARE @i int, @n int, @name varchar(100), @key varchar(100), @ident int, @cols nvarchar(max), @sql nvarchar(max)
    SELECT @i = 1, @n = COUNT(*) FROM @t
    WHILE @i <= @n
    BEGIN
        SET @name = NULL
        SELECT @name = TableName, @key = KeyName, @ident = Ident FROM @t
        WHERE N = @i AND ((@TableIDs = '0' AND TableID NOT LIKE '-%') OR CHARINDEX(',' + TableID + ',', ',' + @TableIDs + ',') > 0)
        IF @name IS NOT NULL AND OBJECT_ID(@name + '_Temp') IS NOT NULL
        BEGIN
            SELECT @cols = STRING_AGG('[' + name + ']', ',') FROM syscolumns WHERE id = OBJECT_ID(@name)
            SET @sql = 'DELETE FROM ' + @name + CASE WHEN @NoDelete = 1 THEN ' WHERE ' + @key + ' IN (SELECT ' + @key + ' FROM ' + @name + '_Temp)' ELSE '' END + '; '
                + CASE WHEN @ident = 1 THEN 'SET IDENTITY_INSERT ' + @name + ' ON; ' ELSE '' END
                + 'INSERT INTO ' + @name + ' (' + @cols + ') SELECT ' + @cols + ' FROM ' + @name + '_Temp; '
                + CASE WHEN @ident = 1 THEN 'SET IDENTITY_INSERT ' + @name + ' OFF; ' ELSE '' END
                + 'DROP TABLE ' + @name + '_Temp'
            EXEC (@sql)
        END
        SET @i = @i + 1
    END
    IF CHARINDEX(',1020,', ',' + @TableIDs + ',') > 0 OR @TableIDs = '0'
        UPDATE System_Configs SET SystemDataLastSyncDateTime = GETDATE()
    RETURN 0
END
GO
CREATE PROCEDURE System_DataSyncFromMainServerByWebNoDelete
    @TableIDs  nvarchar(max),
    @UserID    bigint
AS
BEGIN
    EXEC System_DataSyncFromMainServerByWeb @TableIDs, @UserID, 1
    RETURN 0
END
GO
CREATE PROCEDURE System_TaxSetting_DataSyncFromMainServerByWeb
    @DBID    bigint,
    @UserID  bigint
AS
BEGIN
    EXEC System_DataSyncFromMainServerByWeb '-9999', @UserID
    RETURN 0
END
GO
CREATE PROCEDURE System_NationalCity_DataSyncFromMainServerByWeb
    @DBID    bigint,
    @UserID  bigint
AS
BEGIN
    EXEC System_DataSyncFromMainServerByWeb '-10000', @UserID
    RETURN 0
END
GO

-- ON THE MAIN DB: take in one precinct of partition @DBID from the <Table>_Temp_<DBID> copies (houses keyed by DBID + SubHouseID);
-- with @IsWappay = 1 (sent from a partition) only the payment settings of its precincts.
CREATE PROCEDURE System_PrecinctDataSyncFromSubServerByWeb
    @DBID        nvarchar(max),
    @PrecinctID  bigint = 0,
    @UserID      bigint = 0,
    @IsWappay    bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @db int, @s varchar(30)
    SET @db = CAST(@DBID AS int)
    SET @s = CASE WHEN @PrecinctID > 0 THEN '_Temp_' + @DBID ELSE '_Temp' END
    CREATE TABLE #c (PrecinctID bigint, PrecinctShortName varchar(500), IsCrm int, IsWappay int)
    EXEC ('INSERT INTO #c SELECT PrecinctID, PrecinctShortName, IsCrm, IsWappay FROM Wygl_System_SubPrecinctConfig' + @s)
    IF @IsWappay = 1
    BEGIN
        UPDATE Wygl_System_SubPrecinctConfig SET IsWappay = (SELECT TOP 1 c.IsWappay FROM #c c WHERE c.PrecinctID = Wygl_System_SubPrecinctConfig.PrecinctID)
        WHERE SubConnConfigID = @db AND PrecinctID IN (SELECT PrecinctID FROM #c)
        RETURN 0
    END
    CREATE TABLE #h (ID bigint, ParentID bigint, HouseName nvarchar(200), ResKind int, AncestorID varchar(2000), DepartmentID bigint, OrderStr varchar(200), IsDelete int, IsStop int)
    EXEC ('INSERT INTO #h SELECT ID, ParentID, HouseName, ResKind, AncestorID, DepartmentID, OrderStr, IsDelete, IsStop FROM CRM_HouseInfo' + @s)
    CREATE TABLE #r (HouseID bigint, PrecinctID bigint, RoomName nvarchar(200))
    EXEC ('INSERT INTO #r SELECT HouseID, PrecinctID, RoomName FROM CRM_RoomInfo' + @s)
    CREATE TABLE #p (HouseID bigint, PrecinctName nvarchar(200))
    EXEC ('INSERT INTO #p SELECT HouseID, PrecinctName FROM Wygl_Res_Precinct' + @s)

    DELETE FROM CRM_RoomInfo WHERE PrecinctID IN (SELECT ID FROM CRM_HouseInfo WHERE DBID = @db AND SubHouseID = @PrecinctID)
    DELETE FROM Wygl_Res_Precinct WHERE HouseID IN (SELECT ID FROM CRM_HouseInfo WHERE DBID = @db AND SubHouseID = @PrecinctID)
    DELETE FROM CRM_HouseInfo WHERE DBID = @db AND SubHouseID IN (SELECT ID FROM #h)
    INSERT INTO CRM_HouseInfo (ParentID, HouseName, ResKind, AncestorID, DepartmentID, OrderStr, IsDelete, IsStop, DBID, SubHouseID)
    SELECT ParentID, HouseName, ResKind, AncestorID, DepartmentID, OrderStr, IsDelete, IsStop, @db, ID FROM #h
    UPDATE CRM_HouseInfo SET ParentID = ISNULL((SELECT p.ID FROM CRM_HouseInfo p WHERE p.DBID = @db AND p.SubHouseID = CRM_HouseInfo.ParentID), 0)
    WHERE DBID = @db AND SubHouseID IN (SELECT ID FROM #h)
    INSERT INTO CRM_RoomInfo (HouseID, PrecinctID, RoomName)
    SELECT h.ID, p.ID, r.RoomName FROM #r r
    JOIN CRM_HouseInfo h ON h.DBID = @db AND h.SubHouseID = r.HouseID
    JOIN CRM_HouseInfo p ON p.DBID = @db AND p.SubHouseID = r.PrecinctID
    INSERT INTO Wygl_Res_Precinct (HouseID, PrecinctName)
    SELECT h.ID, p.PrecinctName FROM #p p JOIN CRM_HouseInfo h ON h.DBID = @db AND h.SubHouseID = p.HouseID
    DELETE FROM Wygl_System_SubPrecinctConfig WHERE SubConnConfigID = @db AND PrecinctID IN (SELECT PrecinctID FROM #c)
    INSERT INTO Wygl_System_SubPrecinctConfig (PrecinctID, PrecinctShortName, SubConnConfigID, IsCrm, IsWappay)
    SELECT PrecinctID, PrecinctShortName, @db, IsCrm, IsWappay FROM #c
    RETURN 0
END
GO
-- ON THE MAIN DB: operators' house rights of partition @DBID (CRM_OperatorHouse_Temp_<DBID>, the partition's house IDs)
CREATE PROCEDURE System_DataSyncFromSubServerByWeb
    @UserID  bigint,
    @DBID    bigint
AS
BEGIN
    SET NOCOUNT ON
    CREATE TABLE #o (OperatorCode bigint, HouseID bigint)
    EXEC ('INSERT INTO #o SELECT OperatorCode, HouseID FROM CRM_OperatorHouse_Temp_' + CAST(@DBID AS varchar(20)))
    INSERT INTO CRM_OperatorHouse (OperatorCode, HouseID, DBID)
    SELECT DISTINCT o.OperatorCode, h.ID, @DBID FROM #o o
    JOIN CRM_HouseInfo h ON h.DBID = @DBID AND h.SubHouseID = o.HouseID
    WHERE NOT EXISTS (SELECT 1 FROM CRM_OperatorHouse x WHERE x.OperatorCode = o.OperatorCode AND x.HouseID = h.ID)
    EXEC ('DROP TABLE CRM_OperatorHouse_Temp_' + CAST(@DBID AS varchar(20)))
    RETURN 0
END
GO
-- ON THE MAIN DB: take in the customers of one precinct of partition @DBID (the <Table>_Temp_<DBID> copies), with their
-- individual/group details, businesses, and their owners' (Sales) and tenants' (RentMaster) links to the pulled houses
CREATE PROCEDURE System_CustomerDataSyncFromSubServerByWeb
    @DBID        nvarchar(max),
    @UserID      bigint = 0,
    @PrecinctID  bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @db int
    SET @db = CAST(@DBID AS int)
    CREATE TABLE #c (ID bigint, CustomerName nvarchar(200), CustomerID bigint)
    EXEC ('INSERT INTO #c SELECT ID, CustomerName, CustomerID FROM Wygl_Tenement_CustomerInfo_Temp_' + @DBID)
    CREATE TABLE #i (CustomerID bigint, IDNumber varchar(50))
    EXEC ('INSERT INTO #i SELECT CustomerID, IDNumber FROM Wygl_Tenement_IndividualInfo_Temp_' + @DBID)
    CREATE TABLE #g (CustomerID bigint, LegalPerson nvarchar(200))
    EXEC ('INSERT INTO #g SELECT CustomerID, LegalPerson FROM Wygl_Tenement_GroupInfo_Temp_' + @DBID)
    CREATE TABLE #b (CustomerID bigint, BusinessName nvarchar(200))
    EXEC ('INSERT INTO #b SELECT CustomerID, BusinessName FROM CRM_CustomerBusiness_Temp_' + @DBID)
    CREATE TABLE #s (HouseID bigint, CustomerID bigint, TenementStatus int)
    EXEC ('INSERT INTO #s SELECT HouseID, CustomerID, TenementStatus FROM Wygl_Tenement_Sales_Temp_' + @DBID)
    CREATE TABLE #m (HouseID bigint, RentCustomerID bigint, IsCeased int)
    EXEC ('INSERT INTO #m SELECT HouseID, RentCustomerID, IsCeased FROM Wygl_Tenement_RentMaster_Temp_' + @DBID)

    DELETE FROM Wygl_Tenement_IndividualInfo WHERE CustomerID IN (SELECT ID FROM Wygl_Tenement_CustomerInfo WHERE DBID = @db AND SubCustomerID IN (SELECT ID FROM #c))
    DELETE FROM Wygl_Tenement_GroupInfo WHERE CustomerID IN (SELECT ID FROM Wygl_Tenement_CustomerInfo WHERE DBID = @db AND SubCustomerID IN (SELECT ID FROM #c))
    DELETE FROM Wygl_Tenement_Sales WHERE HouseID IN (SELECT ID FROM CRM_HouseInfo WHERE DBID = @db AND SubHouseID IN (SELECT HouseID FROM #s))
    DELETE FROM Wygl_Tenement_RentMaster WHERE HouseID IN (SELECT ID FROM CRM_HouseInfo WHERE DBID = @db AND SubHouseID IN (SELECT HouseID FROM #m))
    DELETE FROM Wygl_Tenement_CustomerInfo WHERE DBID = @db AND SubCustomerID IN (SELECT ID FROM #c)
    DELETE FROM CRM_CustomerBusiness WHERE CustomerID IN (SELECT CustomerID FROM #b)
    INSERT INTO Wygl_Tenement_CustomerInfo (CustomerName, CustomerID, DBID, SubCustomerID) SELECT CustomerName, CustomerID, @db, ID FROM #c
    INSERT INTO Wygl_Tenement_IndividualInfo (CustomerID, IDNumber)
    SELECT c.ID, i.IDNumber FROM #i i JOIN Wygl_Tenement_CustomerInfo c ON c.DBID = @db AND c.SubCustomerID = i.CustomerID
    INSERT INTO Wygl_Tenement_GroupInfo (CustomerID, LegalPerson)
    SELECT c.ID, g.LegalPerson FROM #g g JOIN Wygl_Tenement_CustomerInfo c ON c.DBID = @db AND c.SubCustomerID = g.CustomerID
    INSERT INTO CRM_CustomerBusiness (CustomerID, BusinessName) SELECT CustomerID, BusinessName FROM #b
    INSERT INTO Wygl_Tenement_Sales (HouseID, CustomerID, TenementStatus)
    SELECT h.ID, c.ID, s.TenementStatus FROM #s s JOIN CRM_HouseInfo h ON h.DBID = @db AND h.SubHouseID = s.HouseID
    JOIN Wygl_Tenement_CustomerInfo c ON c.DBID = @db AND c.SubCustomerID = s.CustomerID
    INSERT INTO Wygl_Tenement_RentMaster (HouseID, RentCustomerID, IsCeased)
    SELECT h.ID, c.ID, m.IsCeased FROM #m m JOIN CRM_HouseInfo h ON h.DBID = @db AND h.SubHouseID = m.HouseID
    JOIN Wygl_Tenement_CustomerInfo c ON c.DBID = @db AND c.SubCustomerID = m.RentCustomerID
    RETURN 0
END
GO
-- Call-centre staff (users of the role named 呼叫中心) get rights on every house of partition @DBID (run on the main DB),
-- or, run on a partition (@DBID 0), on all its houses
CREATE PROCEDURE System_CallCenterDataSyncFromSubServerByWeb
    @DBID    nvarchar(max),
    @UserID  bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @db int
    SET @db = CAST(@DBID AS int)
    INSERT INTO CRM_OperatorHouse (OperatorCode, HouseID, DBID, AncestorID)
    SELECT DISTINCT u.UserID, h.ID, ISNULL(h.DBID, 1), h.AncestorID
    FROM System_RoleUser u JOIN System_Roles r ON r.RoleID = u.RoleID AND r.RoleName = N'呼叫中心'
    JOIN CRM_HouseInfo h ON (@db = 0 OR h.DBID = @db) AND ISNULL(h.IsDelete, 0) = 0
    WHERE NOT EXISTS (SELECT 1 FROM CRM_OperatorHouse x WHERE x.OperatorCode = u.UserID AND x.HouseID = h.ID)
    RETURN 0
END
GO
-- ON THE MAIN DB: drop the house rights that belong to partitions' houses
CREATE PROCEDURE Proc_Delete_MainDBOperatorHouse
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM CRM_OperatorHouse WHERE ISNULL(DBID, 1) <> 1
    RETURN 0
END
GO

-- Page-URL route: the (encrypted) connection of the partition that serves the page (DBAccessPageUrl.GetConnectionStringByProc)
CREATE PROCEDURE System_DBAccessPageUrl_Select
    @Condition   varchar(2000),
    @DBAccessID  bigint
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @sql nvarchar(max)
    SET @sql = 'SELECT P.ParamValue FROM System_DBAccessPageUrl A JOIN System_ParamValue P ON P.ParamTypeID = 90100585 AND P.ParamValueID = A.DBAccessID'
        + ' WHERE A.DBAccessID IN (' + CAST(@DBAccessID AS varchar(20)) + ', 1) ' + @Condition + ' ORDER BY A.PageUrl DESC'
    EXEC (@sql)
    RETURN 0
END
GO

-- Excel import batches: register a file (a live batch of the same name takes the new file), record its check, list, clear
CREATE PROCEDURE System_DataImport_AddInfo
    @BatchName   varchar(500),
    @ExcelName   varchar(500),
    @FileSize    int,
    @FileMD5     varchar(50),
    @ImportType  int,
    @OperUserID  bigint
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT 1 FROM System_DataImportBatch WHERE BatchName = @BatchName AND IsCanceled = 0)
        UPDATE System_DataImportBatch SET ExcelName = @ExcelName, FileSize = @FileSize, FileMD5 = @FileMD5, ImportType = @ImportType,
            OperUserID = @OperUserID, OperDate = GETDATE() WHERE BatchName = @BatchName AND IsCanceled = 0
    ELSE
        INSERT INTO System_DataImportBatch (BatchName, ExcelName, FileSize, FileMD5, ImportType, OperUserID)
        VALUES (@BatchName, @ExcelName, @FileSize, @FileMD5, @ImportType, @OperUserID)
    RETURN 1
END
GO
CREATE PROCEDURE System_DataImport_UpdateInfo
    @BatchID     bigint,
    @BatchName   varchar(500),
    @ExcelName   varchar(500),
    @FailCount   int,
    @OperUserID  bigint
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM System_DataImportCheck WHERE BatchID = @BatchID
    INSERT INTO System_DataImportCheck (BatchID, BatchName, ExcelName, FailCount, IsCheck, IsSuccess, OperUserID)
    VALUES (@BatchID, @BatchName, @ExcelName, @FailCount, 1, CASE WHEN @FailCount = 0 THEN 1 ELSE 0 END, @OperUserID)
    RETURN 1
END
GO
CREATE PROCEDURE System_DataImport_QueryBatch
    @BatchName        varchar(500) = '',
    @ExcelName        varchar(500) = '',
    @PreinctIds       varchar(500) = NULL,
    @IsCheck          varchar(20) = NULL,
    @IsSuccess        varchar(20) = NULL,
    @IsImport         varchar(20) = NULL,
    @DataFlag         int = NULL,
    @BeginOperDate    varchar(10) = NULL,
    @EndOperDate      varchar(10) = NULL,
    @BeginImportDate  varchar(10) = NULL,
    @EndImportDate    varchar(10) = NULL,
    @OperUserID       bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    SELECT a.ID, a.BatchName, a.ExcelName, a.FileSize, a.ImportType, a.PrecinctID, a.OperUserID, a.OperDate,
        b.FailCount, ISNULL(b.IsCheck, 0) AS IsCheck, ISNULL(b.IsSuccess, 0) AS IsSuccess, ISNULL(b.IsImport, 0) AS IsImport, b.LastImportDate
    FROM System_DataImportBatch a LEFT JOIN System_DataImportCheck b ON a.ID = b.BatchID
    WHERE a.IsCanceled = 0
      AND (ISNULL(@BatchName, '') = '' OR a.BatchName LIKE '%' + @BatchName + '%')
      AND (ISNULL(@ExcelName, '') = '' OR a.ExcelName LIKE '%' + @ExcelName + '%')
      AND (ISNULL(@PreinctIds, '') = '' OR CHARINDEX(',' + CAST(a.PrecinctID AS varchar(20)) + ',', ',' + @PreinctIds + ',') > 0)
      AND (ISNULL(@IsCheck, '') = '' OR ISNULL(b.IsCheck, 0) = CAST(@IsCheck AS int))
      AND (ISNULL(@IsSuccess, '') = '' OR ISNULL(b.IsSuccess, 0) = CAST(@IsSuccess AS int))
      AND (ISNULL(@IsImport, '') = '' OR ISNULL(b.IsImport, 0) = CAST(@IsImport AS int))
      AND (ISNULL(@BeginOperDate, '') = '' OR a.OperDate >= @BeginOperDate)
      AND (ISNULL(@EndOperDate, '') = '' OR a.OperDate < DATEADD(DAY, 1, CAST(@EndOperDate AS datetime)))
      AND (ISNULL(@BeginImportDate, '') = '' OR b.LastImportDate >= @BeginImportDate)
      AND (ISNULL(@EndImportDate, '') = '' OR b.LastImportDate < DATEADD(DAY, 1, CAST(@EndImportDate AS datetime)))
    ORDER BY a.ID DESC
    RETURN 0
END
GO
-- Clearing a batch removes the charge data it brought in; checked (audited) receivables block it
CREATE PROCEDURE System_DataImport_ClearBatch
    @BatchIDS    varchar(max),
    @ImportType  int = 3,
    @OperUserID  bigint = 0
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT 1 FROM Wygl_Charge_CustomerChargeDetail WHERE IsCheck = 1 AND ImportBatchID <> 0
               AND CHARINDEX(',' + CAST(ImportBatchID AS varchar(20)) + ',', ',' + @BatchIDS + ',') > 0)
    BEGIN
        SELECT N'批次中有已审核的应收数据，不能清除！' AS Msg
        RETURN -1
    END
    DELETE FROM Wygl_Charge_CustomerChargeDetail WHERE ImportBatchID <> 0 AND CHARINDEX(',' + CAST(ImportBatchID AS varchar(20)) + ',', ',' + @BatchIDS + ',') > 0
    DELETE FROM Wygl_Charge_PrePaymentDetail WHERE ImportBatchID <> 0 AND CHARINDEX(',' + CAST(ImportBatchID AS varchar(20)) + ',', ',' + @BatchIDS + ',') > 0
    UPDATE System_DataImportBatch SET IsCanceled = 1, OperUserID = @OperUserID, OperDate = GETDATE()
    WHERE CHARINDEX(',' + CAST(ID AS varchar(20)) + ',', ',' + @BatchIDS + ',') > 0
    SELECT N'清除批次成功！' AS Msg
    RETURN 1
END
GO

-- a house and every house under it (SystemDataClear.GetHouseInfo / GetDepositInfo)
CREATE FUNCTION dbo.F_House_GetChildrenID(@HouseID bigint)
RETURNS @t TABLE (id bigint)
AS
BEGIN
    INSERT @t SELECT ID FROM CRM_HouseInfo WHERE ID = @HouseID OR AncestorID LIKE '%|' + CAST(@HouseID AS varchar(20)) + '|%'
    RETURN
END
GO
-- Clean-up of imported charge data (SystemDataClear): @ChargeType 1 receivables, 2 prepayments; [0] the page, [1] the total
CREATE PROCEDURE System_DataClear_GetImportData
    @ChargeType  int,
    @BatchName   varchar(500) = '',
    @DataFlag    int = 0,
    @HouseID     bigint = 0,
    @HouseName   varchar(400) = '',
    @OperUserID  bigint = 0,
    @UserID      bigint = 0,
    @PageSize    int = 0,
    @CurPage     int = 0
AS
BEGIN
    SET NOCOUNT ON
    CREATE TABLE #d (ID bigint, BatchName varchar(500), HouseID bigint, HouseName nvarchar(200), CustomerID bigint, ChargeItemID bigint,
        Amount decimal(18,2), IsCheck int, OperUserID bigint)
    IF @ChargeType = 2
        INSERT INTO #d SELECT b.ID, a.BatchName, b.HouseID, h.HouseName, b.CustomerID, b.ChargeItemID, b.OccurBalance, 0, a.OperUserID
        FROM System_DataImportBatch a JOIN Wygl_Charge_PrePaymentDetail b ON a.ID = b.ImportBatchID LEFT JOIN CRM_HouseInfo h ON h.ID = b.HouseID
        WHERE a.IsCanceled = 0 AND ISNULL(b.IsCanceled, 0) = 0
    ELSE
        INSERT INTO #d SELECT b.ID, a.BatchName, b.HouseID, h.HouseName, b.CustomerID, b.ChargeItemID, b.ChargeSum, ISNULL(b.IsCheck, 0), a.OperUserID
        FROM System_DataImportBatch a JOIN Wygl_Charge_CustomerChargeDetail b ON a.ID = b.ImportBatchID LEFT JOIN CRM_HouseInfo h ON h.ID = b.HouseID
        WHERE a.IsCanceled = 0
    DELETE FROM #d WHERE (ISNULL(@BatchName, '') <> '' AND BatchName NOT LIKE '%' + @BatchName + '%')
        OR (ISNULL(@HouseID, 0) <> 0 AND ISNULL(HouseID, 0) <> @HouseID)
        OR (ISNULL(@HouseName, '') <> '' AND ISNULL(HouseName, '') NOT LIKE '%' + @HouseName + '%')
        OR (ISNULL(@OperUserID, 0) <> 0 AND ISNULL(OperUserID, 0) <> @OperUserID)
        OR (@DataFlag = 1 AND IsCheck = 1) OR (@DataFlag = 2 AND IsCheck = 0)
    IF @PageSize > 0
        SELECT * FROM #d ORDER BY ID OFFSET @PageSize * @CurPage ROWS FETCH NEXT @PageSize ROWS ONLY
    ELSE
        SELECT * FROM #d ORDER BY ID
    SELECT COUNT(*) FROM #d
    RETURN 0
END
GO
CREATE PROCEDURE System_DataClear_ModifyCharge
    @ChargeDetailId  bigint,
    @ChargeSum       decimal(18,2),
    @Discount        decimal(18,2),
    @PaidChargeSum   decimal(18,2),
    @UserID          bigint
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT 1 FROM Wygl_Charge_CustomerChargeDetail WHERE ID = @ChargeDetailId AND IsCheck = 1)
    BEGIN
        SELECT N'已审核的应收不能修改！' AS Msg
        RETURN -1
    END
    UPDATE Wygl_Charge_CustomerChargeDetail SET ChargeSum = @ChargeSum, Discount = @Discount, PaidChargeSum = @PaidChargeSum WHERE ID = @ChargeDetailId
    RETURN 1
END
GO
CREATE PROCEDURE System_DataClear_ModifyPreCharge
    @PreChargeDetailId  bigint,
    @OccurBalance       decimal(18,2),
    @OperatorDate       varchar(10),
    @UserID             bigint
AS
BEGIN
    SET NOCOUNT ON
    UPDATE Wygl_Charge_PrePaymentDetail SET OccurBalance = @OccurBalance, AfterBalance = ISNULL(BeforeBalance, 0) + @OccurBalance,
        OperatorDate = CASE WHEN ISNULL(@OperatorDate, '') = '' THEN OperatorDate ELSE CAST(@OperatorDate AS datetime) END
    WHERE ID = @PreChargeDetailId
    RETURN 1
END
GO
CREATE PROCEDURE System_DataClear_DeleteCharge
    @ChargeDetailIds  varchar(max),
    @UserID           bigint
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT 1 FROM Wygl_Charge_CustomerChargeDetail WHERE IsCheck = 1 AND CHARINDEX(',' + CAST(ID AS varchar(20)) + ',', ',' + @ChargeDetailIds + ',') > 0)
    BEGIN
        SELECT N'已审核的应收不能删除！' AS Msg
        RETURN -1
    END
    DELETE FROM Wygl_Charge_CustomerChargeDetail WHERE ImportBatchID <> 0 AND CHARINDEX(',' + CAST(ID AS varchar(20)) + ',', ',' + @ChargeDetailIds + ',') > 0
    RETURN 1
END
GO
CREATE PROCEDURE System_DataClear_DeletePreCharge
    @PreChargeDetailIds  varchar(max),
    @UserID              bigint
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM Wygl_Charge_PrePaymentDetail WHERE ImportBatchID <> 0 AND CHARINDEX(',' + CAST(ID AS varchar(20)) + ',', ',' + @PreChargeDetailIds + ',') > 0
    RETURN 1
END
GO
