-- Attachments, document blobs, website data, members and outside-service settings (J41–J47, J69–J72, J83),
-- in SQL Server's own T-SQL (GO-separated).

-- 附件 (SystemFile, FileUoload)
CREATE TABLE System_File (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FileID        bigint NULL,
    [FileName]    nvarchar(500) NULL,
    URL           nvarchar(1000) NULL,
    [DateTime]    datetime NULL DEFAULT (getdate()),
    CreateUserID  bigint NULL,
    FileSize      bigint NULL,
    Hits          int NULL DEFAULT (0),
    SavePath      nvarchar(500) NULL,
    FilePoint     bigint NULL,
    OSS           int NULL DEFAULT (0),
    BucketName    nvarchar(200) NULL,
    Endpoint      nvarchar(500) NULL,
    OrderNo       int NULL,
    PreviewURL    varchar(500) NULL
)
GO
CREATE INDEX IX_System_File_FileID ON System_File (FileID)
GO

-- 文档内容 (SystemWord)
CREATE TABLE System_Word (
    contentId  bigint NOT NULL PRIMARY KEY,
    content    varbinary(max) NULL
)
GO

-- 门户栏目与资源 (EWebResourceKind, EWebResource, ResourceUtil)
CREATE TABLE WEB_ResourceKind (
    ID        bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    KindId    varchar(50) NOT NULL,
    KindName  nvarchar(200) NULL,
    Parent    varchar(50) NULL,
    Layer     int NULL DEFAULT (0),
    Flag      smallint NULL DEFAULT (0),
    IsLeaf    int NULL DEFAULT (0),
    PageUrl   nvarchar(500) NULL
)
GO
CREATE TABLE WEB_Resource (
    ID               bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ResourceId       bigint NOT NULL,
    TypeId           smallint NULL DEFAULT (0),
    FileId           bigint NULL DEFAULT (0),
    KindId           varchar(50) NULL,
    Keywords         nvarchar(500) NULL,
    Title            nvarchar(500) NULL,
    LinkURL          nvarchar(500) NULL,
    Summary          nvarchar(2000) NULL,
    Content          nvarchar(max) NULL,
    CreateBy         nvarchar(100) NULL,
    TasterBy         nvarchar(100) NULL,
    CreateDate       datetime NULL DEFAULT (getdate()),
    PublicDate       datetime NULL,
    TasterDate       datetime NULL,
    StartDate        datetime NULL,
    LimitDay         int NULL DEFAULT (0),
    State            char(1) NULL DEFAULT ('1'),   -- '2','3' 已发布
    FromBy           nvarchar(200) NULL,
    DepartmentID     int NULL DEFAULT (1),
    Hits             int NULL DEFAULT (0),
    ViewState        int NULL DEFAULT (0),
    CourseStartDate  datetime NULL
)
GO
CREATE TABLE WEB_Log (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ResourceId  varchar(50) NULL,
    UserId      varchar(50) NULL,
    LogDate     datetime NULL DEFAULT (getdate()),
    State       char(1) NULL,
    Summary     nvarchar(2000) NULL
)
GO
-- 网站试用/联系申请 (WebRequest)
CREATE TABLE WEB_Request (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name        nvarchar(100) NULL,
    Company     nvarchar(200) NULL,
    Department  nvarchar(200) NULL,
    Phone       varchar(50) NULL,
    Email       varchar(200) NULL,
    Remark      nvarchar(2000) NULL,
    Product     nvarchar(200) NULL,
    CreateIP    varchar(50) NULL,
    CreateDate  datetime NULL DEFAULT (getdate())
)
GO
-- 应聘登记 (EWebJobSeeker; Eqb 取现住址/户籍地址)
CREATE TABLE WEB_JobSeeker (
    ID                bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Department        nvarchar(200) NULL,
    Station           nvarchar(200) NULL,
    CurrEarning       float NULL,
    ExpEarning        float NULL,
    Name              nvarchar(100) NULL,
    Byname            nvarchar(100) NULL,
    Birthday          datetime NULL,
    Sex               smallint NULL,
    Visage            nvarchar(50) NULL,
    Nation            nvarchar(50) NULL,
    IdCard            varchar(50) NULL,
    NativePlace       nvarchar(200) NULL,
    Residence         nvarchar(200) NULL,
    Stature           real NULL,
    Marriage          smallint NULL,
    Religion          nvarchar(50) NULL,
    Degree            nvarchar(50) NULL,
    School            nvarchar(200) NULL,
    Specialty         nvarchar(200) NULL,
    Post              nvarchar(200) NULL,
    Health            nvarchar(50) NULL,
    Address1          nvarchar(500) NULL,
    Address2          nvarchar(500) NULL,
    Telephone1        varchar(50) NULL,
    Mobile            varchar(50) NULL,
    Linkman           nvarchar(100) NULL,
    Telephone2        varchar(50) NULL,
    Email             varchar(200) NULL,
    MSNQQ             varchar(100) NULL,
    FamilyInfo        nvarchar(2000) NULL,
    Craftsmanship     nvarchar(2000) NULL,
    EducationInfo     nvarchar(2000) NULL,
    WorkInfo          nvarchar(2000) NULL,
    Flag1             nvarchar(50) NULL,
    Flag2             nvarchar(50) NULL,
    Flag3             nvarchar(50) NULL,
    Flag4             nvarchar(50) NULL,
    Answer1           nvarchar(2000) NULL,
    Answer2           nvarchar(2000) NULL,
    Answer3           nvarchar(2000) NULL,
    Answer4           nvarchar(2000) NULL,
    Answer5           nvarchar(2000) NULL,
    Answer6           nvarchar(2000) NULL,
    Answer7           nvarchar(2000) NULL,
    Answer8           nvarchar(2000) NULL,
    Answer9           nvarchar(2000) NULL,
    Summary           nvarchar(2000) NULL,
    NowPlaceAddress   nvarchar(500) NULL,
    HomeplaceAddress  nvarchar(500) NULL
)
GO

