-- Organisation area (departments, roles, rights, menus), in SQL Server's own T-SQL (GO-separated).
-- Started minimally by the users area (J01-J06, J33, J34); the org area extends it.

CREATE TABLE System_Department (
    ID                  bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    DepartmentID        bigint NOT NULL,
    FatherDepartmentID  bigint NULL DEFAULT (0),
    DepartmentName      nvarchar(200) NULL,
    AncestorID          varchar(2000) NULL DEFAULT ('|'),
    AncestorName        nvarchar(2000) NULL,
    Layer               int NULL DEFAULT (1),
    OrderStr            varchar(200) NULL,
    TypeID              int NULL DEFAULT (0),
    UserID              bigint NULL,
    FixedPersons        int NULL DEFAULT (0),
    ManageStyle         int NULL,
    OutSourceStyle      int NULL,
    Status              int NULL DEFAULT (1),
    CreateTime          datetime NULL DEFAULT (getdate())
)
GO
CREATE TABLE System_RoleUser (
    ID      bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID  bigint NOT NULL,
    UserID  bigint NOT NULL
)
GO
CREATE TABLE System_RoleRight (
    ID         bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RoleID     bigint NOT NULL,
    MenuID     bigint NOT NULL,
    MenuRight  varchar(50) NULL
)
GO
CREATE TABLE System_Menu (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MenuID        bigint NOT NULL,
    MenuName      nvarchar(200) NULL,
    FatherMenuID  bigint NULL DEFAULT (0),
    URL           nvarchar(500) NULL,
    Layer         int NULL DEFAULT (1),
    IsLeaf        int NULL DEFAULT (1),
    IconIndex     int NULL,
    OrderID       int NULL DEFAULT (0),
    HotKey        varchar(50) NULL
)
GO
-- the departments each user may see (rebuilt by System_Department_UserRight, db/users.sql)
CREATE TABLE System_UserDepartmentRight (
    ID            bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID        bigint NOT NULL,
    DepartmentID  bigint NOT NULL
)
GO
-- a department and all departments under it
CREATE FUNCTION dbo.FN_System_Department_Children(@DepartmentID bigint)
RETURNS @t TABLE (DepartmentID bigint)
AS
BEGIN
    INSERT @t SELECT DepartmentID FROM System_Department
    WHERE DepartmentID = @DepartmentID OR AncestorID LIKE '%|' + CAST(@DepartmentID AS varchar(20)) + '|%'
    RETURN
END
GO
