-- Formula fields (J82: Expression, server API SYS_Expression_getBusinessField), in SQL Server's T-SQL.
-- One row per field that a module's formulas may use.
CREATE TABLE System_Expression_FieldConfig (
    ID              bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ModuleName      nvarchar(100) NOT NULL,
    TableName       nvarchar(100) NULL,
    FieldName       nvarchar(100) NULL,
    ExpressionText  nvarchar(1000) NULL,
    OrderID         int NULL DEFAULT (0),
    Remark          nvarchar(500) NULL
)
GO