-- 电子合同 (Eqb)
CREATE TABLE HR_Recruitting_Entrant (
    ID                bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    JobSeekerID       bigint NULL,
    JoinDepartmentID  bigint NULL
)
GO
CREATE TABLE BCRM_Legal_Unit (
    ID          bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name        nvarchar(200) NULL,
    City        varchar(50) NULL,
    CityName    nvarchar(100) NULL,
    RegAddress  nvarchar(500) NULL,
    IsValid     int NULL DEFAULT (1)
)
GO
CREATE TABLE HR_Contract_Sign (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TaskID        bigint NULL,
    TemplateID    varchar(50) NULL,
    UUID          varchar(100) NULL,
    ContractNo    varchar(100) NULL,
    Content       nvarchar(max) NULL,
    CreateUserID  bigint NULL,
    CreateTime    datetime NULL DEFAULT (getdate()),
    UpdateUserID  bigint NULL,
    UpdateTime    datetime NULL
)
GO

-- 会员 (MemberService)
CREATE TABLE CRM_CustomerIDInfo (
    YearMonth  varchar(6) NOT NULL PRIMARY KEY,
    MaxID      int NOT NULL
)
GO
CREATE TABLE CRM_CustomerInfo (
    ID               bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerKind     varchar(10) NULL,
    CustomerID       varchar(50) NULL,
    CustomerName     nvarchar(100) NULL,
    CustomerSurName  nvarchar(50) NULL,
    CustomerFirstName nvarchar(50) NULL,
    LogName          varchar(100) NULL,
    LogPwd           varchar(200) NULL,
    ShortCut         varchar(50) NULL,
    CustomerType     varchar(50) NULL,
    SpecialIdentity  varchar(50) NULL,
    OriginID         varchar(50) NULL,
    RelationID       varchar(50) NULL,
    CreditID         varchar(50) NULL,
    WorthID          varchar(50) NULL,
    PhaseID          varchar(50) NULL,
    WhoInput         varchar(50) NULL,
    CustomerStatus   varchar(10) NULL,
    CompanyID        varchar(50) NULL,
    InvalidReason    nvarchar(500) NULL
)
GO
CREATE TABLE CRM_IndividualInfo (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerID      varchar(50) NULL,
    AliasName       nvarchar(100) NULL,
    IDType          varchar(50) NULL,
    IDNumber        varchar(50) NULL,
    Gender          varchar(10) NULL,
    Birthday        varchar(30) NULL,
    IsMarriage      varchar(10) NULL,
    EarningID       varchar(50) NULL,
    EducationID     varchar(50) NULL,
    Interest        nvarchar(500) NULL,
    CompanyName     nvarchar(200) NULL,
    IndustryID      varchar(50) NULL,
    VocationID      varchar(50) NULL,
    DepartmentID    varchar(50) NULL,
    DutyID          varchar(50) NULL,
    ChargeBusiness  nvarchar(200) NULL,
    Appellation     nvarchar(50) NULL,
    RoomID          varchar(50) NULL,
    IsMoveIn        varchar(10) NULL,
    IsFirstBuy      varchar(10) NULL
)
GO
CREATE TABLE CRM_CustomerAddressInfo (
    ID             bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerID     varchar(50) NULL,
    CountryID      varchar(50) NULL,
    ProvinceID     varchar(50) NULL,
    CityID         varchar(50) NULL,
    PostCode       varchar(20) NULL,
    Address        nvarchar(500) NULL,
    IDAddress      nvarchar(500) NULL,
    HttpAddress    varchar(500) NULL,
    WorkPhone      varchar(50) NULL,
    HomePhone      varchar(50) NULL,
    MobilePhone    varchar(50) NULL,
    Email          varchar(200) NULL,
    MsnOrQQ        varchar(100) NULL,
    AssociateType  varchar(50) NULL
)
GO
CREATE TABLE CRM_MemberHouse (
    ID           bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CustomerID   varchar(50) NULL,
    FactID       varchar(50) NULL,
    IsFirstBuy   varchar(10) NULL,
    IsMoveIn     varchar(10) NULL,
    IsMainHouse  varchar(10) NULL,
    Amount       varchar(50) NULL
)
GO

