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
-- the fields of the staff module: columns of System_Users, so that a formula of them passes SYS_Expression_Validate
INSERT INTO System_Expression_FieldConfig (ModuleName, TableName, FieldName, ExpressionText, OrderID) VALUES
 (N'人事', 'System_Users', 'GradeLevel', N'职级', 1),
 (N'人事', 'System_Users', 'DisCountQuota', N'优惠额度', 2)
GO