-- 参数: 附件编号计数器, 附件存储, OSS, 允许上传类型, 课程附件, O2O/ESB, 物业OAuth接口
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (20, 1, N'附件编号', '0')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100511, 1, N'附件存储根目录(空=站点目录)', '')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100511, 3, N'附件存文件服务', '1')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100511, 4, N'文件服务地址', 'http://127.0.0.1:8080/WebService/Attach.asmx')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100511, 5, N'存文件服务后仍存本地', '1')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100512, 1, N'OSS存储', '0')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100512, 2, N'OSS Endpoint', '')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100512, 3, N'OSS AccessId', 'local')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100512, 4, N'OSS AccessKey', 'local')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100512, 5, N'OSS BucketName', 'belleria')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (901013, 1, N'允许上传的文件类型', 'txt,jpg,jpeg,png,gif,bmp,doc,docx,xls,xlsx,ppt,pptx,pdf,zip,rar')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (100520, 1, N'附件加密', '0')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10403008, 1, N'课程附件存文件服务', '0')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000101, 1, N'O2O同步', '1')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000101, 2, N'O2O地址', 'http://127.0.0.1:8094/O2O')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000101, 3, N'ESB地址(空=不推送)', 'http://127.0.0.1:8094/ESB')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000102, 2, N'物业接口地址', 'http://127.0.0.1:8095')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000102, 3, N'物业接口用户', 'belleria')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000102, 4, N'物业接口密码', 'belleria')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000102, 5, N'app_key', 'belleria')
GO
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (10000102, 6, N'client_secret', 'belleria')
GO
